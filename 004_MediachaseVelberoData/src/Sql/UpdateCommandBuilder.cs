using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;

namespace Mediachase.Velbero.Data.Sql
{
    /// <summary>
    /// Builds one batch that updates a row of the primary table by its key and then the row of
    /// each extension table. An extension row that does not exist yet, because the extension
    /// table was added after the row was created, is inserted instead.
    /// </summary>
    public class UpdateCommandBuilder : BaseCommandBuilder
    {
        private Dictionary<string, object> _values = new Dictionary<string, object>();

        public UpdateCommandBuilder(string table) : base(table)
        {
        }

        public UpdateCommandBuilder(Management.TableConfig config) : base(config)
        {
        }

        public Dictionary<string, object> Values
        {
            get { return _values; }
            protected set { _values = value; }
        }

        /// <summary>
        /// Replaces the value map, and does not merge into it. Values must hold the primary key
        /// column's value; other columns missing from the map are set to NULL.
        /// </summary>
        public void Build(Dictionary<string, object> values)
        {
            Values = values;

            Build();
        }

        protected override void WriteQuery()
        {
            // The key parameter is added here, either by the primary table update or alone when
            // the primary table has no other columns, since the extension statements refer to it.
            if (TableConfig.Primary.Columns.Count > 1)
            {
                WritePrimaryTableUpdate();
            }
            else
            {
                AddColumnParameter(TableConfig.Primary.PrimaryKey);
            }

            foreach (Management.Table extTable in TableConfig.Extended)
            {
                if (extTable.Columns.Count > 1)
                    WriteExtendedTableUpdate(extTable);
            }
        }

        protected virtual void WritePrimaryTableUpdate()
        {
            Script.Append("UPDATE [");
            Script.Append(TableConfig.Primary.Name);
            Script.AppendLine("]");
            Script.AppendLine("SET");
            WriteUpdateColumns(TableConfig.Primary.Columns);
            Script.AppendLine();
            Script.AppendLine("WHERE");
            Script.Append("[");
            Script.Append(TableConfig.Primary.PrimaryKey.Name);
            Script.Append("] = ");
            WriteUpdateColumnValue(TableConfig.Primary.PrimaryKey);
            Script.AppendLine();
        }

        protected virtual void WriteExtendedTableUpdate(Management.Table extTable)
        {
            Script.Append("UPDATE [");
            Script.Append(extTable.Name);
            Script.AppendLine("]");
            Script.AppendLine("SET");
            WriteUpdateColumns(extTable.Columns);
            Script.AppendLine();
            Script.AppendLine("WHERE");
            Script.Append("[");
            Script.Append(extTable.PrimaryKey.Name);
            Script.Append("] = @");
            Script.AppendLine(TableConfig.Primary.PrimaryKey.Name);

            // @@ROWCOUNT still counts with SET NOCOUNT ON, which the generated procedures use.
            Script.AppendLine("IF @@ROWCOUNT = 0");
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

        protected virtual void WriteUpdateColumns(Management.ColumnCollection columns)
        {
            bool needComma = false;
            foreach (Management.Column column in columns)
            {
                // The key identifies the row and is not changed.
                if (column.IsPrimaryKey)
                    continue;

                if (needComma)
                    Script.AppendLine(",");
                else
                    needComma = true;

                Script.Append("[");
                Script.Append(column.Name);
                Script.Append("] = ");
                WriteUpdateColumnValue(column);
            }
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

                // The parameters were added by the update above; the key column takes the primary
                // key parameter.
                Script.Append("@");
                Script.Append(column.IsPrimaryKey ? TableConfig.Primary.PrimaryKey.Name : column.Name);
            }
        }

        protected virtual void WriteUpdateColumnValue(Management.Column column)
        {
            Script.Append("@");
            Script.Append(column.Name);

            AddColumnParameter(column);
        }

        /// <summary>
        /// Adds the column's parameter. A missing or null value is sent as SQL NULL.
        /// </summary>
        protected virtual void AddColumnParameter(Management.Column column)
        {
            object curValue = SqlHelper.Null2DBNull(Values.ContainsKey(column.Name) ? Values[column.Name] : null);

            string name = "@" + column.Name;

            // Only character types pass a length, so the parameter size matches the column
            // definition.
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
    }
}
