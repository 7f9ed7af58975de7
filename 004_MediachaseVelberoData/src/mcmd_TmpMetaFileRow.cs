/*
 * Maps rows of the mcmd_TmpMetaFile table to objects and tracks each instance's state with
 * DataRowState. Rows are read through DataHelper readers and turned into objects by the private
 * reader constructor and Load, either one by key or as lists with optional filters, sorting and
 * client-side paging. Setting FileUID or FileName moves an Unchanged row to Modified. Update
 * writes only an Added row, as an insert, and throws NotSupportedException for a Modified one.
 * Delete removes a row by key.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Mediachase.Velbero.Data;
using Mediachase.Velbero.Data.Sql;

namespace Mediachase.Velbero.Data
{
	/// <summary>
	/// This is generated class which represent db records.
	/// </summary>
	public class mcmd_TmpMetaFileRow
	{
		// Fields
		private int _TmpFileId;
		/// <summary>
		/// Only Load assigns Created, and Update does not send it, so a newly inserted instance
		/// keeps default(DateTime) until it is read back from the table.
		/// </summary>
		private DateTime _Created;
		private Guid _FileUID;
		private string _FileName;

		// State
		private DataRowState _state = DataRowState.Unchanged;

		// Methods
		public mcmd_TmpMetaFileRow()
		{
			// A new instance starts as Added so that Update will insert it; TmpFileId stays 0
			// until the insert returns the real key.
			_state = DataRowState.Added;
		}

		public mcmd_TmpMetaFileRow(int TmpFileId)
		{
			// Looks up the row by the TmpFileId column and loads only the first row read; when no
			// row matches, an exception naming the table, column and value is thrown.
			using (IDataReader reader = DataHelper.Select("mcmd_TmpMetaFile", "TmpFileId", TmpFileId))
			{
				if (reader.Read())
				{
					Load(reader);
				}
				else
					throw new Exception(String.Format("Record with {0}.{1}={2} not found", "mcmd_TmpMetaFile", "TmpFileId", TmpFileId));
			}
		}

		private mcmd_TmpMetaFileRow(System.Data.IDataReader reader)
		{
			Load(reader);
		}

		protected virtual void Load(IDataReader reader)
		{
			// State is reset to Unchanged because the fields now match the stored row. The casts
			// to int, DateTime and Guid need non-null column values, while FileName may be null.
			_state = DataRowState.Unchanged;
			_TmpFileId = (int)SqlHelper.DBNull2Null(reader["TmpFileId"]);
			_Created = (System.DateTime)SqlHelper.DBNull2Null(reader["Created"]);
			_FileUID = (Guid)SqlHelper.DBNull2Null(reader["FileUID"]);
			_FileName = (string)SqlHelper.DBNull2Null(reader["FileName"]);
		}

		// Properties
		public virtual Nullable<int> PrimaryKeyId
		{
			// Wraps the int key in a Nullable, so this always has a value, 0 for a row that has
			// not been inserted yet.
			get
			{
				return _TmpFileId;
			}
		}

		public virtual int TmpFileId
		{
			get
			{
				return _TmpFileId;
			}
		}

		public virtual DateTime Created
		{
			get
			{
				return _Created;
			}
		}

		public virtual Guid FileUID
		{
			get
			{
				return _FileUID;
			}
			set
			{
				_FileUID = value;
				// Only an Unchanged row becomes Modified; an Added row stays Added so it is still
				// inserted, and a Deleted row keeps its state.
				if (_state == DataRowState.Unchanged)
				{
					_state = DataRowState.Modified;
				}
			}
		}

		public virtual string FileName
		{
			get
			{
				return _FileName;
			}
			set
			{
				_FileName = value;
				if (_state == DataRowState.Unchanged)
				{
					_state = DataRowState.Modified;
				}
			}
		}

		// List methods
		public static mcmd_TmpMetaFileRow[] List()
		{
			System.Collections.ArrayList items = new System.Collections.ArrayList();
			using (IDataReader reader = DataHelper.List("mcmd_TmpMetaFile"))
			{
				while (reader.Read())
				{
					items.Add(new mcmd_TmpMetaFileRow(reader));
				}
			}
			return (mcmd_TmpMetaFileRow[])items.ToArray(typeof(mcmd_TmpMetaFileRow));
		}

		public static mcmd_TmpMetaFileRow[] List(params SortingElement[] sorting)
		{
			System.Collections.ArrayList items = new System.Collections.ArrayList();
			using (IDataReader reader = DataHelper.List("mcmd_TmpMetaFile", sorting))
			{
				while (reader.Read())
				{
					items.Add(new mcmd_TmpMetaFileRow(reader));
				}
			}
			return (mcmd_TmpMetaFileRow[])items.ToArray(typeof(mcmd_TmpMetaFileRow));
		}

		public static mcmd_TmpMetaFileRow[] List(params FilterElement[] filters)
		{
			System.Collections.ArrayList items = new System.Collections.ArrayList();
			using (IDataReader reader = DataHelper.List("mcmd_TmpMetaFile", filters))
			{
				while (reader.Read())
				{
					items.Add(new mcmd_TmpMetaFileRow(reader));
				}
			}
			return (mcmd_TmpMetaFileRow[])items.ToArray(typeof(mcmd_TmpMetaFileRow));
		}

		public static mcmd_TmpMetaFileRow[] List(FilterElementCollection filters, SortingElementCollection sorting)
		{
			System.Collections.ArrayList items = new System.Collections.ArrayList();
			using (IDataReader reader = DataHelper.List("mcmd_TmpMetaFile", filters, sorting))
			{
				while (reader.Read())
				{
					items.Add(new mcmd_TmpMetaFileRow(reader));
				}
			}
			return (mcmd_TmpMetaFileRow[])items.ToArray(typeof(mcmd_TmpMetaFileRow));
		}

		public static mcmd_TmpMetaFileRow[] List(FilterElementCollection filters, SortingElementCollection sorting, int start, int count)
		{
			System.Collections.ArrayList items = new System.Collections.ArrayList();
			using (IDataReader reader = DataHelper.List("mcmd_TmpMetaFile", filters, sorting))
			{
				// Paging happens while reading, not in the query: it skips start rows, then adds
				// rows until count reaches 0. For example, with start=2 and count=3, rows 1 and 2
				// are skipped and rows 3 to 5 are returned. A count of 0 or less returns an empty
				// array.
				while (reader.Read() && count > 0)
				{
					if (start == 0)
					{
						items.Add(new mcmd_TmpMetaFileRow(reader));
						count--;
					}
					else
						start--;
				}
			}
			return (mcmd_TmpMetaFileRow[])items.ToArray(typeof(mcmd_TmpMetaFileRow));
		}

      public static mcmd_TmpMetaFileRow[] List(SortingElementCollection sorting, int start, int count)
      {
        System.Collections.ArrayList items = new System.Collections.ArrayList();
        // Sorts without filtering, passing the collection to DataHelper as an array.
        using (IDataReader reader = DataHelper.List("mcmd_TmpMetaFile", sorting.ToArray()))
        {
          while (reader.Read() && count > 0)
          {
            if (start == 0)
            {
              items.Add(new mcmd_TmpMetaFileRow(reader));
              count--;
            }
            else
              start--;
          }
        }
        return (mcmd_TmpMetaFileRow[])items.ToArray(typeof(mcmd_TmpMetaFileRow));
      }

		public static int GetTotalCount(params FilterElement[] filters)
		{
			return DataHelper.GetTotalCount("mcmd_TmpMetaFile", filters);
		}

		/// <summary>
		/// The open reader is returned to the caller, who must dispose it.
		/// </summary>
		public static IDataReader GetReader()
		{
			return DataHelper.List("mcmd_TmpMetaFile");
		}

		public static IDataReader GetReader(params FilterElement[] filters)
		{
			return DataHelper.List("mcmd_TmpMetaFile", filters);
		}

		public static IDataReader GetReader(FilterElementCollection filters, SortingElementCollection sorting)
		{
			return DataHelper.List("mcmd_TmpMetaFile", filters, sorting);
		}

		public static DataTable GetTable()
		{
			return DataHelper.GetDataTable("mcmd_TmpMetaFile");
		}

		public static DataTable GetTable(params FilterElement[] filters)
		{
			return DataHelper.GetDataTable("mcmd_TmpMetaFile", filters);
		}


		/// <summary>
		/// Rows in the Unchanged or Deleted state fall through both branches and nothing is
		/// written.
		/// </summary>
		public virtual void Update()
		{
			if (_state == DataRowState.Modified)
			{
				throw new NotSupportedException();
			}
			else if (_state == DataRowState.Added)
			{
				// The insert returns the new key, which replaces _TmpFileId. Created is not sent.
				_TmpFileId = (int)DataHelper.Insert("mcmd_TmpMetaFile", "TmpFileId"
					, SqlHelper.SqlParameter("@TmpFileId", SqlDbType.Int, _TmpFileId)
					, SqlHelper.SqlParameter("@FileUID", SqlDbType.UniqueIdentifier, _FileUID)
					, SqlHelper.SqlParameter("@FileName", SqlDbType.NVarChar, 255, _FileName)
					);
				_state = DataRowState.Unchanged;
			}
		}

		public virtual void Delete()
		{
			// The state is set before the database call, so the instance is marked Deleted even if
			// the delete throws.
			_state = DataRowState.Deleted;
			Delete(_TmpFileId);
		}

		public static void Delete(int TmpFileId)
		{
			DataHelper.Delete("mcmd_TmpMetaFile", "TmpFileId", TmpFileId);
		}
	}
}
