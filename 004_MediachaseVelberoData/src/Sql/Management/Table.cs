/*
 * Describes one SQL Server table or view and manages its columns through system stored procedures
 * and ALTER TABLE statements. Columns are loaded on first access to Columns, which runs
 * FillColumns and then FillPK, and PrimaryKey is derived from that cached collection. AddColumn
 * and DropColumn change the live schema through SqlContext.Current and then reset the cached
 * column and primary key state, so the next read reflects the database. Static helpers convert
 * between type codes, SqlDbType, CLR types and SQL type names, and a detached table can be built
 * in memory without a database.
 */
namespace Mediachase.Velbero.Data.Sql.Management
{
	using System;
	using System.Data;
	using System.Collections;
    using System.Collections.Generic;
	using System.Data.SqlClient;
	using System.Text;
	using System.IO;
	using System.Xml.Schema;
	using System.Xml.Serialization;
	using System.Runtime.Serialization.Formatters.Soap;
    using System.Diagnostics.CodeAnalysis;

	[Serializable]
	public class Table
	{
        private string _owner;
        private string _name;
        private TableType _type;
        private Database _qualifier;
        private string _remarks;
        /// <summary>
        /// Null means the columns have not been loaded yet; the Columns getter fills it lazily and
        /// schema changes set it back to null.
        /// </summary>
        private ColumnCollection _columns = null;
        /// <summary>
        /// Cache for PrimaryKey, cleared together with the columns so it never points into a stale
        /// collection.
        /// </summary>
        private Column _pkColumn = null;

        #region Properties

        /// <summary>
		/// Gets the qualifier.
		/// </summary>
		/// <value>The qualifier.</value>
		public Database Qualifier
		{
			get { return _qualifier; }
		}

		/// <summary>
		/// Gets the owner.
		/// </summary>
		/// <value>The owner.</value>
		public string Owner
		{
			get { return _owner; }
		}

		/// <summary>
		/// Gets the name.
		/// </summary>
		/// <value>The name.</value>
		public string Name
		{
			get { return _name; }
		}

		/// <summary>
		/// Gets the type.
		/// </summary>
		/// <value>The type.</value>
		public TableType Type
		{
			get { return _type; }
		}

		/// <summary>
		/// Gets the remarks.
		/// </summary>
		/// <value>The remarks.</value>
		public string Remarks
		{
			get { return _remarks; }
		}

        /// <summary>
        /// Gets the columns.
        /// </summary>
        /// <value>The columns.</value>
		public ColumnCollection Columns
		{
			get
			{
				if (this._columns == null)
				{
					// The collection must be assigned before FillColumns runs, because FillColumns
					// adds through this.Columns; without this order the getter would re-enter
					// itself without end.
					this._columns = new ColumnCollection();

                    // When the table belongs to a database other than the active one, the shared
                    // transaction's connection is switched to that database so the system
                    // procedures read the right catalog.
                    if (Qualifier.Name != Database.ActiveDbName)
                    {
                        using (SqlTransactionScope tr = SqlContext.Current.BeginTransaction())
                        {
                            SqlContext.Current.Transaction.Connection.ChangeDatabase(Qualifier.Name);

							FillColumns();
							FillPK();

                            tr.Commit();
                        }
                    }
                    else
                    {
						FillColumns();
						FillPK();
                    }
				}
				return this._columns;
			}
		}

        /// <summary>
        /// Gets the primary key.
        /// </summary>
        /// <value>The primary key.</value>
		public Column PrimaryKey
		{
			get
			{
				if (this._pkColumn == null)
				{
					// Returns the first column flagged as primary key, loading the columns first
					// if needed; stays null when no column is flagged and is searched again on the
					// next call.
					foreach (Column col in this.Columns)
					{
						if (col.IsPrimaryKey)
						{
							this._pkColumn = col;
							break;
						}
					}
				}
				return this._pkColumn;
			}
		}

		#endregion

