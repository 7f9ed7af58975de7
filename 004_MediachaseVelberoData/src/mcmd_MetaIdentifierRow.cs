/*
 * Maps rows of the mcmd_MetaIdentifier table to objects that track their own change state. Rows
 * are built from a reader through the key constructor or the static List overloads, or created
 * empty as a new Added row by the parameterless constructor. Setters move a loaded row to
 * Modified. Update then either sends an update with IdentifierId and Value, or, for an Added row,
 * inserts every column and copies back the generated IdentifierId and the returned Value. The
 * static GetReader, GetTable, GetTotalCount and Delete methods call DataHelper directly without
 * building rows.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using Mediachase.Velbero.Data.Sql;

namespace Mediachase.Velbero.Data
{
	public class mcmd_MetaIdentifierRow
	{
		#region Private Members
		private int _IdentifierId;
		private string _PeriodKey;
		private string _TypeName;
		private string _MetaClassName;
		private string _MetaFieldName;
		private string _Value;
		/// <summary>
		/// Each constructor sets the state: the parameterless one sets Added, and the loading ones
		/// set Unchanged through Load. Setters only turn Unchanged into Modified, so an Added row
		/// stays Added however often it is edited, and Update inserts it.
		/// </summary>
		private DataRowState _state = DataRowState.Unchanged;
		/// <summary>
		/// Load never reads this field, and its setter leaves the state alone; only the insert
		/// branch of Update sends it.
		/// </summary>
		private int _maskLength = 0;
		#endregion
		#region Constructors
		public mcmd_MetaIdentifierRow()
		{
			this._state = DataRowState.Added;
		}
		/// <summary>
		/// Loads one record by key and throws a plain Exception when no row matches. The using
		/// block disposes the reader once Load has copied the column values into fields.
		/// </summary>
		public mcmd_MetaIdentifierRow(int IdentifierId)
		{
			using (IDataReader reader = DataHelper.Select("mcmd_MetaIdentifier", "IdentifierId", IdentifierId)) 
			{ 
				if (reader.Read()) 
				{
					this.Load(reader);
				} 
				else 
				{
					throw new Exception(String.Format("Record with {0}.{1}={2} not found", "mcmd_MetaIdentifier", "IdentifierId", IdentifierId));
				}
			}
		}
		/// <summary>
		/// Used by the List overloads. It reads whatever row the caller's reader is on and does not
		/// advance it.
		/// </summary>
		private mcmd_MetaIdentifierRow(IDataReader reader)
		{
			this.Load(reader);
		}
		#endregion
		#region protected void Load(IDataReader reader)
		protected virtual void Load(IDataReader reader)
		{
			this._state = DataRowState.Unchanged;
			this._IdentifierId = (int)SqlHelper.DBNull2Null(reader["IdentifierId"]);
			this._PeriodKey = (string)SqlHelper.DBNull2Null(reader["PeriodKey"]);
			this._TypeName = (string)SqlHelper.DBNull2Null(reader["TypeName"]);
			this._MetaClassName = (string)SqlHelper.DBNull2Null(reader["MetaClassName"]);
			this._MetaFieldName = (string)SqlHelper.DBNull2Null(reader["MetaFieldName"]);
			this._Value = (string)SqlHelper.DBNull2Null(reader["Value"]);
		}
		#endregion
		/// <summary>
		/// Wraps _IdentifierId, so it is never null here; a new row reports 0 until Update inserts
		/// it.
		/// </summary>
		public virtual int? PrimaryKeyId
		{
			get
			{
				return this._IdentifierId;
			}
		}
		#region Public Properties
		/// <summary>
		/// Has no setter; the key changes only through Load or the insert in Update.
		/// </summary>
		public virtual int IdentifierId
		{
			get
			{
				return _IdentifierId;
			}
		}
		public virtual string PeriodKey
		{
			get
			{
				return _PeriodKey;
			}
			set
			{
				this._PeriodKey = value;
				if (this._state == DataRowState.Unchanged) 
				{
					this._state = DataRowState.Modified;
				}
			}
		}
		public virtual string TypeName
		{
			get
			{
				return _TypeName;
			}
			set
			{
				this._TypeName = value;
				if (this._state == DataRowState.Unchanged) 
				{
					this._state = DataRowState.Modified;
				}
			}
		}
		public virtual string MetaClassName
		{
			get
			{
				return _MetaClassName;
			}
			set
			{
				this._MetaClassName = value;
				if (this._state == DataRowState.Unchanged) 
				{
					this._state = DataRowState.Modified;
				}
			}
		}
		public virtual string MetaFieldName
		{
			get
			{
				return _MetaFieldName;
			}
			set
			{
				this._MetaFieldName = value;
				if (this._state == DataRowState.Unchanged) 
				{
					this._state = DataRowState.Modified;
				}
			}
		}
		public virtual int MaskLength
		{
			get
			{
				return _maskLength;
			}
			set
			{
				this._maskLength = value;
			}
		}
		/// <summary>
		/// For a Modified row, Update writes only this column. Setters for PeriodKey, TypeName and
		/// the name fields also mark the row Modified, but Update does not send those columns.
		/// </summary>
		public virtual string Value
		{
			get
			{
				return _Value;
			}
			set
			{
				this._Value = value;
				if (this._state == DataRowState.Unchanged)
				{
					this._state = DataRowState.Modified;
				}
			}
		}
		#endregion
		#region List Method
		public static mcmd_MetaIdentifierRow[] List()
		{
			ArrayList list = new ArrayList();
			using (IDataReader reader = DataHelper.List("mcmd_MetaIdentifier"))
			{
				while (reader.Read())
				{
					list.Add(new mcmd_MetaIdentifierRow(reader));
				}
			}
			return (mcmd_MetaIdentifierRow[])list.ToArray(typeof(mcmd_MetaIdentifierRow));
		}
		#region List with Sorting option
		public static mcmd_MetaIdentifierRow[] List(params SortingElement[] sorting)
		{
			ArrayList list = new ArrayList();
			using (IDataReader reader = DataHelper.List("mcmd_MetaIdentifier", sorting))
			{
				while (reader.Read())
				{
					list.Add(new mcmd_MetaIdentifierRow(reader));
				}
			}
			return (mcmd_MetaIdentifierRow[])list.ToArray(typeof(mcmd_MetaIdentifierRow));
		}
		#endregion
		#region List with Filter option
		public static mcmd_MetaIdentifierRow[] List(params FilterElement[] filters)
		{
			ArrayList list = new ArrayList();
			using (IDataReader reader = DataHelper.List("mcmd_MetaIdentifier", filters))
			{
				while (reader.Read())
				{
					list.Add(new mcmd_MetaIdentifierRow(reader));
				}
			}
			return (mcmd_MetaIdentifierRow[])list.ToArray(typeof(mcmd_MetaIdentifierRow));
		}
		#endregion
		#region List with Filter & Sorting
		public static mcmd_MetaIdentifierRow[] List(FilterElementCollection filters, SortingElementCollection sorting)
		{
			ArrayList list = new ArrayList();
			using (IDataReader reader = DataHelper.List("mcmd_MetaIdentifier", filters, sorting))
			{
				while (reader.Read())
				{
					list.Add(new mcmd_MetaIdentifierRow(reader));
				}
			}
			return (mcmd_MetaIdentifierRow[])list.ToArray(typeof(mcmd_MetaIdentifierRow));
		}
		#endregion
		#region List with Filter & Sorting & Paging
		/// <summary>
		/// Paging happens on the client over the full result: the first start rows are skipped,
		/// then count rows are kept. With start=2 and count=3 over rows A–F, it skips A and B,
		/// keeps C, D and E, and stops when count reaches 0. A count of 0 or less gives an empty
		/// array.
		/// </summary>
		public static mcmd_MetaIdentifierRow[] List(FilterElementCollection filters, SortingElementCollection sorting, int start, int count)
		{
			ArrayList list = new ArrayList();

			using (IDataReader reader = DataHelper.List("mcmd_MetaIdentifier", filters, sorting))
			{
				while (reader.Read() && count>0) 
				{
					if (start == 0) 
					{
						list.Add(new mcmd_MetaIdentifierRow(reader));
						count--;
					} 
					else 
					{
						start--;					
					}
				}
			}
			return (mcmd_MetaIdentifierRow[])list.ToArray(typeof(mcmd_MetaIdentifierRow));
		}
		#endregion
		#region List with Sorting & Paging
		public static mcmd_MetaIdentifierRow[] List(SortingElementCollection sorting, int start, int count)
		{
			ArrayList list = new ArrayList();

			// The collection is turned into an array so the call binds to the params
			// SortingElement overload of DataHelper.List. A null sorting fails at this call.
			using (IDataReader reader = DataHelper.List("mcmd_MetaIdentifier", sorting.ToArray()))
			{
				while (reader.Read() && count>0)
				{
					if (start == 0) 
					{
						list.Add(new mcmd_MetaIdentifierRow(reader));
						count--;
					} 
					else 
					{
						start--;					
					}
				}
			}
			return (mcmd_MetaIdentifierRow[])list.ToArray(typeof(mcmd_MetaIdentifierRow));
		}
		#endregion
		#endregion
		#region GetTotalCount
		public static int GetTotalCount(params FilterElement[] filters)
		{
			return DataHelper.GetTotalCount("mcmd_MetaIdentifier", filters);
		}
		#endregion
		#region GetReader
		/// <summary>
		/// Returns an open reader that the caller must dispose, unlike the List methods, which
		/// close theirs.
		/// </summary>
		public static IDataReader GetReader()
		{
			return DataHelper.List("mcmd_MetaIdentifier");
		}
		public static IDataReader GetReader(params FilterElement[] filters)
		{
			return DataHelper.List("mcmd_MetaIdentifier", filters);
		}
		public static IDataReader GetReader(FilterElementCollection filters, SortingElementCollection sorting)
		{
			return DataHelper.List("mcmd_MetaIdentifier", filters, sorting);
		}
		#endregion
		#region GetTable
		public static DataTable GetTable()
		{
			return DataHelper.GetDataTable("mcmd_MetaIdentifier");
		}
		public static DataTable GetTable(params FilterElement[] filters)
		{
			return DataHelper.GetDataTable("mcmd_MetaIdentifier", filters);
		}
		#endregion
		#region public void Update()
		/// <summary>
		/// Does nothing for an Unchanged or Deleted row. A Modified row stays Modified after the
		/// update, so calling Update again repeats it.
		/// </summary>
		public virtual void Update()
		{
			if (this._state == DataRowState.Modified) 
			{
				DataHelper.Update("mcmd_MetaIdentifier",
				SqlHelper.SqlParameter("@IdentifierId", SqlDbType.Int, this._IdentifierId),
				SqlHelper.SqlParameter("@Value", SqlDbType.NVarChar, 255, this._Value));
			} 
			else if (this._state == DataRowState.Added) 
			{
				SqlParameter parVal = SqlHelper.SqlParameter("@Value", SqlDbType.NVarChar, 255, this._Value);
				// InputOutput lets the insert hand back the stored Value, which is copied into
				// _Value after the call.
				parVal.Direction = ParameterDirection.InputOutput;

				// The returned key replaces the 0 held by a new row.
				this._IdentifierId = (int)DataHelper.Insert("mcmd_MetaIdentifier", "IdentifierId",
				SqlHelper.SqlParameter("@IdentifierId", SqlDbType.Int, this._IdentifierId),
				SqlHelper.SqlParameter("@PeriodKey", SqlDbType.VarChar, 10, this._PeriodKey),
				SqlHelper.SqlParameter("@TypeName", SqlDbType.NVarChar, 50, this._TypeName),
				SqlHelper.SqlParameter("@MetaClassName", SqlDbType.NVarChar, 50, this._MetaClassName),
				SqlHelper.SqlParameter("@MetaFieldName", SqlDbType.NVarChar, 50, this._MetaFieldName),
				SqlHelper.SqlParameter("@MaskLength", SqlDbType.Int, this._maskLength),
				parVal);

				this._Value = (string)parVal.Value;
				// Set only after the insert returns, so if the insert throws, the row stays Added
				// and can be retried.
				this._state = DataRowState.Unchanged;
			}
		}
		#endregion
		#region public void Delete()
		public virtual void Delete()
		{
			// The state is set before the database call, so the row reads as Deleted even if that
			// call throws, and Update will then skip it.
			this._state = DataRowState.Deleted;
			Delete(this._IdentifierId);
		}
		#endregion
		#region public static void Delete(int IdentifierId)
		public static void Delete(int IdentifierId)
		{
			DataHelper.Delete("mcmd_MetaIdentifier", "IdentifierId", IdentifierId);
		}
		#endregion
	}
}
