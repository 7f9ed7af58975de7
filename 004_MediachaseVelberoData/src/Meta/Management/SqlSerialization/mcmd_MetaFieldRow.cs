/*
 * Maps one row of the mcmd_MetaField table to an object and back through DataHelper and SqlHelper.
 * An instance built empty starts as Added, and one filled by Load from a reader starts as
 * Unchanged. Each setter moves Unchanged to Modified, and Update uses that state to choose between
 * an insert, an update or nothing. The static List overloads turn every reader row into a new
 * instance, two of them skipping and taking rows on the client for paging. GetReader, GetTable and
 * GetTotalCount pass the query through without building instances.
 */
namespace Mediachase.Velbero.Data.Meta.Management.SqlSerialization
{
	using System;
	using System.Data;
	using System.Data.SqlClient;
	using System.Collections;
	using System.Collections.Generic;

	using Mediachase.Velbero.Data.Sql;

	public class mcmd_MetaFieldRow
	{
		/// <summary>
		/// Holds 0 on a new row until Update inserts it and stores the key value the insert
		/// returns.
		/// </summary>
		private int _MetaFieldId;
		private int _MetaClassId;
		private System.String _Name;
		private System.String _FriendlyName;
		private System.String _TypeName;
		private System.Boolean _Nullable;
		private System.String _DefaultValue;
		private System.Boolean _ReadOnly;
		private System.String _XSDataSource;
		private System.String _XSAttributes;

		/// <summary>
		/// Drives Update: Added inserts and Modified updates, while Unchanged and Deleted make
		/// Update do nothing.
		/// </summary>
		private DataRowState _state = DataRowState.Unchanged;

		/// <summary>
		/// Creates a new, unsaved row. Setters called afterwards keep it Added, because they only
		/// change Unchanged to Modified, so the first Update inserts it.
		/// </summary>
		public mcmd_MetaFieldRow()
		{
			_state = DataRowState.Added;
			_XSDataSource = null;
			_XSAttributes = null;
		}

		/// <summary>
		/// Loads one existing row by key. The using block disposes the reader whether the row is
		/// found or the not-found exception is thrown.
		/// </summary>
		public mcmd_MetaFieldRow(System.Int32 MetaFieldId)
		{
			using (IDataReader reader = DataHelper.Select("mcmd_MetaField", "MetaFieldId", MetaFieldId))
			{
				if (reader.Read())
				{
					Load(reader);
				}
				else
					throw new Exception(string.Format("Record with {0}.{1}={2} not found", "mcmd_MetaField", "MetaFieldId", MetaFieldId));
			}
		}
		
		/// <summary>
		/// Used by the List overloads while their reader is positioned on a row, so each instance
		/// copies only the current row.
		/// </summary>
		private mcmd_MetaFieldRow(IDataReader reader)
		{
			Load(reader);
		}

		/// <summary>
		/// Resets the state to Unchanged because the fields now hold the stored values. Each column
		/// passes through SqlHelper.DBNull2Null before it is cast to the field's type.
		/// </summary>
		protected virtual void Load(IDataReader reader)
		{
			this._state = DataRowState.Unchanged;
			this._MetaFieldId = (System.Int32) SqlHelper.DBNull2Null(reader["MetaFieldId"]);
			this._MetaClassId = (System.Int32) SqlHelper.DBNull2Null(reader["MetaClassId"]);
			this._Name = (System.String) SqlHelper.DBNull2Null(reader["Name"]);
			this._FriendlyName = (System.String) SqlHelper.DBNull2Null(reader["FriendlyName"]);
			this._TypeName = (System.String) SqlHelper.DBNull2Null(reader["TypeName"]);
			this._Nullable = (System.Boolean) SqlHelper.DBNull2Null(reader["Nullable"]);
			this._DefaultValue = (System.String) SqlHelper.DBNull2Null(reader["DefaultValue"]);
			this._ReadOnly = (System.Boolean) SqlHelper.DBNull2Null(reader["ReadOnly"]);
			this._XSDataSource = (System.String) SqlHelper.DBNull2Null(reader["XSDataSource"]);
			this._XSAttributes = (System.String) SqlHelper.DBNull2Null(reader["XSAttributes"]);
		}
		
		/// <summary>
		/// Wraps the same key as MetaFieldId; the shown code never makes it null.
		/// </summary>
		public virtual System.Nullable<Int32> PrimaryKeyId
		{
			get { return _MetaFieldId; }
		}

		public virtual System.Int32 MetaFieldId
		{
			get { return _MetaFieldId; }
		}

		public virtual System.Int32 MetaClassId
		{
			get { return _MetaClassId; }
			set 
			{ 
				// Every setter follows this pattern: the value is stored first, then only an
				// Unchanged row becomes Modified, so Added and Deleted rows keep their state.
				_MetaClassId = value;
				
				if (_state == DataRowState.Unchanged)
				{
					_state = DataRowState.Modified;
				}
			}
		}

