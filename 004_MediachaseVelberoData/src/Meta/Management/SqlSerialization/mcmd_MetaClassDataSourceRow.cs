namespace Mediachase.Velbero.Data.Meta.Management.SqlSerialization
{

	#region using directives

	using System;
	using System.Data;
	using System.Collections;
	using Mediachase.Velbero.Data;
	using Mediachase.Velbero.Data.Sql;

	#endregion

	///<summary>
	///Represents a mcmd_MetaClassDataSource table row.
	///</summary>
	public class mcmd_MetaClassDataSourceRow
	{
		#region Private fields.
		/// <summary>
		/// The record id is assigned by the database on insert. It stays zero for a new row until
		/// Update stores the returned id.
		/// </summary>
		private int _MetaClassDataSourceId;
		private int _MetaClassId;
		private string _PrimaryTable;
		private string _XSExtendedTables;
		private string _XSConditions;
		#endregion

		#region Change state helper
		///<summary>
		///Helper to track changes state
		///</summary>
		private DataRowState _state = DataRowState.Unchanged;
		#endregion

		#region Construction.
		///<summary>
		///Use this constructor to create new <c>mcmd_MetaClassDataSource</c> row.
		///</summary>
		public mcmd_MetaClassDataSourceRow()
		{
			// A row built with this constructor is new, so Update runs an insert instead of an
			// update.
			_state = DataRowState.Added;
			_XSExtendedTables=null;
			_XSConditions=null;
		}

		///<summary>
		///Use to load row from database.
		///</summary>
		///<param name="MetaClassDataSourceId">MetaClassDataSourceId</param>
		public mcmd_MetaClassDataSourceRow(int MetaClassDataSourceId)
		{
			using (IDataReader reader = DataHelper.Select("mcmd_MetaClassDataSource", "MetaClassDataSourceId", MetaClassDataSourceId))
			{
				// Only the first matching row is read. A missing id throws instead of leaving the
				// row half filled.
				if (reader.Read())
				{
					Load(reader);
				}
				else
				{	
						throw new Exception(String.Format("Record with {0}.{1}={2} not found", "mcmd_MetaClassDataSource", "MetaClassDataSourceId", MetaClassDataSourceId));
				}
			}
		}

		/// <summary>
		/// Used by the List overloads. The caller has already advanced the reader to the current
		/// row.
		/// </summary>
		private mcmd_MetaClassDataSourceRow(IDataReader reader)
		{
			Load(reader);
		}

		/// <summary>
		/// Loads the specified reader.
		/// </summary>
		/// <param name="reader">The reader.</param>
		protected virtual void Load(IDataReader reader)
		{
			// The state is reset before the fields are read. A row loaded from the database counts
			// as unchanged until a setter is called.
			_state = DataRowState.Unchanged;
			// The id columns are cast straight to int, so a NULL in either column fails at this
			// cast.
			_MetaClassDataSourceId = (int)SqlHelper.DBNull2Null(reader["MetaClassDataSourceId"]);
			_MetaClassId = (int)SqlHelper.DBNull2Null(reader["MetaClassId"]);
			_PrimaryTable = (string)SqlHelper.DBNull2Null(reader["PrimaryTable"]);
			_XSExtendedTables = (string)SqlHelper.DBNull2Null(reader["XSExtendedTables"]);
			_XSConditions = (string)SqlHelper.DBNull2Null(reader["XSConditions"]);
		}
		#endregion


		#region Public properties
		/// <summary>
		/// Get table PrimaryKeyId
		/// </summary>
		/// <value>The primary key id.</value>
		public virtual int? PrimaryKeyId
		{
			get
			{
				return _MetaClassDataSourceId;
			}
		}

		/// <summary>
		/// Get field value
		/// </summary>
		/// <value>The meta class data source id.</value>
		public virtual int MetaClassDataSourceId
		{
			get
			{
				
				return _MetaClassDataSourceId;
			}
		}

		/// <summary>
		/// Get or Set field value
		/// </summary>
		/// <value>The meta class id.</value>
		public virtual int MetaClassId
		{
			get
			{
				return _MetaClassId;
			}
			set
			{
				_MetaClassId = value;
				// Only an unchanged row becomes Modified. An Added row must stay Added, or Update
				// would issue an update for a record that does not exist yet.
				if (_state == DataRowState.Unchanged)
				{
					_state = DataRowState.Modified;
				}
			}
		}

		/// <summary>
		/// Get or Set field value
		/// </summary>
		/// <value>The primary table.</value>
		public virtual string PrimaryTable
		{
			get
			{
				return _PrimaryTable;
			}
			set
			{
				_PrimaryTable = value;
				if (_state == DataRowState.Unchanged)
				{
					_state = DataRowState.Modified;
				}
			}
		}

		/// <summary>
		/// Get or Set field value
		/// </summary>
		/// <value>The XS extended tables.</value>
		public virtual string XSExtendedTables
		{
			get
			{
				return _XSExtendedTables;
			}
			set
			{
				_XSExtendedTables = value;
				if (_state == DataRowState.Unchanged)
				{
					_state = DataRowState.Modified;
				}
			}
		}

		/// <summary>
		/// Get or Set field value
		/// </summary>
		/// <value>The XS conditions.</value>
		public virtual string XSConditions
		{
			get
			{
				return _XSConditions;
			}
			set
			{
				_XSConditions = value;
				if (_state == DataRowState.Unchanged)
				{
					_state = DataRowState.Modified;
				}
			}
		}
		#endregion

		#region Static methods

		/// <summary>
		/// Returns list of mcmd_MetaClassDataSourceRow objects
		/// </summary>
		/// <returns></returns>
		public static mcmd_MetaClassDataSourceRow[] List()
		{
			ArrayList lst = new ArrayList();
			using (IDataReader reader = DataHelper.List("mcmd_MetaClassDataSource"))
			{
				while(reader.Read())
				{
					lst.Add(new mcmd_MetaClassDataSourceRow(reader));
				}
			}
			return (mcmd_MetaClassDataSourceRow[])lst.ToArray(typeof(mcmd_MetaClassDataSourceRow));
		}

		/// <summary>
		/// Returns list of mcmd_MetaClassDataSourceRow objects
		/// </summary>
		/// <param name="sorting">Sorting</param>
		/// <returns></returns>
		public static mcmd_MetaClassDataSourceRow[] List(params SortingElement[] sorting)
		{
			ArrayList lst = new ArrayList();
			using (IDataReader reader = DataHelper.List("mcmd_MetaClassDataSource", sorting))
			{
				while(reader.Read())
				{
					lst.Add(new mcmd_MetaClassDataSourceRow(reader));
				}
			}
			return (mcmd_MetaClassDataSourceRow[])lst.ToArray(typeof(mcmd_MetaClassDataSourceRow));
		}

		/// <summary>
		/// Returns list of mcmd_MetaClassDataSourceRow objects
		/// </summary>
		/// <param name="filters">FilterElement</param>
		/// <returns></returns>
		public static mcmd_MetaClassDataSourceRow[] List(params FilterElement[] filters)
		{
			ArrayList lst = new ArrayList();
			using (IDataReader reader = DataHelper.List("mcmd_MetaClassDataSource", filters))
			{
				while(reader.Read())
				{
					lst.Add(new mcmd_MetaClassDataSourceRow(reader));
				}
			}
			return (mcmd_MetaClassDataSourceRow[])lst.ToArray(typeof(mcmd_MetaClassDataSourceRow));
		}

		/// <summary>
		/// Returns list of mcmd_MetaClassDataSourceRow objects
		/// </summary>
		/// <param name="filters">Filtering Collection</param>
		/// <param name="sorting">Sorting Collection</param>
		/// <returns></returns>
		public static mcmd_MetaClassDataSourceRow[] List(FilterElementCollection filters, SortingElementCollection sorting)
		{
			ArrayList lst = new ArrayList();
			using (IDataReader reader = DataHelper.List("mcmd_MetaClassDataSource", filters, sorting))
			{
				while(reader.Read())
				{
					lst.Add(new mcmd_MetaClassDataSourceRow(reader));
				}
			}
			return (mcmd_MetaClassDataSourceRow[])lst.ToArray(typeof(mcmd_MetaClassDataSourceRow));
		}

		/// <summary>
		/// Returns list of mcmd_MetaClassDataSourceRow objects
		/// </summary>
		/// <param name="filters">Filtering Collection</param>
		/// <param name="sorting">Sorting Collection</param>
		/// <param name="start">Start with</param>
		/// <param name="count">Max rows</param>
		/// <returns></returns>
		public static mcmd_MetaClassDataSourceRow[] List(FilterElementCollection filters, SortingElementCollection sorting, int start, int count)
		{
			ArrayList lst = new ArrayList();
			using (IDataReader reader = DataHelper.List("mcmd_MetaClassDataSource", filters, sorting))
			{
				// Paging happens on the client. The first start rows are read and skipped, then at
				// most count rows are kept. For example, start 10 and count 5 returns rows 11 to
				// 15. A count of zero or less returns an empty array.
				while(reader.Read() && count > 0)
				{
					if (start == 0) 
					{
						lst.Add(new mcmd_MetaClassDataSourceRow(reader));
						count--;
					} 
					else 
					{
						start--;
					}					
				}
			}
			return (mcmd_MetaClassDataSourceRow[])lst.ToArray(typeof(mcmd_MetaClassDataSourceRow));
		}

		/// <summary>
		/// Returns list of mcmd_MetaClassDataSourceRow objects
		/// </summary>
		/// <param name="sorting">Sorting Collection</param>
		/// <param name="start">Start with</param>
		/// <param name="count">Max rows</param>
		/// <returns></returns>
		public static mcmd_MetaClassDataSourceRow[] List(SortingElementCollection sorting, int start, int count)
		{
			ArrayList lst = new ArrayList();
			// Unlike the overload above, no filter is applied here. The sorting collection is
			// passed as an array.
			using (IDataReader reader = DataHelper.List("mcmd_MetaClassDataSource", sorting.ToArray()))
			{
				while(reader.Read() && count > 0)
				{
					if (start == 0) 
					{
						lst.Add(new mcmd_MetaClassDataSourceRow(reader));
						count--;
					} 
					else 
					{
						start--;
					}					
				}
			}
			return (mcmd_MetaClassDataSourceRow[])lst.ToArray(typeof(mcmd_MetaClassDataSourceRow));
		}

		/// <summary>
		/// Returns total table rows count
		/// </summary>
		public static int GetTotalCount(params FilterElement[] filters)
		{
			return DataHelper.GetTotalCount("mcmd_MetaClassDataSource", filters);
		}

		/// <summary>
		/// Returns Data Reader
		/// </summary>
		public static IDataReader GetReader()
		{
			return DataHelper.List("mcmd_MetaClassDataSource");
		}

		/// <summary>
		/// Returns Data Reader
		/// </summary>
		/// <param name="filters">Filtering expression</param>
		public static IDataReader GetReader(params FilterElement[] filters)
		{
			return DataHelper.List("mcmd_MetaClassDataSource", filters);
		}

		/// <summary>
		/// Returns Data Reader
		/// </summary>
		/// <returns></returns>
		/// <param name="filters">Filtering Collection</param>
		/// <param name="sorting">Sorting Collection</param>
		public static IDataReader GetReader(FilterElementCollection filters, SortingElementCollection sorting)
		{
			return DataHelper.List("mcmd_MetaClassDataSource", filters, sorting);
		}

		/// <summary>
		/// Returns DataTable
		/// </summary>
		/// <returns>DataTable</returns>
		public static DataTable GetTable()
		{
			return DataHelper.GetDataTable("mcmd_MetaClassDataSource");
		}

		/// <summary>
		/// Returns DataTable
		/// </summary>
		/// <param name="filters">Filtering Expression</param>
		public static DataTable GetTable(params FilterElement[] filters)
		{
			return DataHelper.GetDataTable("mcmd_MetaClassDataSource", filters);
		}

		#endregion

		#region Methods
		/// <summary>
		/// Updates record into database or inserts new record if it is not exists
		/// </summary>
		public virtual void Update()
		{
			// A row in the Unchanged or Deleted state makes Update do nothing.
			if (_state == DataRowState.Modified)
			{
				DataHelper.Update("mcmd_MetaClassDataSource", 
				SqlHelper.SqlParameter("@MetaClassDataSourceId", SqlDbType.Int, _MetaClassDataSourceId),
				SqlHelper.SqlParameter("@MetaClassId", SqlDbType.Int, _MetaClassId),
				SqlHelper.SqlParameter("@PrimaryTable", SqlDbType.NVarChar, 50, _PrimaryTable),
				SqlHelper.SqlParameter("@XSExtendedTables", SqlDbType.NText, _XSExtendedTables),
				SqlHelper.SqlParameter("@XSConditions", SqlDbType.NText, _XSConditions));
			}
			else if (_state == DataRowState.Added)
			{
				// The id generated by the insert is kept, so later calls can address the stored
				// record.
				_MetaClassDataSourceId = (int)DataHelper.Insert("mcmd_MetaClassDataSource", "MetaClassDataSourceId", 
				SqlHelper.SqlParameter("@MetaClassDataSourceId", SqlDbType.Int, _MetaClassDataSourceId),
				SqlHelper.SqlParameter("@MetaClassId", SqlDbType.Int, _MetaClassId),
				SqlHelper.SqlParameter("@PrimaryTable", SqlDbType.NVarChar, 50, _PrimaryTable),
				SqlHelper.SqlParameter("@XSExtendedTables", SqlDbType.NText, _XSExtendedTables),
				SqlHelper.SqlParameter("@XSConditions", SqlDbType.NText, _XSConditions));
				_state = DataRowState.Unchanged;
			}
		}

		///<summary>
		/// Deletes row from the database.
		///</summary>
		public virtual void Delete()
		{
			// The state is set before the delete runs. If the delete throws, the row is still
			// marked Deleted.
			_state = DataRowState.Deleted;
			mcmd_MetaClassDataSourceRow.Delete(_MetaClassDataSourceId);
		}

		///<summary>
		/// Deletes row from the database.
		///</summary>
		///<param name="MetaClassDataSourceId">MetaClassDataSourceId</param>
		public static void Delete(int MetaClassDataSourceId)
		{
			DataHelper.Delete("mcmd_MetaClassDataSource", "MetaClassDataSourceId", (PrimaryKeyId)MetaClassDataSourceId);
		}
		#endregion
	}
}
