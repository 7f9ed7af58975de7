/*
 * Maps one row of the mcmd_MetaFile table to an object and back through DataHelper and SqlHelper.
 * The row holds a file key, a GUID, a file name and a length. An empty instance starts as Added,
 * Load marks it Unchanged, and setters turn Unchanged into Modified, and Update picks an insert or
 * an update from that state. The static List overloads build one instance per reader row, two of
 * them paging on the client, while GetReader, GetTable and GetTotalCount pass the query straight
 * through.
 */
namespace Mediachase.Velbero.Data
{
	using System;
	using System.Data;
	using System.Data.SqlClient;
	using System.Collections;
	using System.Collections.Generic;

	using Mediachase.Velbero.Data.Sql;

	public class mcmd_MetaFileRow
	{
		private int _FileId;
		private System.Guid _FileUID;
		private System.String _FileName;
		private System.Int32 _Length;

		private DataRowState _state = DataRowState.Unchanged;

		public mcmd_MetaFileRow()
		{
			
			// A new row starts with Length 0, the same value Load passes as the extra DBNull2Null
			// argument for the Length column.
			_state = DataRowState.Added;
			_Length = 0;
		}

		/// <summary>
		/// Throws if no row has this FileId. The using block disposes the reader in both outcomes.
		/// </summary>
		public mcmd_MetaFileRow(System.Int32 FileId)
		{
			using (IDataReader reader = DataHelper.Select("mcmd_MetaFile", "FileId", FileId))
			{
				if (reader.Read())
				{
					Load(reader);
				}
				else
					throw new Exception(string.Format("Record with {0}.{1}={2} not found", "mcmd_MetaFile", "FileId", FileId));
			}
		}
		
		/// <summary>
		/// Used by the List overloads while their reader sits on a row, so each instance copies
		/// only that row.
		/// </summary>
		private mcmd_MetaFileRow(IDataReader reader)
		{
			Load(reader);
		}

		protected virtual void Load(IDataReader reader)
		{
			// Loaded values match the stored row, so the state goes back to Unchanged.
			this._state = DataRowState.Unchanged;
			this._FileId = (System.Int32) SqlHelper.DBNull2Null(reader["FileId"]);
			this._FileUID = (System.Guid) SqlHelper.DBNull2Null(reader["FileUID"]);
			this._FileName = (System.String) SqlHelper.DBNull2Null(reader["FileName"]);
			// Unlike the other columns, Length is read with (object)0 as a second argument to
			// DBNull2Null.
			this._Length = (System.Int32) SqlHelper.DBNull2Null(reader["Length"], (object)0);
		}
		
		public virtual System.Nullable<Int32> PrimaryKeyId
		{
			get { return _FileId; }
		}

		public virtual System.Int32 FileId
		{
			get { return _FileId; }
		}

		public virtual System.Guid FileUID
		{
			get { return _FileUID; }
			set 
			{ 
				// As in every setter here, only an Unchanged row is marked Modified; Added rows
				// stay Added, so Update still inserts them.
				_FileUID = value;
				
				if (_state == DataRowState.Unchanged)
				{
					_state = DataRowState.Modified;
				}
			}
		}

		public virtual System.String FileName
		{
			get { return _FileName; }
			set 
			{ 
				_FileName = value;
				
				if (_state == DataRowState.Unchanged)
				{
					_state = DataRowState.Modified;
				}
			}
		}

		public virtual System.Int32 Length
		{
			get { return _Length; }
			set 
			{ 
				_Length = value;
				
				if (_state == DataRowState.Unchanged)
				{
					_state = DataRowState.Modified;
				}
			}
		}

#region Methods

		/// <summary>
		/// Retrieves all records from table
		/// </summary>
		public static mcmd_MetaFileRow[] List()
		{
			ArrayList retVal = new ArrayList();

			using (IDataReader reader = DataHelper.List("mcmd_MetaFile"))
			{
				while (reader.Read())
				{
					retVal.Add(new mcmd_MetaFileRow(reader));
				}
			}

			return (mcmd_MetaFileRow[])retVal.ToArray(typeof(mcmd_MetaFileRow));
		}

		/// <summary>
		/// Retrieves all records from table ordering them by the given sorting
		/// </summary>
		public static mcmd_MetaFileRow[] List(params SortingElement[] sorting)
		{
			ArrayList retVal = new ArrayList();

			using (IDataReader reader = DataHelper.List("mcmd_MetaFile", sorting))
			{
				while (reader.Read())
				{
					retVal.Add(new mcmd_MetaFileRow(reader));
				}
			}

			return (mcmd_MetaFileRow[])retVal.ToArray(typeof(mcmd_MetaFileRow));
		}

		/// <summary>
		/// Retrieves records from table matching the given filters
		/// </summary>
		public static mcmd_MetaFileRow[] List(params FilterElement[] filters)
		{
			ArrayList retVal = new ArrayList();

			using (IDataReader reader = DataHelper.List("mcmd_MetaFile", filters))
			{
				while (reader.Read())
				{
					retVal.Add(new mcmd_MetaFileRow(reader));
				}
			}

			return (mcmd_MetaFileRow[])retVal.ToArray(typeof(mcmd_MetaFileRow));
		}