		public virtual System.String Name
		{
			get { return _Name; }
			set 
			{ 
				_Name = value;
				
				if (_state == DataRowState.Unchanged)
				{
					_state = DataRowState.Modified;
				}
			}
		}

		public virtual System.String FriendlyName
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

		public virtual System.String TypeName
		{
			get { return _TypeName; }
			set 
			{ 
				_TypeName = value;
				
				if (_state == DataRowState.Unchanged)
				{
					_state = DataRowState.Modified;
				}
			}
		}

		public virtual System.Boolean Nullable
		{
			get { return _Nullable; }
			set 
			{ 
				_Nullable = value;
				
				if (_state == DataRowState.Unchanged)
				{
					_state = DataRowState.Modified;
				}
			}
		}

		public virtual System.String DefaultValue
		{
			get { return _DefaultValue; }
			set 
			{ 
				_DefaultValue = value;
				
				if (_state == DataRowState.Unchanged)
				{
					_state = DataRowState.Modified;
				}
			}
		}

		public virtual System.Boolean ReadOnly
		{
			get { return _ReadOnly; }
			set 
			{ 
				_ReadOnly = value;
				
				if (_state == DataRowState.Unchanged)
				{
					_state = DataRowState.Modified;
				}
			}
		}

		public virtual System.String XSDataSource
		{
			get { return _XSDataSource; }
			set 
			{ 
				_XSDataSource = value;
				
				if (_state == DataRowState.Unchanged)
				{
					_state = DataRowState.Modified;
				}
			}
		}

