#pragma warning disable 1591
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Configuration;

using Mediachase.Velbero.Data.Sql.Management;
using Mediachase.Velbero.Data;
using Mediachase.Velbero.Data.Meta;
using Mediachase.Velbero.Data.Meta.Schema;
using Mediachase.Velbero.Data.Meta.Configuration;

namespace Mediachase.Velbero.Data.Sql
{
	/// <summary>
	/// Represents a row of a custom table.
	/// </summary>
	public class CustomTableRow
	{
		private TableConfig _config;
		private object[] _values;
		private Hashtable _names;
		private string[] _columns;
		private PrimaryKeyId? _primaryKeyId;

		/// <summary>
		/// Gets or sets the values.
		/// </summary>
		/// <value>The values.</value>
		protected object[] Values
		{
			get { return _values; }
			set { _values = value; }
		}

		/// <summary>
		/// Gets or sets the names.
		/// </summary>
		/// <value>The names.</value>
		protected Hashtable Names
		{
			get { return _names; }
			set { _names = value; }
		}

		private DataRowState _state = DataRowState.Unchanged;
		/// <summary>
		/// Gets or sets the state.
		/// </summary>
		/// <value>The state.</value>
		protected DataRowState State
		{
			get { return _state; }
			set { _state = value; }
		}

		/// <summary>
		/// Gets the table.
		/// </summary>
		/// <value>The table.</value>
		protected Mediachase.Velbero.Data.Sql.Management.Table Primary
		{
			get { return Config.Primary; }
		}

		/// <summary>
		/// Gets the config.
		/// </summary>
		/// <value>The config.</value>
		protected TableConfig Config
		{
			get { return _config; }
		}

		/// <summary>
		/// Gets the table.
		/// </summary>
		/// <returns></returns>
		public Table GetTable()
		{
			return Primary;
		}

		/// <summary>
		/// Gets the extended tables.
		/// </summary>
		/// <returns></returns>
		public Table[] GetExtendedTables()
		{
			return Config.Extended.ToArray();
		}

