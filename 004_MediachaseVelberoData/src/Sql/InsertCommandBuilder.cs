/*
 * Builds a parameterized SQL batch that inserts one logical row into a primary table and each of
 * its extension tables, taking values from a dictionary keyed by column name. WriteQuery writes
 * the primary insert first. When the key is an identity, it then adds an output parameter and a
 * SELECT that stores SCOPE_IDENTITY in it. The extension inserts come last and reuse that key
 * parameter. PrimaryKeyId reads the new key back from the output parameter, or from Values when
 * the caller supplied the key.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;

namespace Mediachase.Velbero.Data.Sql
{
    public class InsertCommandBuilder : BaseCommandBuilder
    {
        /// <summary>
        /// Set only by WriteQuery when the key is an identity; while it is null, PrimaryKeyId falls
        /// back to Values.
        /// </summary>
        private SqlParameter _pkParameter;
        private Dictionary<string, object> _values = new Dictionary<string, object>();

        public InsertCommandBuilder(string table) : base(table)
        {
        }

        public InsertCommandBuilder(Management.TableConfig config) : base(config)
        {
        }

        #region PrimaryKeyHasIdentity
        /// <summary>
        /// True only when the primary table has a key column and that column is an identity; it
        /// decides whether the key is left out of the column list and whether an output parameter
        /// is added.
        /// </summary>
        public bool PrimaryKeyHasIdentity
        {
            get { return TableConfig.Primary.PrimaryKey != null && TableConfig.Primary.PrimaryKey.Identity; }
        }
        #endregion

        #region PkParameter
        protected SqlParameter PkParameter
        {
            get { return _pkParameter; }
            set { _pkParameter = value; }
        }
        #endregion

        #region PkId
        public PrimaryKeyId? PrimaryKeyId
        {
            get 
            {
                PrimaryKeyId? retVal = null;

                Management.Column column = TableConfig.Primary.PrimaryKey;

                if (column != null)
                {
                    // With an identity key the value comes from the output parameter, which the
                    // SELECT ... SCOPE_IDENTITY() statement assigns when the batch runs; it is
                    // read as an int.
                    if (PkParameter != null)
                    {
                        retVal = (PrimaryKeyId)(int)PkParameter.Value;
                    }
                    else
                    {
                        // Otherwise the key is the one the caller put in Values: PrimaryKeyId, int
                        // and Guid values are converted, and a value of any other type, or a
                        // missing entry, leaves the result null.
                        if (Values.ContainsKey(column.Name))
                        {
                            if (Values[column.Name] is PrimaryKeyId)
                                retVal = (PrimaryKeyId)Values[column.Name];
                            else if (Values[column.Name] is int)
                                retVal = (PrimaryKeyId)(int)Values[column.Name];
                            else if (Values[column.Name] is Guid)
                                retVal = (PrimaryKeyId)(Guid)Values[column.Name];
                        }
                    }
                }

                return retVal;
            }
        }
        #endregion

        public Dictionary<string, object> Values
        {
            get { return _values; }
            protected set { _values = value; }
        }

        /// <summary>
        /// The dictionary is stored before Build runs so that WriteInsertColumnValue can look up
        /// each column's value in it.
        /// </summary>
        public void Build(Dictionary<string, object> values)
        {
            Values = values;

            Build();
        }

        protected override void WriteQuery()
        {
            bool primaryKeyHasIdentity = PrimaryKeyHasIdentity;

            // Write insert
            if (TableConfig.Primary.Columns.Count > 1 || (TableConfig.Primary.PrimaryKey != null && !primaryKeyHasIdentity))
            {
                WritePrimaryTableInsert();
            }
            else
            {
                WritePrimaryTableInsertNoColumns();
            }

            // Add output param
            if (primaryKeyHasIdentity)
            {
                _pkParameter = Script.Parameters.Add("@" + TableConfig.Primary.PrimaryKey.Name, TableConfig.Primary.PrimaryKey.SqlDbType, null);
                _pkParameter.Direction = ParameterDirection.Output;
                _pkParameter.IsNullable = true;

                WriteSelectIdentity();
            }

            // For a non-identity key, @key is the input parameter that WriteInsertColumnValue
            // added during the primary insert.
            foreach (Management.Table extTable in TableConfig.Extended)
            {
                WriteExtendedTableInsert(extTable);
            }
        }

        protected virtual void WritePrimaryTableInsert()
        {
            Script.Append("INSERT INTO [");
            Script.Append(TableConfig.Primary.Name);
            Script.AppendLine("]");
            Script.AppendLine("(");
            WritePrimaryTableInsertColumns(TableConfig.Primary.Columns);
            Script.AppendLine(")");
            Script.Append("VALUES");
            Script.AppendLine("(");
            WritePrimaryTableInsertColumnValues(TableConfig.Primary.Columns);
            Script.AppendLine(")");
        }

        protected virtual void WritePrimaryTableInsertNoColumns()
        {
            Script.Append("INSERT INTO [");
            Script.Append(TableConfig.Primary.Name);
            Script.AppendLine("]");
            Script.AppendLine("DEFAULT VALUES");
        }

        protected virtual void WritePrimaryTableInsertColumns(Management.ColumnCollection columns)
        {
            bool needComma = false;
            foreach (Management.Column column in columns)
            {
                // The identity key is skipped here and in WritePrimaryTableInsertColumnValues
                // alike, so names and values stay aligned. needComma is set only after a column is
                // written, so no leading comma appears.
                if (column.IsPrimaryKey && PrimaryKeyHasIdentity)
                    continue;

                if (needComma)
                    Script.AppendLine(",");
                else
                    needComma = true;

                Script.Append("[");
                Script.Append(column.Name);
                Script.Append("]");
            }
        }

        protected virtual void WritePrimaryTableInsertColumnValues(Management.ColumnCollection columns)
        {
            bool needComma = false;
            foreach (Management.Column column in columns)
            {
                if (column.IsPrimaryKey && PrimaryKeyHasIdentity)
                    continue;

                if (needComma)
                    Script.AppendLine(",");
                else
                    needComma = true;

                WriteInsertColumnValue(column);

            }
        }

        protected virtual void WriteExtendedTableInsert(Management.Table extTable)
        {
            Script.Append("INSERT INTO [");
            Script.Append(extTable.Name);
            Script.AppendLine("]");
            Script.AppendLine("(");
            WriteExtendedTableInsertColumns(extTable.Columns);
            Script.AppendLine(")");
            Script.Append("VALUES");
            Script.AppendLine("(");
            WriteExtendedTableInsertColumnValues(extTable.Columns);
            Script.AppendLine(")");
        }

        protected virtual void WriteExtendedTableInsertColumns(Management.ColumnCollection columns)
        {
            bool needComma = false;
            foreach (Management.Column column in columns)
            {
                if (needComma)
                    Script.AppendLine(",");
                else
                    needComma = true;

                Script.Append("[");
                Script.Append(column.Name);
                Script.Append("]");
            }
        }

        protected virtual void WriteExtendedTableInsertColumnValues(Management.ColumnCollection columns)
        {
            bool needComma = false;
            foreach (Management.Column column in columns)
            {
                if (needComma)
                    Script.AppendLine(",");
                else
                    needComma = true;

                // The extension's key column takes the primary key parameter instead of a value of
                // its own. The extension row so shares the primary row's key even when the two key
                // columns have different names, and no second parameter is added for it.
                if (!column.IsPrimaryKey)
                {
                    WriteInsertColumnValue(column);
                }
                else
                {
                    Script.Append("@");
                    Script.Append(TableConfig.Primary.PrimaryKey.Name);
                }
            }
        }

        protected virtual void WriteSelectIdentity()
        {
            Script.Append("SELECT @");
            Script.Append(TableConfig.Primary.PrimaryKey.Name);
            Script.AppendLine(" = SCOPE_IDENTITY();");
        }

        /// <summary>
        /// Adds a parameter named @ plus the column name, with the value from Values passed through
        /// SqlHelper.Null2DBNull; a column missing from Values gets null. Only character types pass
        /// the column length.
        /// </summary>
        protected virtual void WriteInsertColumnValue(Management.Column column)
        {
            object curValue = null;
            if (Values.ContainsKey(column.Name))
            {
                curValue = SqlHelper.Null2DBNull(Values[column.Name]);
            }

            string name = "@" + column.Name;

            Script.Append(name);

            if (column.SqlDbType == SqlDbType.VarChar || column.SqlDbType == SqlDbType.NVarChar ||
                column.SqlDbType == SqlDbType.Char || column.SqlDbType == SqlDbType.NChar)
            {
                Script.AddParameter(name, column.SqlDbType, column.Length, curValue);
            }
            else
            {
                Script.AddParameter(name, column.SqlDbType, curValue);
            }
        }

        public override void Clear()
        {
            // Dropping the output parameter makes PrimaryKeyId fall back to Values until
            // WriteQuery adds a new one.
            PkParameter = null;
            base.Clear();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                PkParameter = null;
            }

            base.Dispose(disposing);
        }
    }
}
