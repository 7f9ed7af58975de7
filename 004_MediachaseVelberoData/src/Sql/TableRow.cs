/*
 * Loads, holds and saves one database row that may span a base table plus extended tables that
 * share its primary key. Values are kept in one flat array: all base table columns in order, then
 * each extended table's columns without its primary key. Load, CreateParameterList and IndexOf all
 * rely on this layout. State decides whether Update inserts, updates or does nothing. Subclasses
 * supply the table metadata by overriding GetTableInfo and GetExtendedTableInfo.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Mediachase.Velbero.Data.Sql.Management;

namespace Mediachase.Velbero.Data.Sql
{
	public class TableRow
	{
		private object[] _values;
		private DataRowState _state = DataRowState.Unchanged;

		#region Protected Properties
		protected Mediachase.Velbero.Data.Sql.Management.Table Table
		{
			get
			{
				return GetTableInfo();
			}
		}

		protected Mediachase.Velbero.Data.Sql.Management.Table[] ExtendedTables
		{
			get
			{
				return GetExtendedTableInfo();
			}
		}

		/// <summary>
		/// Counts the base table columns plus each extended table's columns minus one. For example,
		/// a 4-column base and one 3-column extension give 6 slots.
		/// </summary>
		protected int ColumnCount
		{
			get
			{
				int ret = Table.Columns.Count;

				foreach (Mediachase.Velbero.Data.Sql.Management.Table table in ExtendedTables)
					ret += table.Columns.Count - 1; // -1 because the PK in extended table is one and the same as in base table
				
				return ret;
			}
		}

		protected Object[] Values
		{
			get { return _values; }
			set { _values = value; }
		}

		protected System.Data.DataRowState State
		{
			get { return _state; }
			set { _state = value; }
		}
		#endregion

		#region Constructors
		/// <summary>
		/// A row built without data is new, so Update inserts it.
		/// </summary>
		protected TableRow()
		{
			_state = DataRowState.Added;
		}

		/// <summary>
		/// Table comes from the overridden GetTableInfo, and a missing key throws instead of
		/// leaving an empty row.
		/// </summary>
		protected TableRow(int primaryKeyId)
		{
			using (IDataReader reader = DataHelper.Select(Table.Name, Table.PrimaryKey.Name, primaryKeyId))
			{
				if (reader.Read())
				{
					Load(reader);
				}
				else
					throw new Exception(string.Format("Record with {0}.{1}={2} not found", Table.Name, Table.PrimaryKey.Name, primaryKeyId));
			}
		}

		protected TableRow(IDataReader reader)
		{
			Load(reader);
		}
		#endregion

		/// <summary>
		/// Resets State to Unchanged and refills the array in the flat layout, reading each value
		/// from the reader by column name.
		/// </summary>
		public virtual void Load(IDataReader reader)
		{
			_values = new object[ColumnCount];
			_state = DataRowState.Unchanged;
			int j = 0;
			Column column;
			foreach (object obj in Table.Columns)
			{
				column = (Column)obj;
				_values[j++] = SqlHelper.DBNull2Null(reader[column.Name]);
			}

			foreach (Mediachase.Velbero.Data.Sql.Management.Table table in ExtendedTables)
			{
				foreach (object obj in table.Columns)
				{
					column = (Column)obj;
					if (!column.IsPrimaryKey)
					{
						_values[j++] = SqlHelper.DBNull2Null(reader[column.Name]);
					}
				}
			}
		}

		#region Protected Methods
		/// <summary>
		/// Parameters are named "@" plus the column name and follow the same order as the values
		/// array, so parameter i matches value i.
		/// </summary>
		protected SqlParameter[] CreateParameterList()
		{
			SqlParameter[] parms = new SqlParameter[ColumnCount];
			int i = 0;
			Column col;
			foreach (object obj in Table.Columns)
			{
				col = (Column)obj;
				parms[i] = SqlHelper.SqlParameter("@" + col.Name, col.SqlDbType, col.Length, _values[i]);
				i++;
			}

			foreach (Mediachase.Velbero.Data.Sql.Management.Table table in ExtendedTables)
			{
				foreach (object obj in table.Columns)
				{
					col = (Column)obj;
					if (!col.IsPrimaryKey)
					{
						parms[i] = SqlHelper.SqlParameter("@" + col.Name, col.SqlDbType, col.Length, _values[i]);
						i++;
					}
				}
			}
			return parms;
		}

		/// <summary>
		/// Update rows in database. Called on every row update
		/// </summary>
		public virtual void Update()
		{
			if (_state == DataRowState.Modified)
			{
				DataHelper.Update(Table.Name, CreateParameterList());
			}
			else if (_state == DataRowState.Added)
			{
				string pk = Table.PrimaryKey.Name;
				// Stores the generated key; the row then exists, so a repeated Update updates it.
				this[pk] = DataHelper.Insert(Table.Name, pk, CreateParameterList());
				_state = DataRowState.Unchanged;
			}
		}

		#region Abstract Methods
		/// <summary>
		/// Both throw here, so subclasses must override them before any constructor or member that
		/// reads Table or ExtendedTables is used.
		/// </summary>
		protected virtual Mediachase.Velbero.Data.Sql.Management.Table GetTableInfo()
		{
			throw new NotImplementedException();
		}

		protected virtual Mediachase.Velbero.Data.Sql.Management.Table[] GetExtendedTableInfo()
		{
			throw new NotImplementedException();
		}
		#endregion Abstract Methods
		#endregion Protected Methods

		#region Protected Static Methods
		/// <summary>
		/// Returns the columns of current whose names are absent from original.
		/// </summary>
		protected static ColumnCollection LoadExtended(Mediachase.Velbero.Data.Sql.Management.Table original, Mediachase.Velbero.Data.Sql.Management.Table current)
		{
			ColumnCollection columns = new ColumnCollection();
			foreach (Column column in current.Columns)
			{
				if (!original.Columns.Contains(column.Name))
				{
					columns.AddInternal(column);
				}
			}

			return columns;
		}
		#endregion Protected Static Methods
		/// <summary>
		/// Maps a column name to its slot. Take a 4-column base and an extension [Id (key), X, Y].
		/// Y is found at 2, moved to 1 because it comes after the key, and returned as 1 + 4 = 5.
		/// The extension's key maps to -1 unless the base has a column of that name.
		/// </summary>
		protected int IndexOf(string ColumnName)
		{
			int index = Table.Columns.IndexOf(ColumnName);
			if (index == -1)
			{
				// Check extended tables
				int columnCount = Table.Columns.Count;
				foreach (Mediachase.Velbero.Data.Sql.Management.Table extTable in ExtendedTables)
				{
					index = extTable.Columns.IndexOf(ColumnName);
					if (index != -1)
					{
						// Consider the PK duplicates
						int extPrimaryKeyIndex = extTable.Columns.IndexOf(extTable.PrimaryKey);
						if (index > extPrimaryKeyIndex)
						{
							index--;
						}
						else if (index == extPrimaryKeyIndex)
						{
							return -1;
						}

						return index + columnCount;
					}

					// Moves the offset past this extension's slots, its key excluded.
					columnCount = columnCount + extTable.Columns.Count - 1;
				}

				return -1;
			}
			else
				return index;
		}

		#region Public Properties
		public object this[int index]
		{
			get
			{
				if (this._values == null)
					return null;
				else
					return this._values[index];
			}
			// Setting a value allocates the array when it is empty and moves an Unchanged row to
			// Modified. An Added row stays Added, so Update still inserts it.
			set
			{
				if (this._values == null)
				{
					this._values = new object[ColumnCount];
				}
				this._values[index] = value;
				if (_state == DataRowState.Unchanged)
				{
					_state = DataRowState.Modified;
				}
			}
		}

		/// <summary>
		/// An unknown name makes IndexOf return -1, which the array access rejects.
		/// </summary>
		public object this[string columnName]
		{
			get
			{
				if (this._values == null)
					return null;
				else
					return this._values[IndexOf(columnName)];
			}
			set
			{
				if (this._values == null)
				{
					this._values = new object[ColumnCount];
				}
				this._values[IndexOf(columnName)] = value;
				if (_state == DataRowState.Unchanged)
				{
					_state = DataRowState.Modified;
				}
			}
		}
		#endregion Public Properties
	}
}