		/// <summary>
		/// Gets the joined tables.
		/// </summary>
		/// <returns></returns>
		public JoinedTable[] GetJoinedTables()
		{
			return Config.Joined.ToArray();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="CustomTableRow"/> class.
		/// </summary>
		/// <param name="table">The table.</param>
		public CustomTableRow(Table table)
		{
			_config = new TableConfig(table);
			CreateColumns();

			_state = DataRowState.Added;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="CustomTableRow"/> class.
		/// </summary>
		/// <param name="config">The config.</param>
		public CustomTableRow(TableConfig config)
		{
			_config = config;
			CreateColumns();

			_state = DataRowState.Added;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="CustomTableRow"/> class.
		/// </summary>
		/// <param name="table">The table.</param>
		/// <param name="reader">The reader.</param>
		public CustomTableRow(Table table, IDataReader reader)
		{
			_config = new TableConfig(table);
			CreateColumns();

			Load(reader);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="CustomTableRow"/> class.
		/// </summary>
		/// <param name="config">The config.</param>
		/// <param name="reader">The reader.</param>
		public CustomTableRow(TableConfig config, IDataReader reader)
		{
			_config = config;
			CreateColumns();

			Load(reader);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="CustomTableRow"/> class.
		/// </summary>
		/// <param name="table">The table.</param>
		/// <param name="primaryKeyId">The primary key id.</param>
		public CustomTableRow(Table table, PrimaryKeyId primaryKeyId)
		{
			_config = new TableConfig(table);
			CreateColumns();

			// A missing row throws a plain Exception naming the table, key column and value, not
			// ObjectNotFoundException.
			using (IDataReader reader = DataHelper.Select(Primary.Name, Primary.PrimaryKey.Name, (int)primaryKeyId))
			{
				if (reader.Read())
					Load(reader);
				else
					throw new Exception(String.Format("Record with {0}.{1}={2} not found", Primary.Name, Primary.PrimaryKey.Name, primaryKeyId));
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="CustomTableRow"/> class.
		/// </summary>
		/// <param name="config">The config.</param>
		/// <param name="primaryKeyId">The primary key id.</param>
		public CustomTableRow(TableConfig config, int primaryKeyId)
		{
			_config = config;
			CreateColumns();

			using (IDataReader reader = DataHelper.Select(Primary.Name, Primary.PrimaryKey.Name, primaryKeyId))
			{
				if (reader.Read())
					Load(reader);
				else
					throw new Exception(String.Format("Record with {0}.{1}={2} not found", Primary.Name, Primary.PrimaryKey.Name, primaryKeyId));
			}
		}

		/// <summary>
		/// Gets the primary key id.
		/// </summary>
		/// <value>The primary key id.</value>
		public PrimaryKeyId? PrimaryKeyId
		{
			get { return _primaryKeyId; }
			set
			{
				// The indexer is set before the field. An unknown key column name throws, leaving
				// _primaryKeyId unchanged, and the write can turn an Unchanged row into Modified.
				this[Primary.PrimaryKey.Name] = value;
				_primaryKeyId = value;
			}
		}

		/// <summary>
		/// Lists the specified table.
		/// </summary>
		/// <param name="table">The table.</param>
		/// <returns></returns>
		public static CustomTableRow[] List(Table table)
		{
			MetaObjectSection moCfg = (MetaObjectSection)ConfigurationManager.GetSection("mediachase.velbero.data/metaObject");
			ArrayList result = new ArrayList();
			using (IDataReader reader = DataHelper.List(table.Name))
			{
				while (reader.Read())
				{
					result.Add(new CustomTableRow(table, reader));

					// The cap is checked after each add, so at most MaxListObject rows are
					// returned. Without the config section the list is unbounded.
					if (result.Count >= (moCfg == null ? Int32.MaxValue : moCfg.MaxListObject))
						break;
				}
			}
			return (CustomTableRow[])result.ToArray(typeof(CustomTableRow));
		}

		/// <summary>
		/// Lists the specified config.
		/// </summary>
		/// <param name="config">The config.</param>
		/// <returns></returns>
		public static CustomTableRow[] List(TableConfig config)
		{
			MetaObjectSection moCfg = (MetaObjectSection)ConfigurationManager.GetSection("mediachase.velbero.data/metaObject");
			ArrayList result = new ArrayList();
			using (IDataReader reader = DataHelper.List(config, moCfg == null ? Int32.MaxValue : moCfg.MaxListObject))
			{
				while (reader.Read())
				{
					result.Add(new CustomTableRow(config, reader));
				}
			}
			return (CustomTableRow[])result.ToArray(typeof(CustomTableRow));
		}

		/// <summary>
		/// Lists the specified table.
		/// </summary>
		/// <param name="table">The table.</param>
		/// <param name="sorting">The sorting.</param>
		/// <returns></returns>
		public static CustomTableRow[] List(Table table, params SortingElement[] sorting)
		{
			ArrayList result = new ArrayList();
			using (IDataReader reader = DataHelper.List(table.Name, sorting))
			{
				while (reader.Read())
				{
					result.Add(new CustomTableRow(table, reader));
				}
			}
			return (CustomTableRow[])result.ToArray(typeof(CustomTableRow));
		}

		/// <summary>
		/// Lists the specified config.
		/// </summary>
		/// <param name="config">The config.</param>
		/// <param name="sorting">The sorting.</param>
		/// <returns></returns>
		public static CustomTableRow[] List(TableConfig config, params SortingElement[] sorting)
		{
			MetaObjectSection moCfg = (MetaObjectSection)ConfigurationManager.GetSection("mediachase.velbero.data/metaObject");
			ArrayList result = new ArrayList();
			using (IDataReader reader = DataHelper.List(config, moCfg == null ? Int32.MaxValue : moCfg.MaxListObject, sorting))
			{
				while (reader.Read())
				{
					result.Add(new CustomTableRow(config, reader));
				}
			}
			return (CustomTableRow[])result.ToArray(typeof(CustomTableRow));
		}

		/// <summary>
		/// Lists the specified table.
		/// </summary>
		/// <param name="table">The table.</param>
		/// <param name="filters">The filters.</param>
		/// <returns></returns>
		public static CustomTableRow[] List(Table table, params FilterElement[] filters)
		{
			ArrayList result = new ArrayList();
			using (IDataReader reader = DataHelper.List(table.Name, filters))
			{
				while (reader.Read())
				{
					result.Add(new CustomTableRow(table, reader));
				}
			}
			return (CustomTableRow[])result.ToArray(typeof(CustomTableRow));
		}

		/// <summary>
		/// Lists the specified config.
		/// </summary>
		/// <param name="config">The config.</param>
		/// <param name="filters">The filters.</param>
		/// <returns></returns>
		public static CustomTableRow[] List(TableConfig config, params FilterElement[] filters)
		{
			MetaObjectSection moCfg = (MetaObjectSection)ConfigurationManager.GetSection("mediachase.velbero.data/metaObject");
			ArrayList result = new ArrayList();
			using (IDataReader reader = DataHelper.List(config, moCfg == null ? Int32.MaxValue : moCfg.MaxListObject, filters))
			{
				while (reader.Read())
				{
					result.Add(new CustomTableRow(config, reader));
				}
			}
			return (CustomTableRow[])result.ToArray(typeof(CustomTableRow));
		}

		/// <summary>
		/// Lists the specified table.
		/// </summary>
		/// <param name="table">The table.</param>
		/// <param name="filters">The filters.</param>
		/// <param name="sorting">The sorting.</param>
		/// <returns></returns>
		public static CustomTableRow[] List(Table table, FilterElementCollection filters, SortingElementCollection sorting)
		{
			ArrayList result = new ArrayList();
			using (IDataReader reader = DataHelper.List(table.Name, filters, sorting))
			{
				while (reader.Read())
				{
					result.Add(new CustomTableRow(table, reader));
				}
			}

			return (CustomTableRow[])result.ToArray(typeof(CustomTableRow));
		}

		/// <summary>
		/// Lists the specified table.
		/// </summary>
		/// <param name="table">The table.</param>
		/// <param name="filters">The filters.</param>
		/// <param name="sorting">The sorting.</param>
		/// <param name="start">The start.</param>
		/// <param name="count">The count.</param>
		/// <returns></returns>
		public static CustomTableRow[] List(Table table, FilterElementCollection filters, SortingElementCollection sorting, int start, int count)
		{
			ArrayList result = new ArrayList();
			// Fetching start + count rows lets the first start rows be skipped client-side. For
			// example, start=20 and count=10 reads 30 rows and keeps rows 21–30.
			using (IDataReader reader = DataHelper.List(table.Name, start + count, filters, sorting))
			{
				// Checking count first would avoid one extra Read; as written, the loop stops once
				// count reaches zero or the reader runs out.
				while (reader.Read() && count > 0)
				{
					if (start == 0)
					{
						result.Add(new CustomTableRow(table, reader));
						count--;
					}
					else
						start--;
				}
			}

			return (CustomTableRow[])result.ToArray(typeof(CustomTableRow));
		}

		/// <summary>
		/// Lists the specified config.
		/// </summary>
		/// <param name="config">The config.</param>
		/// <param name="filters">The filters.</param>
		/// <param name="sorting">The sorting.</param>
		/// <returns></returns>
		public static CustomTableRow[] List(TableConfig config, FilterElementCollection filters, SortingElementCollection sorting)
		{
			MetaObjectSection moCfg = (MetaObjectSection)ConfigurationManager.GetSection("mediachase.velbero.data/metaObject");
			ArrayList result = new ArrayList();
			using (IDataReader reader = DataHelper.List(config, moCfg == null ? Int32.MaxValue : moCfg.MaxListObject, filters, sorting))
			{
				while (reader.Read())
				{
					result.Add(new CustomTableRow(config, reader));
				}
			}

			return (CustomTableRow[])result.ToArray(typeof(CustomTableRow));
		}

		/// <summary>
		/// Lists the specified config.
		/// </summary>
		/// <param name="config">The config.</param>
		/// <param name="filters">The filters.</param>
		/// <param name="sorting">The sorting.</param>
		/// <param name="start">The start.</param>
		/// <param name="count">The count.</param>
		/// <returns></returns>
		public static CustomTableRow[] List(TableConfig config, FilterElementCollection filters, SortingElementCollection sorting, int start, int count)
		{
			ArrayList result = new ArrayList();
			using (IDataReader reader = DataHelper.List(config, start + count, filters, sorting))
			{
				while (reader.Read() && count > 0)
				{
					if (start == 0)
					{
						result.Add(new CustomTableRow(config, reader));
						count--;
					}
					else
						start--;
				}
			}

			return (CustomTableRow[])result.ToArray(typeof(CustomTableRow));
		}

		/// <summary>
		/// Lists the specified table.
		/// </summary>
		/// <param name="table">The table.</param>
		/// <param name="sorting">The sorting.</param>
		/// <param name="start">The start.</param>
		/// <param name="count">The count.</param>
		/// <returns></returns>
		public static CustomTableRow[] List(Table table, SortingElementCollection sorting, int start, int count)
		{
			ArrayList result = new ArrayList();
			using (IDataReader reader = DataHelper.List(table.Name, start + count, sorting.ToArray()))
			{
				while (reader.Read() && count > 0)
				{
					if (start == 0)
					{
						result.Add(new CustomTableRow(table, reader));
						count--;
					}
					else
						start--;
				}
			}

			return (CustomTableRow[])result.ToArray(typeof(CustomTableRow));
		}

		/// <summary>
		/// Lists the specified config.
		/// </summary>
		/// <param name="config">The config.</param>
		/// <param name="sorting">The sorting.</param>
		/// <param name="start">The start.</param>
		/// <param name="count">The count.</param>
		/// <returns></returns>
		public static CustomTableRow[] List(TableConfig config, SortingElementCollection sorting, int start, int count)
		{
			ArrayList result = new ArrayList();
			using (IDataReader reader = DataHelper.List(config, start + count, sorting.ToArray()))
			{
				while (reader.Read() && count > 0)
				{
					if (start == 0)
					{
						result.Add(new CustomTableRow(config, reader));
						count--;
					}
					else
						start--;
				}
			}

			return (CustomTableRow[])result.ToArray(typeof(CustomTableRow));
		}


		/// <summary>
		/// Gets the count of the total.
		/// </summary>
		/// <param name="table">The table.</param>
		/// <param name="filters">The filters.</param>
		/// <returns></returns>
		public static int GetTotalCount(Table table, params FilterElement[] filters)
		{
			return DataHelper.GetTotalCount(table.Name, filters);
		}

		/// <summary>
		/// Gets the count of the total.
		/// </summary>
		/// <param name="config">The config.</param>
		/// <param name="filters">The filters.</param>
		/// <returns></returns>
		public static int GetTotalCount(TableConfig config, params FilterElement[] filters)
		{
			// Filters apply to the primary table name only; joins, extensions and the list cap in
			// the config are not used for the count.
			return DataHelper.GetTotalCount(config.Primary.Name, filters);
		}

		/// <summary>
		/// Gets the reader.
		/// </summary>
		/// <param name="table">The table.</param>
		/// <param name="reader">The reader.</param>
		/// <returns></returns>
		public static IDataReader GetReader(Table table, params Table[] reader)
		{
			return DataHelper.List(table.Name);
		}

		/// <summary>
		/// Gets the reader.
		/// </summary>
		/// <param name="table">The table.</param>
		/// <param name="filters">The filters.</param>
		/// <returns></returns>
		public static IDataReader GetReader(Table table, params FilterElement[] filters)
		{
			return DataHelper.List(table.Name, filters);
		}

		/// <summary>
		/// Gets the reader.
		/// </summary>
		/// <param name="config">The config.</param>
		/// <param name="filters">The filters.</param>
		/// <returns></returns>
		public static IDataReader GetReader(TableConfig config, params FilterElement[] filters)
		{
			return DataHelper.List(config, filters);
		}

		/// <summary>
		/// Gets the reader.
		/// </summary>
		/// <param name="table">The table.</param>
		/// <param name="filters">The filters.</param>
		/// <param name="sorting">The sorting.</param>
		/// <returns></returns>
		public static IDataReader GetReader(Table table, FilterElementCollection filters, SortingElementCollection sorting)
		{
			return DataHelper.List(table.Name, filters, sorting);
		}

		/// <summary>
		/// Gets the reader.
		/// </summary>
		/// <param name="config">The config.</param>
		/// <param name="filters">The filters.</param>
		/// <param name="sorting">The sorting.</param>
		/// <returns></returns>
		public static IDataReader GetReader(TableConfig config, FilterElementCollection filters, SortingElementCollection sorting)
		{
			return DataHelper.List(config, filters, sorting);
		}

		/// <summary>
		/// Gets the table.
		/// </summary>
		/// <param name="config">The config.</param>
		/// <returns></returns>
		public static DataTable GetTable(TableConfig config)
		{
			return DataHelper.GetDataTable(config);
		}

		/// <summary>
		/// Gets the table.
		/// </summary>
		/// <param name="table">The table.</param>
		/// <param name="filters">The filters.</param>
		/// <returns></returns>
		public static DataTable GetTable(Table table, params FilterElement[] filters)
		{
			return DataHelper.GetDataTable(table.Name, filters);
		}

		/// <summary>
		/// Gets the table.
		/// </summary>
		/// <param name="config">The config.</param>
		/// <param name="filters">The filters.</param>
		/// <returns></returns>
		public static DataTable GetTable(TableConfig config, params FilterElement[] filters)
		{
			return DataHelper.GetDataTable(config, filters);
		}

		/// <summary>
		/// Deletes this instance.
		/// </summary>
		public virtual void Delete()
		{
			// The state is marked Deleted before the database call, so it stays Deleted even if
			// that call throws.
			_state = DataRowState.Deleted;
			// A row with no key value was never stored, so nothing is sent to the database; only
			// the state changes.
			if (this[Primary.PrimaryKey.Name] != null)
				Delete(Config, PrimaryKeyId ?? (PrimaryKeyId)(-1));
		}

		/// <summary>
		/// Deletes the specified config.
		/// </summary>
		/// <param name="config">The config.</param>
		/// <param name="primaryKeyId">The primary key id.</param>
		public static void Delete(TableConfig config, PrimaryKeyId primaryKeyId)
		{
			// Commit runs only if the delete succeeds. If it throws, the scope is disposed without
			// a commit.
			using (TransactionScope ts = DataContext.Current.BeginTransaction())
			{
				DataHelper.Delete(config.Primary.Name, config.Primary.PrimaryKey.Name, primaryKeyId);
				ts.Commit();
			}
		}

		/// <summary>
		/// Loads the specified reader.
		/// </summary>
		/// <param name="reader">The reader.</param>
		public virtual void Load(IDataReader reader)
		{
			// Loading resets the state to Unchanged, so values read from the source do not count
			// as modifications.
			_state = DataRowState.Unchanged;

			for (int i = 0; i < _columns.Length; i++)
			{
				// Each slot is read by its flattened name, so the reader must return a column for
				// every name in _columns or the lookup fails.
				this._values[i] = SqlHelper.DBNull2Null(reader[_columns[i]]);
			}

			object rawPK = reader[Primary.PrimaryKey.Name];

			// Only int and Guid keys are recognised. Any other type, or DBNull, leaves
			// _primaryKeyId as it was.
			if (rawPK is int)
				_primaryKeyId = (PrimaryKeyId)(int)rawPK;
			else if (rawPK is Guid)
				_primaryKeyId = (PrimaryKeyId)(Guid)rawPK;
		}

		/// <summary>
		/// Loads the specified row source.
		/// </summary>
		/// <param name="rowSource">The row source.</param>
		public virtual void Load(Dictionary<string, object> rowSource)
		{
			_state = DataRowState.Unchanged;

			for (int i = 0; i < _columns.Length; i++)
			{
				// Unlike the reader overload, names missing from the dictionary are skipped and
				// keep their current values.
				if (rowSource.ContainsKey(_columns[i]))
					this._values[i] = SqlHelper.DBNull2Null(rowSource[_columns[i]]);
			}

			// The key name itself must be present; a missing key makes the Dictionary indexer
			// throw KeyNotFoundException.
			object rawPK = rowSource[Primary.PrimaryKey.Name];

			if (rawPK is int)
				_primaryKeyId = (PrimaryKeyId)(int)rawPK;
			else if (rawPK is Guid)
				_primaryKeyId = (PrimaryKeyId)(Guid)rawPK;
		}


		/// <summary>
		/// Creates the columns.
		/// </summary>
		protected void CreateColumns()
		{
			_names = new Hashtable();

			CreateColumns(String.Empty, this.Config);

			// Every name in _names maps to a distinct index from 0 to Count-1, so one array slot
			// exists per flattened column.
			_values = new object[_names.Count];
			_columns = new string[_names.Count];
			// Inverts the name-to-index map so _columns[i] holds the name for _values[i];
			// Hashtable enumeration order does not matter because each name writes to its own
			// index.
			foreach (string n in _names.Keys)
			{
				_columns[(int)_names[n]] = n;
			}
		}

		/// <summary>
		/// Creates the new prefix.
		/// </summary>
		/// <param name="oldPrefix">The old prefix.</param>
		/// <param name="newPrefix">The new prefix.</param>
		/// <returns></returns>
		private static string CreateNewPrefix(string oldPrefix, string newPrefix)
		{
			// Appends the new prefix and an underscore to the old one, so "" with "Owner" gives
			// "Owner_".
			string result = String.Format("{0}{1}_", oldPrefix, newPrefix);

			return result;
		}

		/// <summary>
		/// Creates the columns.
		/// </summary>
		/// <param name="prefix">The prefix.</param>
		/// <param name="config">The config.</param>
		protected void CreateColumns(string prefix, TableConfig config)
		{
			// Order here fixes each column's slot: primary columns first, then the non-key columns
			// of each extended table, then joined aliases, then computed columns, then
			// sub-configs. CreateParameterList and CreateValueList walk the same first two groups
			// in the same order, so the orders must stay in step.
			foreach (Column col in config.Primary.Columns)
				_names.Add(prefix + col.Name, _names.Count);

			foreach (Table t in config.Extended)
			{
				foreach (Column col in t.Columns)
				{
					// Extended tables share the primary key column, which already has a slot from
					// the primary table, so only their other columns are added.
					if (!col.IsPrimaryKey)
					{
						_names.Add(prefix + col.Name, _names.Count);
					}
				}
			}

			foreach (JoinedTable jt in config.Joined)
			{
				foreach (JoinedColumn jc in jt.Columns)
				{
					_names.Add(prefix + jc.Alias, _names.Count);
				}
			}

			foreach (ComputedColumn cc in config.ComputedColumns)
			{
				_names.Add(prefix + cc.Name, _names.Count);
			}

			// Sub-config columns are flattened with a cumulative prefix. For example, a sub-config
			// "B" inside one with prefix "A_" gives names like "A_B_Name".
			foreach (SubTableConfig stc in config.SubConfigs)
			{
				CreateColumns(CreateNewPrefix(prefix, stc.Prefix), stc.TableConfig);
			}
		}

		/// <summary>
		/// Creates the parameter list.
		/// </summary>
		/// <returns></returns>
		protected SqlParameter[] CreateParameterList()
		{
			ArrayList result = new ArrayList();
			int i = 0;
			Mediachase.Velbero.Data.Sql.Management.Column col;
			object value;
			foreach (Mediachase.Velbero.Data.Sql.Management.Column c in Primary.Columns)
			{
				col = c;
				// Relies on primary columns occupying slots 0..n-1 in the order CreateColumns
				// assigned them.
				value = _values[i];
				result.Add(SqlHelper.SqlParameter("@" + col.Name, col.SqlDbType, col.Length, value));
				i++;
			}

			foreach (Table t in GetExtendedTables())
			{
				foreach (Mediachase.Velbero.Data.Sql.Management.Column c in t.Columns)
				{
					col = c;
					// Skipping the key column here without advancing i keeps i aligned with the
					// slots CreateColumns gave the extended non-key columns.
					if (!col.IsPrimaryKey)
					{
						result.Add(SqlHelper.SqlParameter("@" + col.Name, col.SqlDbType, col.Length, _values[i]));
						i++;
					}
				}
			}

			return (SqlParameter[])result.ToArray(typeof(SqlParameter));
		}

		/// <summary>
		/// Updates this instance.
		/// </summary>
		public virtual void Update()
		{
			// Only Modified rows are updated and only Added rows are inserted; Unchanged and
			// Deleted rows do nothing.
			if (_state == DataRowState.Modified)
			{
				DataHelper.Update(Config, CreateValueList());

			}
			else if (_state == DataRowState.Added)
			{
				// Assigning through the PrimaryKeyId setter stores the new key in its column slot
				// too. Because the state is still Added and not Unchanged, the indexer does not
				// switch it to Modified.
				PrimaryKeyId = DataHelper.Insert(Config, CreateValueList());
				// The row now exists, so a later change updates it instead of inserting it again.
				_state = DataRowState.Unchanged;
			}
		}

		/// <summary>
		/// Builds a name-to-value map over the primary and extended columns only; joined, computed
		/// and sub-config values are never written back. Dictionary.Add throws if an extended
		/// column name repeats a primary one.
		/// </summary>
		private Dictionary<string, object> CreateValueList()
		{
			Dictionary<string, object> result = new Dictionary<string, object>();
			int i = 0;
			Mediachase.Velbero.Data.Sql.Management.Column col;
			foreach (Mediachase.Velbero.Data.Sql.Management.Column c in Primary.Columns)
			{
				col = c;
				result.Add(col.Name, _values[i]);
				i++;
			}

			foreach (Table t in GetExtendedTables())
			{
				foreach (Mediachase.Velbero.Data.Sql.Management.Column c in t.Columns)
				{
					col = c;
					// The index only advances for non-key columns, matching the layout built by
					// CreateColumns.
					if (!col.IsPrimaryKey)
					{
						result.Add(col.Name, _values[i]);
						i++;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Determines whether the specified column name contains column name.
		/// </summary>
		/// <param name="columnName">The column name.</param>
		/// <returns>
		/// 	<c>true</c> if [contains] [the specified column name]; otherwise, <c>false</c>.
		/// </returns>
		public bool Contains(string columnName)
		{
			return (IndexOf(columnName) == -1) ? false : true;
		}

		/// <summary>
		/// Indexes the of.
		/// </summary>
		/// <param name="ColumnName">Name of the column.</param>
		/// <returns></returns>
		public int IndexOf(string ColumnName)
		{
			return _names.ContainsKey(ColumnName) ? (int)_names[ColumnName] : -1;
		}

		/// <summary>
		/// Gets or sets the columns.
		/// </summary>
		/// <value>The columns.</value>
		public string[] Columns
		{
			get { return _columns; }
			protected set { _columns = value; }
		}
		/// <summary>
		/// Gets or sets the <see cref="System.Object"/> at the specified index.
		/// </summary>
		/// <value></value>
		public object this[int index]
		{
			get { return (_values == null) ? null : _values[index]; }
			set
			{
				_values[index] = value;
				// Added and Deleted states are kept; only Unchanged becomes Modified, so a new row
				// still inserts after edits.
				if (_state == DataRowState.Unchanged)
				{
					_state = DataRowState.Modified;
				}
			}
		}

		/// <summary>
		/// Gets or sets the <see cref="System.Object"/> at the specified column name.
		/// </summary>
		/// <value></value>
		public object this[string columnName]
		{
			get
			{
				if (columnName == null)
				{
					throw new ArgumentNullException("columnName");
				}
				// Reading by name before any columns exist returns null instead of failing, but
				// unknown names throw once values exist.
				if (_values == null)
				{
					return null;
				}
				else
				{
					if (!_names.ContainsKey(columnName))
						throw new ArgumentException("Unknown column name '" + columnName + "'.", "columnName");

					return _values[(int)_names[columnName]];
				}
			}
			set
			{
				if (columnName == null)
				{
					throw new ArgumentNullException("columnName");
				}
				if (!_names.ContainsKey(columnName))
					throw new ArgumentException("Unknown column name '" + columnName + "'.", "columnName");

				_values[(int)_names[columnName]] = value;
				if (_state == DataRowState.Unchanged)
				{
					_state = DataRowState.Modified;
				}
			}
		}

		/// <summary>
		/// Extracts the specified prefix.
		/// </summary>
		/// <param name="table">The table.</param>
		/// <param name="prefix">The prefix.</param>
		/// <returns></returns>
		public CustomTableRow Extract(Table table, string prefix)
		{
			if (table == null)
				throw new ArgumentNullException("table");
			if (prefix == null)
				throw new ArgumentNullException("prefix");

			// Sub-row column names are the flattened names with "prefix_" stripped. For example,
			// "Owner_Name" becomes "Name" for prefix "Owner".
			string prefixAccessor = prefix + "_";
			CustomTableRow result = new CustomTableRow(table);
			Dictionary<string, object> subColumns = new Dictionary<string, object>();
			foreach (string s in Columns)
			{
				if (s.StartsWith(prefixAccessor))
				{
					subColumns.Add(s.Substring(prefixAccessor.Length), this[s]);
				}
			}
			// The extracted row is loaded, so its state is Unchanged. Load also needs the
			// sub-table's key name among the stripped columns or it throws.
			result.Load(subColumns);
			return result;
		}

		/// <summary>
		/// Extracts the specified config.
		/// </summary>
		/// <param name="config">The config.</param>
		/// <param name="prefix">The prefix.</param>
		/// <returns></returns>
		public CustomTableRow Extract(TableConfig config, string prefix)
		{
			if (config == null)
				throw new ArgumentNullException("config");
			if (prefix == null)
				throw new ArgumentNullException("prefix");

			string prefixAccessor = prefix + "_";
			CustomTableRow result = new CustomTableRow(config);
			Dictionary<string, object> subColumns = new Dictionary<string, object>();
			foreach (string s in Columns)
			{
				if (s.StartsWith(prefixAccessor))
				{
					subColumns.Add(s.Substring(prefixAccessor.Length), this[s]);
				}
			}
			result.Load(subColumns);
			return result;
		}

		/// <summary>
		/// Extracts the specified prefix.
		/// </summary>
		/// <param name="prefix">The prefix.</param>
		/// <returns></returns>
		public CustomTableRow Extract(string prefix)
		{
			if (prefix == null)
				throw new ArgumentNullException("prefix");
			// An unknown prefix throws ArgumentNullException, not ArgumentException.
			if (Config.GetSubConfig(prefix) == null)
				throw new ArgumentNullException("config.GetSubConfig(prefix)");

			return Extract(Config.GetSubConfig(prefix).TableConfig, prefix);
		}
	}
}



#pragma warning restore 1591
