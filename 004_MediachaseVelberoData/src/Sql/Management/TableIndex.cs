namespace Mediachase.Velbero.Data.Sql.Management
{
    using System;
    using System.Collections.Generic;
    using System.Text;

    /// <summary>
    /// Wraps one index reported by sp_helpindex. It can drop the index and recreate it from the
    /// properties read from sys.indexes.
    /// </summary>
    public class TableIndex
    {
        private string _tableName;
        private string _indexName;
        private Dictionary<string, bool> _indexKeys;
        private Dictionary<string, object> _indexProperties;

        /// <summary>
        /// Gets the index keys.
        /// </summary>
        /// <value>The index keys.</value>
        public Dictionary<string, bool> IndexKeys
        {
            get { return _indexKeys; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is clustered index.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is clustered index; otherwise, <c>false</c>.
        /// </value>
        public bool IsClusteredIndex
        {
            // Type 1 is treated as clustered. The stored value must be a boxed byte for this cast
            // to work.
            get { return (byte)_indexProperties["type"] == 1; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is primary key index.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is primary key index; otherwise, <c>false</c>.
        /// </value>
        public bool IsPrimaryKeyIndex
        {
            get { return (bool)_indexProperties["is_primary_key"]; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TableIndex"/> class.
        /// </summary>
        /// <param name="tableName">Name of the table.</param>
        /// <param name="indexName">Name of the index.</param>
        /// <param name="indexKeys">Name of the index key(s).</param>
        public TableIndex(string tableName, string indexName, string[] indexKeys)
        {
            _tableName = tableName;
            _indexName = indexName;

            _indexKeys = new Dictionary<string, bool>();
            for (int i = 0; i < indexKeys.Length; i++)
            {
                // sp_helpindex marks descending keys with "(-)". The marker is stripped and stored
                // as true, so "Name(-)" becomes key Name, descending. A repeated key name throws.
                IndexKeys.Add(indexKeys[i].Replace("(-)", string.Empty).Trim(), indexKeys[i].Contains("(-)") ? true : false);
            }

            // These are defaults until FillProperties overwrites them. The keys also serve as the
            // column list of the sys.indexes query.
            _indexProperties = new Dictionary<string, object>();
            _indexProperties.Add("is_unique", true);
            _indexProperties.Add("ignore_dup_key", false);
            _indexProperties.Add("fill_factor", (byte)0);
            _indexProperties.Add("type", (byte)0);
            _indexProperties.Add("is_primary_key", false);
        }

        /// <summary>
        /// Gets the list of table indexes by the specified table name.
        /// </summary>
        /// <param name="tableName">Name of the table.</param>
        /// <returns></returns>
        public static TableIndex[] GetTableIndex(string tableName)
        {
            List<TableIndex> list = new List<TableIndex>();

            // Create structure
            using (System.Data.SqlClient.SqlDataReader read = SqlHelper.ExecuteReader(SqlContext.Current, System.Data.CommandType.StoredProcedure, "sp_helpindex",
                SqlHelper.SqlParameter("@objname", System.Data.SqlDbType.NVarChar, tableName)))
            {
                while (read.Read())
                {
                    list.Add(new TableIndex(tableName, read["index_name"].ToString(), read["index_keys"].ToString().Split(',')));
                }
            }

            // Fill Properties
            foreach (TableIndex ti in list)
            {
                // Properties are read after the sp_helpindex reader is disposed, because each
                // FillProperties call opens its own reader.
                ti.FillProperties();
            }

            return list.ToArray();
        }

        /// <summary>
        /// Drops the index.
        /// </summary>
        public void DropIndex()
        {
            string q = string.Format("DROP INDEX {0} ON [{1}]", _indexName, _tableName);

            SqlHelper.ExecuteNonQuery(SqlContext.Current, System.Data.CommandType.Text, q);
        }

        /// <summary>
        /// Creates the index.
        /// </summary>
        public void CreateIndex()
        {
            StringBuilder sb = new StringBuilder();

            string unique = (bool)_indexProperties["is_unique"] ? "UNIQUE" : string.Empty;
            string clustered = (byte)_indexProperties["type"] == 1 ? "CLUSTERED" : "NONCLUSTERED";
            byte fillFactor = (byte)_indexProperties["fill_factor"];

            // A fill factor of 0 leaves the server default, so FILLFACTOR is emitted only for
            // other values. For example, 80 gives ", FILLFACTOR = 80".
            string fillFactorQuery = fillFactor != 0 ? ", FILLFACTOR = " + fillFactor : string.Empty;


            sb.Append(string.Format("CREATE {0} {1} INDEX {2} ON {3}", unique, clustered, _indexName, _tableName));
            sb.Append("(");
            int i = 0;
            foreach (string key in IndexKeys.Keys)
            {
                // The counter leaves the comma off the last key. For example, keys A and B(-) give
                // " [A] ASC, [B] DESC".
                sb.Append(string.Format(" [{1}] {0}{2}", IndexKeys[key] ? "DESC" : "ASC", key, i++ == IndexKeys.Count - 1 ? string.Empty : ","));
            }
            sb.Append(string.Format(") WITH (IGNORE_DUP_KEY = {0} {1} )", !(bool)_indexProperties["ignore_dup_key"] ? "OFF" : "ON", fillFactorQuery));


            SqlHelper.ExecuteNonQuery(SqlContext.Current, System.Data.CommandType.Text, sb.ToString());
        }

        private void FillProperties()
        {
            string q = GetTableIndexPropertyQuery(_tableName, _indexName);
            using (System.Data.SqlClient.SqlDataReader reader = SqlHelper.ExecuteReader(SqlContext.Current, System.Data.CommandType.Text, q,
                SqlHelper.SqlParameter("@tableName", System.Data.SqlDbType.NVarChar, _tableName),
                SqlHelper.SqlParameter("@indexName", System.Data.SqlDbType.NVarChar, _indexName)))
            {
                if (reader.Read())
                {
                    // Keys are copied to a list first, because assigning through the indexer while
                    // enumerating Keys would break the enumeration. If no row comes back, the
                    // defaults stay.
                    foreach (string s in new List<string>(_indexProperties.Keys))
                    {
                        _indexProperties[s] = reader[s];
                    }
                }
            }
        }

        private string GetTableIndexPropertyQuery(string tableName, string indexName)
        {
            StringBuilder sb = new StringBuilder();
            // Each property key is selected as a column name, so every key must exist as a column
            // of sys.indexes.
            sb.Append(string.Format("SELECT {0}", string.Join(", ", new List<string>(_indexProperties.Keys).ToArray())));
            sb.Append(" FROM sys.indexes WHERE object_id = OBJECT_ID(@tableName) AND name = @indexName");
            return sb.ToString();
        }
    }
}