		/// <summary>
		/// Retrieves records from table matching the given filters, ordered by the given sorting
		/// </summary>
		public static mcmd_MetaFileRow[] List(FilterElementCollection filters, SortingElementCollection sorting)
		{
			ArrayList retVal = new ArrayList();

			using (IDataReader reader = DataHelper.List("mcmd_MetaFile", filters, sorting))
			{
				while (reader.Read())
				{
					retVal.Add(new mcmd_MetaFileRow(reader));
				}
			}

			return (mcmd_MetaFileRow[])retVal.ToArray(typeof(mcmd_MetaFileRow));
		}

		/// <summary>
		/// Retrieves a page of records from table matching the given filters, ordered by the given sorting
		/// </summary>
		public static mcmd_MetaFileRow[] List(FilterElementCollection filters, SortingElementCollection sorting, int start, int count)
		{
			ArrayList retVal = new ArrayList();

			using (IDataReader reader = DataHelper.List("mcmd_MetaFile", filters, sorting))
			{
				// Skips start rows, then keeps up to count rows. For example, start 1 and count 2
				// over rows A to D returns B and C, and D is read before the loop ends. A count of
				// 0 or less returns an empty array.
				while (reader.Read() && count > 0)
				{
					if (start == 0)
					{
						retVal.Add(new mcmd_MetaFileRow(reader));
						count--;
					}
					else
						start--;
				}
			}

			return (mcmd_MetaFileRow[])retVal.ToArray(typeof(mcmd_MetaFileRow));
		}

		/// <summary>
		/// Retrieves a page of records from table ordered by the given sorting
		/// </summary>
		public static mcmd_MetaFileRow[] List(SortingElementCollection sorting, int start, int count)
		{
			ArrayList retVal = new ArrayList();

			// Applies no filters, and sorting must not be null because ToArray is called on it.
			using (IDataReader reader = DataHelper.List("mcmd_MetaFile", sorting.ToArray()))
			{
				while (reader.Read() && count > 0)
				{
					if (start == 0)
					{
						retVal.Add(new mcmd_MetaFileRow(reader));
						count--;
					}
					else
						start--;
				}
			}

			return (mcmd_MetaFileRow[])retVal.ToArray(typeof(mcmd_MetaFileRow));
		}

		/// <summary>
		/// Get count of all records without paging
		/// </summary>
		public static int GetTotalCount(params FilterElement[] filters)
		{
			return DataHelper.GetTotalCount("mcmd_MetaFile", filters);
		}

		/// <summary>
		/// The reader is handed back open, so the caller must dispose it.
		/// </summary>
		public static IDataReader GetReader()
		{
			return DataHelper.List("mcmd_MetaFile");
		}

		public static IDataReader GetReader(params FilterElement[] filters)
		{
			return DataHelper.List("mcmd_MetaFile", filters);
		}

		public static IDataReader GetReader(FilterElementCollection filters, SortingElementCollection sorting)
		{
			return DataHelper.List("mcmd_MetaFile", filters, sorting);
		}

		public static DataTable GetTable()
		{
			return DataHelper.GetDataTable("mcmd_MetaFile");
		}

		public static DataTable GetTable(params FilterElement[] filters)
		{
			return DataHelper.GetDataTable("mcmd_MetaFile", filters);
		}

		
		/// <summary>
		/// Saves current object
		/// </summary>
		public virtual void Update()
		{
			if (_state == DataRowState.Modified)
			{
				DataHelper.Update("mcmd_MetaFile"
					, new SqlParameter[] {
						SqlHelper.SqlParameter("@FileId", SqlDbType.Int, _FileId),
						SqlHelper.SqlParameter("@FileUID", SqlDbType.UniqueIdentifier, _FileUID),
						SqlHelper.SqlParameter("@FileName", SqlDbType.NVarChar, 255, _FileName)
						}
				);
			}
			else if (_state == DataRowState.Added)
			{
				// The key returned by the insert replaces _FileId.
				this._FileId = (System.Int32)DataHelper.Insert("mcmd_MetaFile", "FileId"
					, new SqlParameter[] {
						SqlHelper.SqlParameter("@FileId", SqlDbType.Int, _FileId),
						SqlHelper.SqlParameter("@FileUID", SqlDbType.UniqueIdentifier, _FileUID),
						SqlHelper.SqlParameter("@FileName", SqlDbType.NVarChar, 255, _FileName)
						}
				);
				// Once inserted, the row is Unchanged, so repeating Update writes nothing until a
				// setter changes a field.
				_state = DataRowState.Unchanged;
			}
		}

		/// <summary>
		/// Deletes current object. 
		/// </summary>
		public virtual void Delete()
		{
			// Setting Deleted first means later Update calls on this instance do nothing.
			_state = DataRowState.Deleted;
			Delete(_FileId);
		}

		/// <summary>
		/// Deletes by key alone, without loading the row into an instance.
		/// </summary>
		public static void Delete(System.Int32 FileId)
		{
			DataHelper.Delete("mcmd_MetaFile", "FileId", FileId);
		}
#endregion
	}
}