		/// <summary>
		/// Initializes a new instance of the <see cref="Table"/> class.
		/// </summary>
		/// <param name="qualifier">The qualifier.</param>
		/// <param name="owner">The owner.</param>
		/// <param name="name">The name.</param>
		/// <param name="type">The type.</param>
		/// <param name="remarks">The remarks.</param>
		public Table(Database qualifier, string owner, string name, TableType type, string remarks)
		{
			_qualifier = qualifier;
			_owner = owner;
			_name = name;
			_type = type;
			_remarks = remarks;
		}

        /// <summary>
        /// Gets the relationships.
        /// </summary>
        /// <value>The relationships.</value>
		public Relationship[] GetRelationships()
		{
			ArrayList al = new ArrayList();

			foreach (Relationship rel in SqlContext.Current.Database.Relations)
			{
				// Matches only on the bare table name with a case-sensitive comparison, so a
				// relation is included whether this table is its primary or foreign side.
				if (rel.PrimaryKeyTable == this.Name || rel.ForeignKeyTable == this.Name)
				{
					al.Add(rel);
				}
			}
			return (Relationship[])al.ToArray(typeof(Relationship));
		}

        /// <summary>
        /// Converts the SQL type2 type.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns></returns>
		public static Type ConvertSqlDbType2Type(SqlDbType type)
		{
			// Variant is returned as byte[]; any SqlDbType not listed, for example SmallMoney,
			// falls through to the NotSupportedException below.
			switch (type)
			{
				case SqlDbType.UniqueIdentifier:
					return typeof(Guid);

				case SqlDbType.Char:
				case SqlDbType.NChar:
				case SqlDbType.NText:
				case SqlDbType.NVarChar:
				case SqlDbType.Text:
				case SqlDbType.VarChar:
					return typeof(string);

				case SqlDbType.Bit:
					return typeof(bool);

				case SqlDbType.TinyInt:
					return typeof(byte);

				case SqlDbType.BigInt:
					return typeof(Int64);

				case SqlDbType.Binary:
				case SqlDbType.Image:
				case SqlDbType.VarBinary:
				case SqlDbType.Variant:
					return typeof(byte[]);

				case SqlDbType.Decimal:
				case SqlDbType.Money:
					return typeof(decimal);

				case SqlDbType.Int:
					return typeof(int);

				case SqlDbType.SmallInt:
					return typeof(Int16);

				case SqlDbType.Float:
					return typeof(double);

				case SqlDbType.Real:
					return typeof(float);

				case SqlDbType.DateTime:
					return typeof(DateTime);
			}

			throw new NotSupportedException(string.Format("SqlDataType {0} is not supported", type.ToString()));
		}

        /// <summary>
        /// Converts the SQL data type2 db type.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns></returns>
		public static SqlDbType ConvertSqlDataType2DbType(Int16 type)
		{
            // Maps the SQL_DATA_TYPE codes returned by sp_columns; any code not listed throws,
            // which stops FillColumns for the whole table.
            switch (type)
            {
                case -150: return SqlDbType.Variant;
                case -11: return SqlDbType.UniqueIdentifier;
                case -10: return SqlDbType.NText;
                case -9: return SqlDbType.NVarChar;
                case -8: return SqlDbType.NChar;
                case -7: return SqlDbType.Bit;
                case -6: return SqlDbType.TinyInt;
                case -5: return SqlDbType.BigInt;
                case -4: return SqlDbType.Image;
                case -3: return SqlDbType.VarBinary;
                case -2: return SqlDbType.Binary;
                case -1: return SqlDbType.Text;
                case 1: return SqlDbType.Char;
                case 3: return SqlDbType.Money;
                case 4: return SqlDbType.Int;
                case 5: return SqlDbType.SmallInt;
                case 6: return SqlDbType.Float;
                case 7: return SqlDbType.Real;
                case 9: return SqlDbType.DateTime;
                case 12: return SqlDbType.VarChar;
            }
			throw new NotSupportedException(string.Format("SqlDataType {0} is not supported", type.ToString()));
		}

