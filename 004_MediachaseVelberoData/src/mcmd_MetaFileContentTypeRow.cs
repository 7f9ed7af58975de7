/*
 * Maps rows of the mcmd_MetaFileContentType table, keyed by ContentTypeId, to objects and writes
 * them back. Rows come from the parameterless constructor as a new Added row, from the id
 * constructor as one row read from the database, or from the static List overloads, which pass
 * each reader row through Load. Property setters turn an Unchanged row into Modified, and Update
 * uses that state to choose between an UPDATE and an INSERT through DataHelper. GetReader and
 * GetTable return the query results directly without building row objects.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections;
using System.Xml.Serialization;
using Mediachase.Velbero.Data.Sql;
using Mediachase.Velbero.Data;
using Mediachase.Velbero.Data.Meta;
using Mediachase.Velbero.Data.Meta.Management;

namespace Mediachase.Velbero.Data {
	public class mcmd_MetaFileContentTypeRow {

		// Properties:
		private int _ContentTypeId = (int) 0;
		private string _Extension;
		private string _ContentTypeString;
		private string _FriendlyName;
		/// <summary>
		/// Tells Update what to write: Added for new rows, Modified after a setter runs on a loaded
		/// row, and Unchanged after Load or an insert.
		/// </summary>
		DataRowState _state = DataRowState.Unchanged;
		

		#region Constructors

		/// <summary>
		/// Marked Added so that the first Update inserts it; ContentTypeId stays 0 and
		/// ContentTypeString stays null until they are set.
		/// </summary>
		public mcmd_MetaFileContentTypeRow()
		{
			_state = DataRowState.Added;
			_Extension = null;
			_FriendlyName = null;
		}

		public mcmd_MetaFileContentTypeRow(int ContentTypeId)
		{
			// Only the first row from the reader is used; when none comes back, a plain Exception
			// is thrown that names the table, the column and the id.
			using (IDataReader reader = DataHelper.Select("mcmd_MetaFileContentType", "ContentTypeId", ContentTypeId))
			{
				if (reader.Read())
					Load(reader);
				else
					throw new Exception(String.Format("Record with {0}.{1}={2} not found", "mcmd_MetaFileContentType", "ContentTypeId", ContentTypeId));
			}
		}

		/// <summary>
		/// Used by the List overloads, which have already moved the reader onto a row.
		/// </summary>
		private mcmd_MetaFileContentTypeRow(IDataReader reader)
		{
			Load(reader);
		}

		#endregion

		#region Other public methods

		protected virtual void Load(IDataReader reader)
		{
			_state = DataRowState.Unchanged;
			// The unboxing cast makes a NULL ContentTypeId throw, while the string columns simply
			// come through as null.
			_ContentTypeId = (int) SqlHelper.DBNull2Null(reader["ContentTypeId"]);
			_Extension = (string) SqlHelper.DBNull2Null(reader["Extension"]);
			_ContentTypeString = (string) SqlHelper.DBNull2Null(reader["ContentTypeString"]);
			_FriendlyName = (string) SqlHelper.DBNull2Null(reader["FriendlyName"]);
		}
		#endregion 

		#region Properties

		public virtual int? PrimaryKeyId
		{
			get
			{
				// Always has a value, even 0 on a new row that has not been given an id.
				return new int?(_ContentTypeId);
			}
		}

		public virtual int ContentTypeId
		{
			get { return _ContentTypeId; }
			set
			{
			    _ContentTypeId = value;
			    // Only Unchanged moves to Modified, so a row still marked Added stays Added and is
			    // later inserted rather than updated.
			    if (_state == DataRowState.Unchanged)
			    {
				  _state = DataRowState.Modified;
			    }
			}
		}

		public virtual string Extension
		{
			get { return _Extension; }
			set
			{
			    _Extension = value;
			    if (_state == DataRowState.Unchanged)
			    {
				  _state = DataRowState.Modified;
			    }
			}
		}

		public virtual string ContentTypeString
		{
			get { return _ContentTypeString; }
			set
			{
			    _ContentTypeString = value;
			    if (_state == DataRowState.Unchanged)
			    {
				  _state = DataRowState.Modified;
			    }
			}
		}

		public virtual string FriendlyName
		{
			get { return _FriendlyName; }
			set
			{
			    _FriendlyName = value;
			    if (_state == DataRowState.Unchanged)
			    {
				  _state = DataRowState.Modified;
			    }
			}
		}
		#endregion 

		#region Statics
		public static mcmd_MetaFileContentTypeRow[] List()
		{
			ArrayList retVal = new ArrayList();

			using (IDataReader reader = DataHelper.List("mcmd_MetaFileContentType"))
			{
				while (reader.Read())
					retVal.Add(new mcmd_MetaFileContentTypeRow(reader));
			}

			return (mcmd_MetaFileContentTypeRow[]) retVal.ToArray(typeof (mcmd_MetaFileContentTypeRow));
		}
		
		public static mcmd_MetaFileContentTypeRow[] List(params SortingElement[] sorting)
		{
			ArrayList retVal = new ArrayList();

			using (IDataReader reader = DataHelper.List("mcmd_MetaFileContentType", sorting))
			{
				while (reader.Read())
					retVal.Add(new mcmd_MetaFileContentTypeRow(reader));
			}

			return (mcmd_MetaFileContentTypeRow[]) retVal.ToArray(typeof (mcmd_MetaFileContentTypeRow));
		}

		public static mcmd_MetaFileContentTypeRow[] List(params FilterElement[] filters)
		{
			ArrayList retVal = new ArrayList();

			using (IDataReader reader = DataHelper.List("mcmd_MetaFileContentType", filters))
			{
				while (reader.Read())
					retVal.Add(new mcmd_MetaFileContentTypeRow(reader));
			}

			return (mcmd_MetaFileContentTypeRow[]) retVal.ToArray(typeof (mcmd_MetaFileContentTypeRow));
		}

		public static mcmd_MetaFileContentTypeRow[] List(FilterElementCollection filters, SortingElementCollection sorting)
		{
			ArrayList retVal = new ArrayList();

			using (IDataReader reader = DataHelper.List("mcmd_MetaFileContentType", filters, sorting))
			{
				while (reader.Read())
					retVal.Add(new mcmd_MetaFileContentTypeRow(reader));
			}

			return (mcmd_MetaFileContentTypeRow[]) retVal.ToArray(typeof (mcmd_MetaFileContentTypeRow));
		}
		public static mcmd_MetaFileContentTypeRow[] List(FilterElementCollection filters, SortingElementCollection sorting, int start, int count)
		{
			ArrayList retVal = new ArrayList();

			using (IDataReader reader = DataHelper.List("mcmd_MetaFileContentType", filters, sorting))
			{
				// Paging happens in memory: the first start rows are skipped and then at most
				// count rows are kept. For example, start 2 and count 3 over 10 rows keeps rows 3
				// to 5. A count of 0 gives an empty array.
				while (reader.Read() && count > 0)
				{
					if (start == 0)
					{
						retVal.Add(new mcmd_MetaFileContentTypeRow(reader));
						count--;
					}
					else
						start--;
				}
			}

			return (mcmd_MetaFileContentTypeRow[]) retVal.ToArray(typeof (mcmd_MetaFileContentTypeRow));
		}

		public static mcmd_MetaFileContentTypeRow[] List(SortingElementCollection sorting, int start, int count)
		{
			ArrayList retVal = new ArrayList();

			// Uses the same paging as the overload above but without filters; the collection is
			// turned into an array to fit the params overload.
			using (IDataReader reader = DataHelper.List("mcmd_MetaFileContentType", sorting.ToArray()))
			{
				while (reader.Read() && count > 0)
				{
					if (start == 0)
					{
						retVal.Add(new mcmd_MetaFileContentTypeRow(reader));
						count--;
					}
					else
						start--;
				}
			}

			return (mcmd_MetaFileContentTypeRow[]) retVal.ToArray(typeof (mcmd_MetaFileContentTypeRow));
		}

		public static int GetTotalCount(params FilterElement[] filters)
		{
			return DataHelper.GetTotalCount("mcmd_MetaFileContentType", filters);
		}

		/// <summary>
		/// Returns an open reader that is not disposed here, so the caller has to dispose it.
		/// </summary>
		public static IDataReader GetReader()
		{
			return DataHelper.List("mcmd_MetaFileContentType");
		}
		public static IDataReader GetReader(params FilterElement[] filters)
		{
			return DataHelper.List("mcmd_MetaFileContentType", filters);
		}

		public static IDataReader GetReader(FilterElementCollection filters, SortingElementCollection sorting)
		{
			return DataHelper.List("mcmd_MetaFileContentType", filters, sorting);
		}

		public static DataTable GetTable()
		{
			return DataHelper.GetDataTable("mcmd_MetaFileContentType");
		}
		public static DataTable GetTable(params FilterElement[] filters)
		{
			return DataHelper.GetDataTable("mcmd_MetaFileContentType", filters);
		}
		#endregion

		#region Actions
		public virtual void Update()
		{
			// Modified sends an UPDATE and Added sends an INSERT; Unchanged and Deleted send
			// nothing. The NVarChar sizes 10, 255 and 50 set the lengths of the Extension,
			// ContentTypeString and FriendlyName parameters.
			if (_state == DataRowState.Modified)
			{

				// Update
				DataHelper.Update("mcmd_MetaFileContentType",
					SqlHelper.SqlParameter("@ContentTypeId", SqlDbType.Int, _ContentTypeId),
					SqlHelper.SqlParameter("@Extension", SqlDbType.NVarChar, 10, _Extension),
					SqlHelper.SqlParameter("@ContentTypeString", SqlDbType.NVarChar, 255, _ContentTypeString),
					SqlHelper.SqlParameter("@FriendlyName", SqlDbType.NVarChar, 50, _FriendlyName)
				);
			}
			else if (_state == DataRowState.Added)
			{
				// Create
				DataHelper.Insert("mcmd_MetaFileContentType",
					SqlHelper.SqlParameter("@ContentTypeId", SqlDbType.Int, _ContentTypeId),
					SqlHelper.SqlParameter("@Extension", SqlDbType.NVarChar, 10, _Extension),
					SqlHelper.SqlParameter("@ContentTypeString", SqlDbType.NVarChar, 255, _ContentTypeString),
					SqlHelper.SqlParameter("@FriendlyName", SqlDbType.NVarChar, 50, _FriendlyName)
				);
				// Only the insert branch resets the state; after an update the row stays Modified,
				// so the next Update call writes it again.
				_state = DataRowState.Unchanged;
			}
		}

		public virtual void Delete()
		{
			// The state becomes Deleted before the static delete runs, so later Update calls on
			// this object do nothing, even if the delete throws.
			_state = DataRowState.Deleted;
			Delete(_ContentTypeId);
		}

		/// <summary>
		/// Deletes by key directly, without loading the row first.
		/// </summary>
		public static void Delete(int ContentTypeId)
		{
			DataHelper.Delete("mcmd_MetaFileContentType", "ContentTypeId", ContentTypeId);
		}

		#endregion


	}
}