		public virtual System.String XSAttributes
		{
			get { return _XSAttributes; }
			set 
			{ 
				_XSAttributes = value;
				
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
		public static mcmd_MetaFieldRow[] List()
		{
			ArrayList retVal = new ArrayList();

			using (IDataReader reader = DataHelper.List("mcmd_MetaField"))
			{
				while (reader.Read())
				{
					retVal.Add(new mcmd_MetaFieldRow(reader));
				}
			}

			return (mcmd_MetaFieldRow[])retVal.ToArray(typeof(mcmd_MetaFieldRow));
		}

		/// <summary>
		/// Retrieves all records from table ordering them by the given sorting
		/// </summary>
		public static mcmd_MetaFieldRow[] List(params SortingElement[] sorting)
		{
			ArrayList retVal = new ArrayList();

			using (IDataReader reader = DataHelper.List("mcmd_MetaField", sorting))
			{
				while (reader.Read())
				{
					retVal.Add(new mcmd_MetaFieldRow(reader));
				}
			}

			return (mcmd_MetaFieldRow[])retVal.ToArray(typeof(mcmd_MetaFieldRow));
		}

		/// <summary>
		/// Retrieves records from table matching the given filters
		/// </summary>
		public static mcmd_MetaFieldRow[] List(params FilterElement[] filters)
		{
			ArrayList retVal = new ArrayList();

			using (IDataReader reader = DataHelper.List("mcmd_MetaField", filters))
			{
				while (reader.Read())
				{
					retVal.Add(new mcmd_MetaFieldRow(reader));
				}
			}

			return (mcmd_MetaFieldRow[])retVal.ToArray(typeof(mcmd_MetaFieldRow));
		}

		/// <summary>
		/// Retrieves records from table matching the given filters, ordered by the given sorting
		/// </summary>
		public static mcmd_MetaFieldRow[] List(FilterElementCollection filters, SortingElementCollection sorting)
		{
			ArrayList retVal = new ArrayList();

			using (IDataReader reader = DataHelper.List("mcmd_MetaField", filters, sorting))
			{
				while (reader.Read())
				{
					retVal.Add(new mcmd_MetaFieldRow(reader));
				}
			}

			return (mcmd_MetaFieldRow[])retVal.ToArray(typeof(mcmd_MetaFieldRow));
		}

		/// <summary>
		/// Retrieves a page of records from table matching the given filters, ordered by the given sorting
		/// </summary>
		public static mcmd_MetaFieldRow[] List(FilterElementCollection filters, SortingElementCollection sorting, int start, int count)
		{
			ArrayList retVal = new ArrayList();

			using (IDataReader reader = DataHelper.List("mcmd_MetaField", filters, sorting))
			{
				// Skips start rows, then takes up to count rows. For example, with start 2 and
				// count 3 over rows A to F, A and B are skipped and C, D and E are returned.
				// Because Read runs before count is tested, F is read but not used. A count of 0
				// or less returns an empty array.
				while (reader.Read() && count > 0)
				{
					if (start == 0)
					{
						retVal.Add(new mcmd_MetaFieldRow(reader));
						count--;
					}
					else
						start--;
				}
			}

			return (mcmd_MetaFieldRow[])retVal.ToArray(typeof(mcmd_MetaFieldRow));
		}

		/// <summary>
		/// Retrieves a page of records from table ordered by the given sorting
		/// </summary>
		public static mcmd_MetaFieldRow[] List(SortingElementCollection sorting, int start, int count)
		{
			ArrayList retVal = new ArrayList();

			// Unlike the filtered paged overload this applies no filters, and sorting must not be
			// null because ToArray is called on it.
			using (IDataReader reader = DataHelper.List("mcmd_MetaField", sorting.ToArray()))
			{
				while (reader.Read() && count > 0)
				{
					if (start == 0)
					{
						retVal.Add(new mcmd_MetaFieldRow(reader));
						count--;
					}
					else
						start--;
				}
			}

			return (mcmd_MetaFieldRow[])retVal.ToArray(typeof(mcmd_MetaFieldRow));
		}

		/// <summary>
		/// Get count of all records without paging
		/// </summary>
		public static int GetTotalCount(params FilterElement[] filters)
		{
			return DataHelper.GetTotalCount("mcmd_MetaField", filters);
		}

		/// <summary>
		/// The reader is returned open; the caller owns it and must dispose it to release the
		/// connection.
		/// </summary>
		public static IDataReader GetReader()
		{
			return DataHelper.List("mcmd_MetaField");
		}

		public static IDataReader GetReader(params FilterElement[] filters)
		{
			return DataHelper.List("mcmd_MetaField", filters);
		}

		public static IDataReader GetReader(FilterElementCollection filters, SortingElementCollection sorting)
		{
			return DataHelper.List("mcmd_MetaField", filters, sorting);
		}

		public static DataTable GetTable()
		{
			return DataHelper.GetDataTable("mcmd_MetaField");
		}

		public static DataTable GetTable(params FilterElement[] filters)
		{
			return DataHelper.GetDataTable("mcmd_MetaField", filters);
		}

		
		/// <summary>
		/// Saves current object
		/// </summary>
		public virtual void Update()
		{
			// For a Modified row, every column is sent, key included, with the NVarChar lengths
			// given per parameter.
			if (_state == DataRowState.Modified)
			{
				DataHelper.Update("mcmd_MetaField"
					, new SqlParameter[] {
						SqlHelper.SqlParameter("@MetaFieldId", SqlDbType.Int, _MetaFieldId),
						SqlHelper.SqlParameter("@MetaClassId", SqlDbType.Int, _MetaClassId),
						SqlHelper.SqlParameter("@Name", SqlDbType.NVarChar, 50, _Name),
						SqlHelper.SqlParameter("@FriendlyName", SqlDbType.NVarChar, 255, _FriendlyName),
						SqlHelper.SqlParameter("@TypeName", SqlDbType.NVarChar, 50, _TypeName),
						SqlHelper.SqlParameter("@Nullable", SqlDbType.Bit, _Nullable),
						SqlHelper.SqlParameter("@DefaultValue", SqlDbType.NText, _DefaultValue),
						SqlHelper.SqlParameter("@ReadOnly", SqlDbType.Bit, _ReadOnly),
						SqlHelper.SqlParameter("@XSDataSource", SqlDbType.NText, _XSDataSource),
						SqlHelper.SqlParameter("@XSAttributes", SqlDbType.NText, _XSAttributes)
						}
				);
			}
			else if (_state == DataRowState.Added)
			{
				// The generated key is stored.
				this._MetaFieldId = (System.Int32)DataHelper.Insert("mcmd_MetaField", "MetaFieldId"
					, new SqlParameter[] {
						SqlHelper.SqlParameter("@MetaFieldId", SqlDbType.Int, _MetaFieldId),
						SqlHelper.SqlParameter("@MetaClassId", SqlDbType.Int, _MetaClassId),
						SqlHelper.SqlParameter("@Name", SqlDbType.NVarChar, 50, _Name),
						SqlHelper.SqlParameter("@FriendlyName", SqlDbType.NVarChar, 255, _FriendlyName),
						SqlHelper.SqlParameter("@TypeName", SqlDbType.NVarChar, 50, _TypeName),
						SqlHelper.SqlParameter("@Nullable", SqlDbType.Bit, _Nullable),
						SqlHelper.SqlParameter("@DefaultValue", SqlDbType.NText, _DefaultValue),
						SqlHelper.SqlParameter("@ReadOnly", SqlDbType.Bit, _ReadOnly),
						SqlHelper.SqlParameter("@XSDataSource", SqlDbType.NText, _XSDataSource),
						SqlHelper.SqlParameter("@XSAttributes", SqlDbType.NText, _XSAttributes)
						}
				);
				// After the insert the row counts as stored, so another Update does nothing until
				// a setter marks it Modified again.
				_state = DataRowState.Unchanged;
			}
		}

		/// <summary>
		/// Deletes current object. 
		/// </summary>
		public virtual void Delete()
		{
			// Marking the row Deleted before the database call means a later Update on this
			// instance writes nothing.
			_state = DataRowState.Deleted;
			Delete(_MetaFieldId);
		}

		/// <summary>
		/// Deletes by key without loading the row, so callers need no instance.
		/// </summary>
		public static void Delete(System.Int32 MetaFieldId)
		{
			DataHelper.Delete("mcmd_MetaField", "MetaFieldId", MetaFieldId);
		}
#endregion
	}
}
