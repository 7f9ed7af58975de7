/*
 * Describes a SQL Server database's schema and changes it. Tables and relations are loaded lazily
 * from system stored procedures and cached in instance fields. Static helpers build CREATE TABLE
 * and stored-procedure scripts, and instance methods run DDL, then update those caches to match.
 * ActiveDbName finds the current database name, and a transaction callback clears the cached
 * schema of SqlContext.Current.Database when a transaction fails, so the next access reloads it.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections;
using System.Text;

namespace Mediachase.Velbero.Data.Sql.Management
{
	#region Database
	[Serializable]
	public class Database
	{
		#region Vars
		/// <summary>
		/// Database the schema is read from; fixed at construction.
		/// </summary>
		private string _name;
		/// <summary>
		/// Null until Tables is first read, and reset to null by OnTransactionCompleted after a
		/// failed transaction.
		/// </summary>
		private TableCollection _tables = null;
		/// <summary>
		/// Null until Relations is first read; CreateRelation and DropRelation only update it once
		/// it exists.
		/// </summary>
		private RelationCollection _relations = null;
		#endregion

		#region Public Constructors
		/// <summary>
		/// Reading ActiveDbName here may open a connection when no transaction is active.
		/// </summary>
		public Database()
		{
			_name = ActiveDbName;
		}
		public Database(string name)
		{
			_name = name;
		}
		#endregion

		#region Properties
		public string Name
		{
			get
			{
				return _name;
			}
		}

		/// <summary>
		/// Lazily loads the table list. For a database other than the active one, the load runs
		/// inside a transaction whose connection is switched to Name first.
		/// </summary>
		public TableCollection Tables
		{
			get
			{
				if(_tables == null)
				{
					// Assigned before FillTables runs because FillTables adds through this
					// property; with the field already set, that call returns the new collection
					// instead of starting another load.
					_tables = new TableCollection();
					if(Name != ActiveDbName)
					{
						using (SqlTransactionScope scope = SqlContext.Current.BeginTransaction())
						{
							// ChangeDatabase affects only the connection of the transaction opened
							// here, so the system procedure lists the tables of Name.
							SqlContext.Current.Transaction.Connection.ChangeDatabase(Name);
							FillTables();
							scope.Commit();
						}
					}
					else
						FillTables();
				}
				return _tables;
			}
		}

		public RelationCollection Relations
		{
			get
			{
				if (_relations == null)
				{
					// FillRelations assigns _relations itself.
					FillRelations();
				}
				return _relations;
			}
		}

		#endregion

		#region Protected
		protected void FillTables()
		{
			// Each row describes one table or view, and the loop turns it into a Table.
			using (IDataReader dr = SystemStoredProcedure.ExecuteSpTables())
			{
				while (dr.Read())
				{
					string qualifier = (string)dr["TABLE_QUALIFIER"];
					string owner = (string)dr["TABLE_OWNER"];
					string name = (string)dr["TABLE_NAME"];
					string tableType = (string)dr["TABLE_TYPE"];
					string description = (string)SqlHelper.DBNull2Null(dr["REMARKS"]);
					// Any TABLE_TYPE value other than the three matched below stays SystemTable.
					TableType extendedType = TableType.SystemTable;

					switch (tableType)
					{
						case "SYSTEM TABLE":
							extendedType = TableType.SystemTable;
							break;
						case "TABLE":
							extendedType = TableType.Table;
							break;
						case "VIEW":
							extendedType = TableType.View;
							break;
					}

					Table table = new Table(this, owner, name, extendedType, description);
					Tables.AddInternal(table);
				}
			}
		}

		/// <summary>
		/// Builds the relation list by asking for the foreign keys of each table in turn. Reading
		/// Tables may trigger the table load first. A multi-column key arrives as one row per
		/// column; the row with KEY_SEQ 1 creates the Relationship, and later rows append their
		/// columns to it.
		/// </summary>
		protected void FillRelations()
		{
			_relations = new RelationCollection();
			foreach (Table table in Tables)
			{
				using (IDataReader dr = SystemStoredProcedure.ExecuteSpFKeys(table.Name, null))
				{
					while (dr.Read())
					{
						short key_seq = (short)dr["KEY_SEQ"];
						string pk_table = (string)dr["PKTABLE_NAME"];
						string pk_name = (string)dr["PK_NAME"];
						string pk_column = (string)dr["PKCOLUMN_NAME"];
						string fk_table = (string)dr["FKTABLE_NAME"];
						string fk_name = (string)dr["FK_NAME"];
						string fk_column = (string)dr["FKCOLUMN_NAME"];
						// A DELETE_RULE of 0 is treated as cascading delete; any other value is
						// not.
						bool cascadeDelete = ((short)dr["DELETE_RULE"] == 0);

						// Example: FK_X over (A,B) referencing (P,Q). The KEY_SEQ 1 row creates
						// the relationship with [P]/[A], and the KEY_SEQ 2 row looks it up by
						// FK_NAME and grows it to [P,Q]/[A,B]. This depends on the KEY_SEQ 1 row
						// of a key being read before its later rows.
						if(key_seq > 1)
						{
							Relationship relShip = _relations[fk_name];
							ArrayList _pkColumns = new ArrayList(key_seq);
							_pkColumns.AddRange(relShip.PrimaryKeyColumns);
							_pkColumns.Add(pk_column);

							ArrayList _fkColumns = new ArrayList(key_seq);
							_fkColumns.AddRange(relShip.ForeignKeyColumns);
							_fkColumns.Add(fk_column);

							relShip.PrimaryKeyColumns = (string[])_pkColumns.ToArray(typeof(string));
							relShip.ForeignKeyColumns = (string[])_fkColumns.ToArray(typeof(string));
						}
						else
						{
							Relationship relationship = new Relationship(pk_table, pk_name, new string[] { pk_column }, fk_table, fk_name, new string[] { fk_column }, cascadeDelete);
							_relations.AddInternal(relationship);
						}
					}
				}
			}
		}

		#endregion

		#region ActiveDbName
		/// <summary>
		/// Inside a transaction, this returns the database of that connection, including after
		/// ChangeDatabase. Otherwise it opens a connection once per distinct connection string and
		/// caches the connection's default database in dbHash.
		/// </summary>
		public static string ActiveDbName
		{
			get
			{
				if (SqlContext.Current.Transaction != null)
				{
					return SqlContext.Current.Transaction.Connection.Database;
				}
				else
				{
                    string connectionString = SqlContext.Current.ConnectionString;
                    if (!dbHash.ContainsKey(connectionString))
                    {
                        // Double-checked lock: the second ContainsKey stops two threads that both
                        // missed the first check from opening a connection and adding the same key
                        // twice.
                        lock (typeof(Database))
                        {
                            if (!dbHash.ContainsKey(connectionString))
                            {
                                using (SqlConnection connection = new SqlConnection(connectionString))
                                {
                                    connection.Open();
                                    dbHash.Add(connectionString, connection.Database);
                                }
                            }
                        }
                    }
                    return (string)dbHash[SqlContext.Current.ConnectionString];
				}
			}
		}
		#endregion

		#region Escaping
		/// <summary>
		/// Doubles closing brackets so the name stays one identifier inside [...]; for example, a]b
		/// becomes [a]]b].
		/// </summary>
		private static string EscapeIdentifier(string name)
		{
			if (name == null)
				return null;
			return name.Replace("]", "]]");
		}

		/// <summary>
		/// Doubles single quotes for use inside a quoted SQL literal; for example, O'Neil becomes
		/// O''Neil.
		/// </summary>
		private static string EscapeLiteral(string value)
		{
			if (value == null)
				return null;
			return value.Replace("'", "''");
		}
		#endregion

		#region GenerateCreateTableScript
		/// <summary>
		/// Writes one definition per column, separated by ",\r". Example: Id with identity seed 1
		/// and increment 1, not nullable and primary key, gives [Id] &lt;type&gt; IDENTITY(1,1) NOT
		/// NULL PRIMARY KEY. The column default is appended as given, so it must already be a SQL
		/// expression.
		/// </summary>
		public static string GenerateCreateTableScript(string tableName, params Column[] columns)
		{
			StringBuilder builder = new StringBuilder();

			// create table
			builder.Append("CREATE TABLE [dbo].[");
			builder.Append(EscapeIdentifier(tableName));
			builder.Append("] (\r");

			bool first = true;
			foreach (Column column in columns)
			{
				if (!first)
				{
					builder.Append(",\r");
				}
				else
					first = false;

				builder.Append("[");
				builder.Append(EscapeIdentifier(column.Name));
				builder.Append("] ");
				builder.Append(column.GetSqlTypeString());
				if (column.Identity)
				{
					builder.Append(" IDENTITY(");
					builder.Append(column.IdentitySeed);
					builder.Append(",");
					builder.Append(column.IdentityIncrement);
					builder.Append(")");
				}
				if (column.IsNullable)
				{
					builder.Append(" NULL");
				}
				else
				{
					builder.Append(" NOT NULL");
				}
				if (column.IsPrimaryKey)
				{
					builder.Append(" PRIMARY KEY");
				}
				if (column.DefaultValue != null && column.DefaultValue != string.Empty)
				{
					builder.Append(" DEFAULT ");
					builder.Append(column.DefaultValue);
				}
			}

			builder.Append(")");

			return builder.ToString();
		}
		#endregion

		#region DataViewServiceCommand


        /// <summary>
        /// Writes a conditional DROP PROCEDURE for the mc_&lt;table&gt;Insert, Update, Delete and
        /// Select procedures, each followed by a GO batch separator.
        /// </summary>
        public static string GenerateTableSPCleanScript(Table table)
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("IF EXISTS (SELECT * FROM dbo.sysobjects WHERE id = object_id (N'[dbo].[mc_");
            // The name is escaped as an identifier first, because it sits in brackets, and then as
            // a literal, because the bracketed text sits inside N'...'.
            builder.Append(EscapeLiteral(EscapeIdentifier(table.Name)));
            builder.Append("Insert]') AND OBJECTPROPERTY(id, N'IsProcedure') = 1) DROP PROCEDURE [dbo].[mc_");
            builder.Append(EscapeIdentifier(table.Name));
            builder.AppendLine("Insert]");
            builder.AppendLine("GO");
            builder.Append(
                "IF EXISTS (SELECT * FROM dbo.sysobjects WHERE id = object_id (N'[dbo].[mc_");
            builder.Append(EscapeLiteral(EscapeIdentifier(table.Name)));
            builder.Append("Update]') AND OBJECTPROPERTY(id, N'IsProcedure') = 1) DROP PROCEDURE [dbo].[mc_");
            builder.Append(EscapeIdentifier(table.Name));
            builder.AppendLine("Update]");
            builder.AppendLine("GO");
            builder.Append(
                "IF EXISTS (SELECT * FROM dbo.sysobjects WHERE id = object_id (N'[dbo].[mc_");
            builder.Append(EscapeLiteral(EscapeIdentifier(table.Name)));
            builder.Append("Delete]') AND OBJECTPROPERTY(id, N'IsProcedure') = 1) DROP PROCEDURE [dbo].[mc_");
            builder.Append(EscapeIdentifier(table.Name));
            builder.AppendLine("Delete]");
            builder.AppendLine("GO ");

            builder.Append(
                "IF EXISTS (SELECT * FROM dbo.sysobjects WHERE id = object_id (N'[dbo].[mc_");
            builder.Append(EscapeLiteral(EscapeIdentifier(table.Name)));
            builder.Append("Select]') AND OBJECTPROPERTY(id, N'IsProcedure') = 1) DROP PROCEDURE [dbo].[mc_");
            builder.Append(EscapeIdentifier(table.Name));
            builder.AppendLine("Select]");
            builder.AppendLine("GO");

            return builder.ToString();
        }

		public static string GenerateTableSPCreateScript(Table table)
		{
			return GenerateTableSPCreateScript(new TableConfig(table));
		}

		/// <summary>
		/// Each command builder must run Build before its Script is read. The four CREATE PROCEDURE
		/// scripts are joined by GO lines, and nothing follows the last one.
		/// </summary>
		public static string GenerateTableSPCreateScript(TableConfig tableConfig)
		{
			StringBuilder builder = new StringBuilder();

			// INSERT 
			string InsertName = "mc_" + tableConfig.Primary.Name + "Insert";
			InsertCommandBuilder insertCommand = new InsertCommandBuilder(tableConfig);
			insertCommand.Build();
			builder.Append(insertCommand.Script.GetCreateSpScript(InsertName));
			builder.AppendLine();
			builder.AppendLine("GO");

			// UPDATE
			string UpdateName = "mc_" + tableConfig.Primary.Name + "Update";
			UpdateCommandBuilder updateCommand = new UpdateCommandBuilder(tableConfig);
			updateCommand.Build();
			builder.Append(updateCommand.Script.GetCreateSpScript(UpdateName));
			builder.AppendLine();
			builder.AppendLine("GO");


			// DELETE
			string DeleteName = "mc_" + tableConfig.Primary.Name + "Delete";
			DeleteCommandBuilder deleteCommand = new DeleteCommandBuilder(tableConfig);
			deleteCommand.Build();
			builder.Append(deleteCommand.Script.GetCreateSpScript(DeleteName));
			builder.AppendLine();
			builder.AppendLine("GO");

			// SELECT
			string SelectName = "mc_" + tableConfig.Primary.Name + "Select";
			SelectCommandBuilder selectCommand = new SelectCommandBuilder(tableConfig);
			SelectCommandBuilderParameter parameter = new SelectCommandBuilderParameter();
			// The select procedure takes one parameter named @ plus the primary key column name,
			// typed like that column, and filters on equality with it.
			parameter.Parameters.Add("@" + tableConfig.Primary.PrimaryKey.Name, tableConfig.Primary.PrimaryKey.SqlDbType);
			parameter.Query = "@" + tableConfig.Primary.PrimaryKey.Name;
			selectCommand.Filters.Add(FilterElement.EqualElement(tableConfig.Primary.PrimaryKey.Name, parameter));
			selectCommand.Build();
			builder.Append(selectCommand.Script.GetCreateSpScript(SelectName));

			return builder.ToString();
		}

		public static void ExecuteTableSPCreateScript(Table table)
		{
			string script = GenerateTableSPCreateScript(table);
            SqlHelper.ExecuteScript(SqlContext.Current, script);
		}

		public static void ExecuteTableSPCreateScript(TableConfig tableConfig)
		{
			string script = GenerateTableSPCreateScript(tableConfig);
			SqlHelper.ExecuteScript(SqlContext.Current, script);
		}

		public static void ExecuteTableSPCleanScript(Table table,params Table[] extended)
		{
			string script = GenerateTableSPCleanScript(table);
            SqlHelper.ExecuteScript(SqlContext.Current, script);
		}

		public static void ExecuteTableSPCleanScript(Table table)
		{
			string script = GenerateTableSPCleanScript(table);
            SqlHelper.ExecuteScript(SqlContext.Current, script);
		}
		#endregion

		#region CreateTable/DropTable
		/// <summary>
		/// Runs the CREATE TABLE script first and then updates the cache. If Tables was not loaded
		/// yet, it loads now and already lists the new table, so the Contains check prevents a
		/// duplicate entry. The returned object is always the new Table, even when the cached entry
		/// is kept.
		/// </summary>
		public Table CreateTable(string tableName, params Column[] columns)
		{
			string script = GenerateCreateTableScript(tableName, columns);
            SqlHelper.ExecuteNonQuery(SqlContext.Current, CommandType.Text, script);
			Table table = new Table(this, "dbo", tableName, TableType.Table, string.Empty);
			if (!Tables.Contains(tableName)) Tables.AddInternal(table);
			return table;
		}

		/// <summary>
		/// The table is removed from the cache only after DROP TABLE succeeds; a failing statement
		/// leaves the cache unchanged.
		/// </summary>
		public void DropTable(Table table)
		{
			StringBuilder builder = new StringBuilder();
			builder.Append("DROP TABLE [");
			builder.Append(EscapeIdentifier(table.Name));
			builder.Append("]");
            SqlHelper.ExecuteNonQuery(SqlContext.Current, CommandType.Text, builder.ToString());
			Tables.RemoveInternal(table);
		}
		#endregion

		#region CreateRelation

		#region CreateRelation
		/// <summary>
		/// Creates the relation.
		/// </summary>
		/// <param name="primaryTable">The primary table.</param>
		/// <param name="foreignTable">The foreign table.</param>
		/// <param name="foreignColumn">The foreign column.</param>
		/// <returns></returns>
		public Relationship CreateRelation(Table primaryTable, Table foreignTable, string foreignColumn)
		{
			// Uses no cascading delete.
			return CreateRelation(primaryTable, foreignTable, foreignColumn, false);
		}

		/// <summary>
		/// Creates the relation.
		/// </summary>
		/// <param name="primaryTable">The primary table.</param>
		/// <param name="foreignTable">The foreign table.</param>
		/// <param name="foreignColumn">The foreign column.</param>
		/// <param name="cascadeDelete">if set to <c>true</c> [cascade delete].</param>
		/// <returns></returns>
		public Relationship CreateRelation(Table primaryTable, Table foreignTable, string foreignColumn, bool cascadeDelete)
		{
			if (primaryTable == null)
				throw new ArgumentNullException("primaryTable");

			if (foreignTable == null)
				throw new ArgumentNullException("foreignTable");

			if (foreignColumn == null)
				throw new ArgumentNullException("foreignColumn");

			Relationship relationship = null;

			using (SqlTransactionScope scope = SqlContext.Current.BeginTransaction())
			{
				// adding constraint
				StringBuilder builder = new StringBuilder();
				builder.Append("ALTER TABLE [");
				builder.Append(EscapeIdentifier(foreignTable.Name));
				builder.Append("] ADD FOREIGN KEY ([");
				builder.Append(EscapeIdentifier(foreignColumn));
				builder.Append("]) REFERENCES [");
				builder.Append(EscapeIdentifier(primaryTable.Name));
				builder.Append("] ([");
				builder.Append(EscapeIdentifier(primaryTable.PrimaryKey.Name));
				builder.Append("])");

				if (cascadeDelete)
				{
					builder.Append(" ON DELETE CASCADE");
				}

                SqlHelper.ExecuteNonQuery(SqlContext.Current, CommandType.Text, builder.ToString());

				// adding index on foreign
			    SqlHelper.ExecuteNonQuery(SqlContext.Current, CommandType.Text,
			                              string.Format(
			                                  "CREATE INDEX [IX_{0}_{1}] ON [{0}]([{1}])",
			                                  EscapeIdentifier(foreignTable.Name), EscapeIdentifier(foreignColumn)));

			    // Add relation to relation collection
				if (_relations != null)
				{
					using (IDataReader dr = SystemStoredProcedure.ExecuteSpFKeys(primaryTable.Name, foreignTable.Name))
					{
						while (dr.Read())
						{
							// The column name is compared case-insensitively, and the first match
							// ends the search.
							if (string.Compare((string)dr["FKCOLUMN_NAME"], foreignColumn, true) == 0)
							{
								string pk_table = (string)dr["PKTABLE_NAME"];
								string pk_name = (string)dr["PK_NAME"];
								string pk_column = (string)dr["PKCOLUMN_NAME"];
								string fk_table = (string)dr["FKTABLE_NAME"];
								string fk_name = (string)dr["FK_NAME"];
								string fk_column = (string)dr["FKCOLUMN_NAME"];

								relationship = new Relationship(pk_table, pk_name, new string[] { pk_column }, fk_table, fk_name, new string[] { fk_column }, ((short)dr["DELETE_RULE"] == 0));

								_relations.AddInternal(relationship);
								break;
							}
						}
						// Throwing here skips scope.Commit, so the constraint and index are left
						// in an uncommitted transaction.
						if (relationship == null) throw new InvalidOperationException();
					}
				}
				else
				{
					// Without a relation cache, the first relationship of primaryTable whose
					// foreign table matches is returned, whatever its column. It is null if none
					// matches.
					Relationship[] parents = primaryTable.GetRelationships();
					foreach (Relationship relShip in parents)
					{
						if (relShip.ForeignKeyTable == foreignTable.Name)
						{
							relationship = relShip;
							break;
						}
					}
				}
				scope.Commit();
			}
			return relationship;
		}
		#endregion

		#region DropRelation
		/// <summary>
		/// Drops the index that CreateRelation names from the foreign table and its first foreign
		/// column, but only if it exists. The constraint is dropped afterwards, and the cache is
		/// updated last.
		/// </summary>
		public void DropRelation(Relationship relation)
		{
            SqlHelper.ExecuteNonQuery(SqlContext.Current, CommandType.Text, 
                string.Format(
                    "IF EXISTS (SELECT name FROM sysindexes WHERE name = 'IX_{0}_{1}') DROP INDEX [{2}].[IX_{2}_{3}]", 
                    EscapeLiteral(relation.ForeignKeyTable), EscapeLiteral(relation.ForeignKeyColumns[0]),
                    EscapeIdentifier(relation.ForeignKeyTable), EscapeIdentifier(relation.ForeignKeyColumns[0])));

			StringBuilder builder = new StringBuilder();

			builder.Append("ALTER TABLE [");
			builder.Append(EscapeIdentifier(relation.ForeignKeyTable));
			builder.Append("] DROP CONSTRAINT [");
			builder.Append(EscapeIdentifier(relation.ForeignKeyName));
			builder.Append("]");

            SqlHelper.ExecuteNonQuery(SqlContext.Current, CommandType.Text, builder.ToString());
			
			if (_relations != null)
				_relations.RemoveInternal(relation);
		}
		#endregion

		#endregion

		#region RegisterDBResetCallback

		/// <summary>
		/// OnTransactionCompleted runs when the scope completes, whether it succeeds or fails.
		/// </summary>
		internal static void RegisterResetCallback(TransactionScope scope)
		{
			scope.AddCallback(new TransactionCallback(OnTransactionCompleted), null);
		}

		/// <summary>
		/// After a failed transaction, both caches of the current context's Database are cleared.
		/// Tables or relations added during the rolled-back work then vanish, and the next access
		/// reloads them from the database.
		/// </summary>
		private static void OnTransactionCompleted(bool isSuccessful, object state)
		{
			lock (typeof(Database))
			{
				if(! isSuccessful)
				{
					SqlContext.Current.Database._tables = null;
					SqlContext.Current.Database._relations = null;
				}
			}
		}
		#endregion

        /// <summary>
        /// Maps a connection string to its default database name. The shown code only adds entries;
        /// Synchronized makes single calls thread-safe, while the lock in ActiveDbName guards the
        /// check-then-add.
        /// </summary>
        private static Hashtable dbHash = Hashtable.Synchronized(new Hashtable());
	}
	#endregion
}
