/*
 * Builds a parameterized SQL batch that deletes one logical row, matched by primary key, from each
 * extension table and then from the primary table. Values maps column names to values, and only
 * the primary key's entry is read. The primary delete's WHERE clause adds the @key parameter, and
 * each extension delete compares its own key column with that same parameter.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;

namespace Mediachase.Velbero.Data.Sql
{
    public class DeleteCommandBuilder : BaseCommandBuilder
    {
        private Dictionary<string, object> _values = new Dictionary<string, object>();

        public DeleteCommandBuilder(string table) : base(table)
        {
        }

        public DeleteCommandBuilder(Management.TableConfig config) : base(config)
        {
        }

        public Dictionary<string, object> Values
        {
            get { return _values; }
            protected set { _values = value; }
        }

        /// <summary>
        /// Values is stored before Build runs, because WriteDeleteColumnValue reads the key value
        /// from it.
        /// </summary>
        public void Build(Dictionary<string, object> values)
        {
            Values = values;

            Build();
        }

        protected override void WriteQuery()
        {
            // Write deletion of ext tables
            foreach (Management.Table extTable in TableConfig.Extended)
            {
                WriteExtendedTableDelete(extTable);
            }

            // The primary row goes last, also when its table holds the key only; its delete adds
            // the @key parameter that the extension deletes refer to.
            if (TableConfig.Primary.Columns.Count > 0)
            {
                WritePrimaryTableDelete();
            }
        }

        protected virtual void WritePrimaryTableDelete()
        {
            Script.Append("DELETE FROM [");
            Script.Append(TableConfig.Primary.Name);
            Script.AppendLine("]");
            Script.AppendLine("WHERE");
            Script.Append("[");
            Script.Append(TableConfig.Primary.PrimaryKey.Name);
            Script.Append("] = ");
            WriteDeleteColumnValue(TableConfig.Primary.PrimaryKey);
            Script.AppendLine();
        }

        /// <summary>
        /// Adds no parameter of its own; the extension's key column, whatever its name, is compared
        /// with the primary key's parameter.
        /// </summary>
        protected virtual void WriteExtendedTableDelete(Management.Table extTable)
        {
            Script.Append("DELETE FROM [");
            Script.Append(extTable.Name);
            Script.AppendLine("]");
            Script.AppendLine("WHERE");
            Script.Append("[");
            Script.Append(extTable.PrimaryKey.Name);
            Script.Append("] = @");
            Script.AppendLine(TableConfig.Primary.PrimaryKey.Name);
            Script.AppendLine();
        }

        protected virtual void WriteDeleteColumnValue(Management.Column column)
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
            base.Clear();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
            }

            base.Dispose(disposing);
        }
    }
}