        /// <summary>
        /// Converts the type of the SQL db type to string.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns></returns>
		public static string ConvertSqlDbTypeToString(SqlDbType type)
		{
			// Produces the type keyword without size or precision, e.g. NVarChar gives "nvarchar",
			// so callers must add any length themselves.
			switch (type)
			{
				case SqlDbType.UniqueIdentifier:
					return "uniqueidentifier";
				
				case SqlDbType.NText:
					return "ntext";

				case SqlDbType.NVarChar:
					return "nvarchar";

				case SqlDbType.NChar:
					return "nchar";

				case SqlDbType.Bit:
					return "bit";

				case SqlDbType.TinyInt:
					return "tinyint";

				case SqlDbType.BigInt:
					return "bigint";

				case SqlDbType.Image:
					return "image";

				case SqlDbType.VarBinary:
					return "varbinary";

				case SqlDbType.Binary:
					return "binary";

				case SqlDbType.Text:
					return "text";

				case SqlDbType.Char:
					return "char";

				case SqlDbType.Decimal:
					return "decimal";

				case SqlDbType.Int:
					return "int";

				case SqlDbType.SmallInt:
					return "smallint";

				case SqlDbType.Float:
					return "float";

				case SqlDbType.Real:
					return "real";

				case SqlDbType.DateTime:
					return "datetime";

				case SqlDbType.VarChar:
					return "varchar";

				case SqlDbType.Variant:
					return "sql_variant";

				case SqlDbType.Money:
					return "money";
			}
			throw new NotSupportedException(string.Format("SqlDataType {0} is not supported", type.ToString()));
		}

        /// <summary>
        /// Fills the columns.
        /// </summary>
		protected void FillColumns()
		{
			// Runs once per loaded Columns collection; each result row becomes one Column added in
			// result order.
			using (IDataReader reader = SystemStoredProcedure.ExecuteSpColumns(this.Name))
			{
				while (reader.Read())
				{
					string name = (string)reader["COLUMN_NAME"];
					int precision = (int)reader["PRECISION"];
					int length = (int)reader["LENGTH"];
					// A database NULL scale becomes short.MinValue, so callers can tell a missing
					// scale from a scale of zero.
					short scale = (short)SqlHelper.DBNull2Null(reader["SCALE"], (short)short.MinValue);
					short nullable = (short)reader["NULLABLE"];
					string defaultValue = (string)SqlHelper.DBNull2Null(reader["COLUMN_DEF"]);
					SqlDbType type = ConvertSqlDataType2DbType((short)reader["SQL_DATA_TYPE"]);

					// Identity columns are recognised from the TYPE_NAME text, e.g. "int identity"
					// sets the flag while "int" does not.
					bool identity = ((string)reader["TYPE_NAME"]).Contains("identity");

					if (type == SqlDbType.NChar || type == SqlDbType.NVarChar)
					{
						// LENGTH is reported in bytes and these Unicode types use two bytes per
						// character, so nvarchar(50) reports 100 and is stored here as 50.
						length = length / 2;
					}

					// A NULLABLE value of 1 means the column accepts nulls; any other value is
					// treated as NOT NULL.
					Column col = new Column(this, name, type, nullable == 0x1, length, defaultValue, identity, false, precision, scale);

					this.Columns.AddInternal(col);
				}
			}
		}

        /// <summary>
        /// Fills the PK.
        /// </summary>
		protected void FillPK()
		{
			using (IDataReader reader = SystemStoredProcedure.ExecuteSpPKeys(this.Name))
			{
				while (reader.Read())
				{
					string name = (string)reader["COLUMN_NAME"];
					short key = (short)reader["KEY_SEQ"];
					string pkName = (string)reader["PK_NAME"];

					// Writes through the field rather than the property because this runs inside
					// the Columns getter, after FillColumns has already filled the collection.
					this._columns[name].SetPrimaryKeyFlag(true);
					// Only the first row is read, so only that column gets the primary key flag.
					break; // Although documentation does not say this, call to sp_pkeys return all pks in result set
				}
			}
		}

		#region Serialization methods

