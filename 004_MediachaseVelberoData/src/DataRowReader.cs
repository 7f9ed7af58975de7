/*
 * Exposes primary DataRow objects, wrapped in McTableConfigRows, through IDataReader so callers
 * can step through rows and read values by column name. Read moves a cursor held in _index. The
 * string indexer then reads the current primary row in one of three ways: directly, through the
 * first child row of a DataRelation stored for the column, or from joined rows keyed by the row's
 * integer Key value. Close and Dispose drop the rows reference, which IsClosed, Read and
 * FieldCount test. The typed getters, GetValue, GetValues and the integer indexer all throw, so
 * values can be read only through the string indexer.
 */
using System;
using System.Data;
using System.Text;
using Mediachase.Velbero.Data.Meta;
using Mediachase.Velbero.Data.Meta.Management;
using Mediachase.Velbero.Data.Sql;
using Mediachase.Velbero.Data.Sql.Management;

namespace Mediachase.Velbero.Data
{
	internal class DataRowReader : IDataReader, IDisposable
	{
		/// <summary>
		/// Source of rows and column maps; null once the reader is closed or disposed.
		/// </summary>
		private McTableConfigRows _rows;
		/// <summary>
		/// Cursor into PrimaryRows; it starts at -1 so the first Read moves it to row 0.
		/// </summary>
		private int _index;
		#region DataRowReader
		internal DataRowReader(McTableConfigRows rows)
		{
			_rows = rows;
			_index = -1;
		}

		/// <summary>
		/// Wraps a single row as a one-element array.
		/// </summary>
		[Obsolete]
		internal DataRowReader(DataRow row) : this(new DataRow[] { row })
		{ }

		/// <summary>
		/// Wraps bare rows; the resulting McTableConfigRows carries no key and no column maps.
		/// </summary>
		[Obsolete]
		internal DataRowReader(DataRow[] rows) : this(new McTableConfigRows(rows))
		{ }
		#endregion

		#region IDataReader Members

		#region Close
		/// <summary>
		/// Only drops the reference; after this Read returns false and IsClosed returns true.
		/// </summary>
		void IDataReader.Close()
		{
			_rows = null;
		}
		#endregion

		#region Depth
		int IDataReader.Depth
		{
			get { throw new Exception("The method or operation is not implemented."); }
		}
		#endregion

		#region GetSchemaTable
		DataTable IDataReader.GetSchemaTable()
		{
			throw new Exception("The method or operation is not implemented.");
		}
		#endregion

		#region IsClosed
		bool IDataReader.IsClosed
		{
			get { return _rows == null; }
		}
		#endregion

		#region NextResult
		bool IDataReader.NextResult()
		{
			throw new Exception("The method or operation is not implemented.");
		}
		#endregion

		#region Read
		bool IDataReader.Read()
		{
			// Increments before checking, so with 3 rows the calls return true for indexes 0, 1
			// and 2 and false at 3; the index keeps growing on later calls.
			++_index;
			return _rows != null && _index < _rows.Length;
		}
		#endregion

		#region RecordsAffected
		int IDataReader.RecordsAffected
		{
			get { throw new Exception("The method or operation is not implemented."); }
		}
		#endregion

		#endregion

		#region IDisposable Members

		#region Dispose( bool disposing )
		/// <summary>
		/// Clears the rows reference when called from Dispose, which makes IsClosed report true.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				_rows = null;
			}
		}
		#endregion

		#region Dispose()
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		#endregion

		#endregion

		#region IDataRecord Members

		#region FieldCount
		int IDataRecord.FieldCount
		{
			get
			{
				if (_rows != null)
				{
					// Counts columns on the primary or related rows plus joined columns; a closed
					// reader reports 0.
					return _rows.Columns.Count + _rows.JoinedColumns.Count;
				}

				return 0;
			}
		}
		#endregion

		#region Get...( int i )
		bool IDataRecord.GetBoolean(int i)
		{
			throw new NotSupportedException();
		}

		byte IDataRecord.GetByte(int i)
		{
			throw new NotSupportedException();
		}

		long IDataRecord.GetBytes(int i, long fieldOffset, byte[] buffer, int bufferoffset, int length)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		char IDataRecord.GetChar(int i)
		{
			throw new NotSupportedException();
		}

		long IDataRecord.GetChars(int i, long fieldoffset, char[] buffer, int bufferoffset, int length)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		IDataReader IDataRecord.GetData(int i)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		string IDataRecord.GetDataTypeName(int i)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		DateTime IDataRecord.GetDateTime(int i)
		{
			throw new NotSupportedException();
		}

		decimal IDataRecord.GetDecimal(int i)
		{
			throw new NotSupportedException();
		}

		double IDataRecord.GetDouble(int i)
		{
			throw new NotSupportedException();
		}

		Type IDataRecord.GetFieldType(int i)
		{
			throw new NotSupportedException();
		}

		float IDataRecord.GetFloat(int i)
		{
			throw new NotSupportedException();
		}

		Guid IDataRecord.GetGuid(int i)
		{
			throw new NotSupportedException();
		}

		short IDataRecord.GetInt16(int i)
		{
			throw new NotSupportedException();
		}

		int IDataRecord.GetInt32(int i)
		{
			throw new NotSupportedException();
		}

		long IDataRecord.GetInt64(int i)
		{
			throw new NotSupportedException();
		}

		string IDataRecord.GetName(int i)
		{
			throw new NotSupportedException();
		}

		int IDataRecord.GetOrdinal(string name)
		{
			throw new NotSupportedException();
		}

		string IDataRecord.GetString(int i)
		{
			throw new NotSupportedException();
		}

		object IDataRecord.GetValue(int i)
		{
			throw new NotSupportedException();
		}

		int IDataRecord.GetValues(object[] values)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		bool IDataRecord.IsDBNull(int i)
		{
			throw new NotSupportedException();
		}
		#endregion

		#region [string name]
		object IDataRecord.this[string name]
		{
			get
			{
				// Reads the row at the cursor, so Read must have returned true first.
				DataRow row = _rows.PrimaryRows[_index];

				DataRelation relation = null;
				// A column found here with a null relation lives on the primary row itself; a
				// non-null relation means the value comes from the first child row along that
				// relation.
				if (_rows.Columns.TryGetValue(name, out relation))
				{
					if (relation == null)
					{
						return row[name];
					}
					else
					{
						DataRow[] rows = row.GetChildRows(relation);
						return rows[0][name];
					}
				}
				else
				{
					// Names missing from Columns are treated as joined columns; the owning table's
					// name selects which joined row supplies the value.
					JoinedColumnInfo ci = _rows.JoinedColumns[name];
					string tableName = ci.table.Relation.PrimaryKeyTable;

					// Joined rows are grouped under the primary row's Key column value cast to
					// int.
					DataRow[] jrows = _rows.JoinedRows[(int)row[_rows.Key]];

					if (jrows != null)
					{
						foreach (DataRow jrow in jrows)
						{
							if (jrow.Table.TableName == tableName)
							{
								return jrow[ci.column.Name];
							}
						}
					}

					// No joined rows, or none from the matching table, yields DBNull.Value.
					return DBNull.Value;
				}
			}
		}
		#endregion

		#region [int i]
		object IDataRecord.this[int i]
		{
			get { throw new NotSupportedException(); }
		}
		#endregion

		#endregion
	}
}