        /// <summary>
        /// Xmls the serialize.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns></returns>
		public static string XmlSerialize(Table item)
		{
			SoapFormatter sf = new SoapFormatter();
			// A MemoryStream is used because we don't really want
			// to serialize to a real file.
			using (System.IO.MemoryStream stream = new System.IO.MemoryStream(1024))
			{
				sf.Serialize(stream, item);
				stream.Flush();

				// GetBuffer returns the whole internal buffer, which can be longer than the data
				// written, so decoding is limited to stream.Length bytes.
				return System.Text.Encoding.UTF8.GetString(stream.GetBuffer(), 0, (int)stream.Length);
			}
		}

        /// <summary>
        /// Xmls the deserialize.
        /// </summary>
        /// <param name="str">The STR.</param>
        /// <returns></returns>
		public static Table XmlDeserialize(string str)
		{
			SoapFormatter sf = new SoapFormatter();
			using (System.IO.MemoryStream stream = new System.IO.MemoryStream(1024))
			{
				byte[] buff = System.Text.Encoding.UTF8.GetBytes(str);
				stream.Write(buff, 0, buff.Length);
				stream.Flush();
				// Writing leaves the position at the end of the stream; it is rewound so
				// Deserialize reads from the first byte.
				stream.Position = 0;

				return (Table)sf.Deserialize(stream);
			}
		}

		#endregion

        /// <summary>
        /// Adds the column.
        /// </summary>
        /// <param name="column">The column.</param>
        /// <param name="formula">The formula.</param>
		public void AddColumn(Column column, string formula)
		{
			// Adds a computed column defined by the formula text; the column's own type and
			// nullability are not used here.
			StringBuilder qb = new StringBuilder();

			qb.Append("ALTER TABLE ");
			qb.Append(this.Name);
			qb.Append(" ADD [");
			qb.Append(column.Name);
			qb.AppendFormat("] AS {0}", formula);

			SqlHelper.ExecuteNonQuery(SqlContext.Current, CommandType.Text, qb.ToString());

			// Resetting both caches makes the next Columns or PrimaryKey access reload from the
			// database, which now includes the new column.
			_columns = null;
			_pkColumn = null;
		}

        /// <summary>
        /// Adds the column.
        /// </summary>
        /// <param name="column">The column.</param>
		public void AddColumn(Column column)
		{
			StringBuilder qb = new StringBuilder();
			qb.Append("ALTER TABLE ");
			qb.Append(this.Name);
			qb.Append(" ADD [");
			qb.Append(column.Name);
			qb.Append("] ");
			qb.Append(column.GetSqlTypeString());

			if (column.IsNullable)
			{
				qb.Append(" NULL");
			}
			else
			{
				qb.Append(" NOT NULL");
			}

			if (column.Identity == true)
			{
				// Placeholders are swapped on purpose so the seed comes first, e.g. seed 100 and
				// increment 5 give " IDENTITY (100, 5)".
				qb.Append(string.Format("  IDENTITY ({1}, {0})", column.IdentityIncrement, column.IdentitySeed));
			}
			else if (column.DefaultValue != null && column.DefaultValue != string.Empty && !column.IsNullable)
			{
				// A default is emitted only for a NOT NULL, non-identity column with a non-empty
				// default; nullable columns are added without one.
				qb.Append(" DEFAULT ");
				qb.Append(column.DefaultValue);
			}

			SqlHelper.ExecuteNonQuery(SqlContext.Current, CommandType.Text, qb.ToString());

			this._columns = null;
			this._pkColumn = null;
		}

        /// <summary>
        /// Drops the column.
        /// </summary>
        /// <param name="column">The column.</param>
		public void DropColumn(Column column)
		{
			StringBuilder qb = new StringBuilder();
			List<string> constraints = new List<string>();

			using (SqlTransactionScope tran = SqlContext.Current.BeginTransaction())
			{
				// The constraint lookup is skipped only when DefaultValue is exactly the empty
				// string; a null default still runs it.
				if (column.DefaultValue != string.Empty)
				{
					using (IDataReader reader = SqlHelper.ExecuteReader(SqlContext.Current, CommandType.StoredProcedure, "sp_helpconstraint", SqlHelper.SqlParameter("@objname", SqlDbType.NVarChar, 776, this.Name)))
					{
						// Go to second ResultSet
						reader.NextResult();

						while (reader.Read())
						{
							// Collects the default, single-column unique and single-column primary
							// key constraints on this column, because SQL Server will not drop a
							// column that such a constraint depends on.
							if ((string)reader["constraint_type"] == "DEFAULT on column " + column.Name)
							{
								constraints.Add((string)reader["constraint_name"]);
							}
							else if ((string)reader["constraint_type"] == "UNIQUE (non-clustered)" &&
								(string)reader["constraint_keys"] == column.Name)
							{
								constraints.Add((string)reader["constraint_name"]);
							}
							else if (((string)reader["constraint_type"]).Contains("PRIMARY KEY") &&
								(string)reader["constraint_keys"] == column.Name)
							{
								constraints.Add((string)reader["constraint_name"]);
							}
						}
					}

					// Drop constraints
					foreach (string constraintStr in constraints)
					{
						qb.Append("ALTER TABLE ");
						qb.Append(this.Name);
						qb.Append(" DROP CONSTRAINT [");
						qb.Append(constraintStr);
						qb.AppendLine("]");
						// Each DROP CONSTRAINT ends with a GO line so the constraints are dropped
						// before the DROP COLUMN that follows in the same script.
						qb.AppendLine("GO");
					}
				}

				qb.Append("ALTER TABLE ");
				qb.Append(this.Name);
				qb.Append(" DROP COLUMN [");
				qb.Append(column.Name);
				qb.Append("]");

				// DROP COLUMN may require a complex script
				SqlHelper.ExecuteScript(SqlContext.Current, qb.ToString());

				// The column is removed from the cached collection only after the commit succeeds;
				// if the script throws, the cache keeps the column.
				tran.Commit();
			}
			// Going through Columns loads the collection first when it was not cached, so the
			// removal still works on a fresh table object.
			this.Columns.RemoveInternal(column);
			this._pkColumn = null;
		}

        /// <summary>
        /// Adds the unique constraint.
        /// </summary>
        /// <param name="columnName">Name of the column.</param>
		public void AddUniqueConstraint(string columnName)
		{
			StringBuilder qb = new StringBuilder();
			qb.Append("ALTER TABLE ");
			qb.Append(this.Name);
			// Adds a nonclustered unique constraint on the PRIMARY filegroup; the cached columns
			// are left unchanged.
			qb.Append(" ADD UNIQUE NONCLUSTERED ([");
			qb.Append(columnName);
			qb.Append("]) ON [PRIMARY]");

			SqlHelper.ExecuteNonQuery(SqlContext.Current, CommandType.Text, qb.ToString());
		}

        /// <summary>
        /// Recreates the columns object.
        /// </summary>
		public void RefreshColumns()
		{
			// Only the column cache is cleared; the cached primary key column stays until another
			// schema change resets it.
			_columns = null;
		}

        /// <summary>
        /// Creates the detached table. No columns will be added automatically.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="columns">The columns.</param>
        /// <returns></returns>
		public static Table CreateDetachedTable(string name, params Column[] columns)
		{
			// Columns may be empty, which gives a table with no columns; only the name is
			// required.
			if (name == null)
				throw new ArgumentNullException("name");

			// Create a fake table
			Table fake = new Table(null, string.Empty, name, TableType.Table, "Mediachase detached from database, virtual table");
			// Pre-filling the collection keeps the Columns getter from loading, which matters
			// because this table has no qualifier database to read from.
			fake._columns = new ColumnCollection();
			foreach (Column column in columns)
			{
				// Each column is moved to the detached table, replacing any owner it had before.
				column.OwnerTable = fake;
				fake.Columns.AddInternal(column);
			}
			return fake;
		}

		#region public override string ToString()
		/// <summary>
		/// Converts to string.
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			// An empty or null name falls back to the default type name text.
			if (!string.IsNullOrEmpty(this.Name))
				return this.Name;
			else
				return base.ToString();
		}
		#endregion
	}
}
