/*
 * Reads and writes rows of the mcmd_MetaFieldType table. The static MetaFieldTypeId class answers
 * lookups between a type's numeric key and its Name by calling mcmd_MetaFieldTypeRow.List, with a
 * filter or with none. mcmd_MetaFieldTypeRow holds one row's columns, which Load fills from an
 * open IDataReader. It also holds a DataRowState that the setters change and that Update reads to
 * choose between an UPDATE, an INSERT or no write. Every query and write goes through DataHelper,
 * with the table name passed as a string.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Collections;
using Mediachase.Velbero.Data.Sql;
using System.Collections.Generic;

namespace Mediachase.Velbero.Data.Meta.Management.SqlSerialization
{
	public static class MetaFieldTypeId
	{
		/// <summary>
		/// Returns the Name only when the filter matches exactly one row; zero or several matches
		/// give null.
		/// </summary>
		public static string GetName(int Id)
		{
			mcmd_MetaFieldTypeRow[] rows = mcmd_MetaFieldTypeRow.List(new FilterElement[]{FilterElement.EqualElement("MetaFieldTypeId", Id)});

			if (rows.Length == 1)
				return rows[0].Name;

			return null;
		}

		/// <summary>
		/// Filters by Name and returns the key, or -1 when no row or more than one row has that
		/// name.
		/// </summary>
		public static int GetId(string metaClassName)
		{
			mcmd_MetaFieldTypeRow[] rows = mcmd_MetaFieldTypeRow.List(new FilterElement[]{FilterElement.EqualElement("Name", metaClassName)});

			if (rows.Length == 1)
				return rows[0].PrimaryKeyId.Value;

			return -1;
		}

		/// <summary>
		/// Maps every key in the whole table to its name; Dictionary.Add throws if a key appears
		/// twice.
		/// </summary>
		public static Dictionary<int, string> GetIds()
		{
			Dictionary<int, string> ids = new Dictionary<int, string>();

			mcmd_MetaFieldTypeRow[] rows = mcmd_MetaFieldTypeRow.List();

			foreach (mcmd_MetaFieldTypeRow row in rows)
			{
				ids.Add(row.PrimaryKeyId.Value, row.Name);
			}
			
			return ids;
		}

		/// <summary>
		/// The reverse map of GetIds: two rows with the same Name make Add throw ArgumentException,
		/// and a null Name throws ArgumentNullException.
		/// </summary>
		public static Dictionary<string, int> GetNames()
		{
			Dictionary<string, int> ids = new Dictionary<string, int>();

			mcmd_MetaFieldTypeRow[] rows = mcmd_MetaFieldTypeRow.List();

			foreach (mcmd_MetaFieldTypeRow row in rows)
			{
				ids.Add(row.Name, row.PrimaryKeyId.Value);
			}

			return ids;
		}
	}

	public class mcmd_MetaFieldTypeRow
	{
		private int _MetaFieldTypeId;
		private string _Name;
		private string _FriendlyName;
		private int _McDataType;
		private string _XSViews;
		private string _XSAttributes;
		/// <summary>
		/// Change tracking: Unchanged after Load, Added for a new row, Modified after a setter runs
		/// on an Unchanged row, and Deleted after Delete.
		/// </summary>
		private DataRowState _state = DataRowState.Unchanged;

		/// <summary>
		/// A new, unsaved row whose Added state makes the first Update insert it and take the key
		/// the database returns.
		/// </summary>
		public mcmd_MetaFieldTypeRow()
		{
			_state = DataRowState.Added;
			_XSViews = null;
			_XSAttributes = null;
		}

		/// <summary>
		/// Loads one row by key and throws if the reader finds none; for key 7 the message reads
		/// "Record with mcmd_MetaFieldType.MetaFieldTypeId=7 not found".
		/// </summary>
		public mcmd_MetaFieldTypeRow(int MetaFieldTypeId)
		{
			using (IDataReader reader = DataHelper.Select("mcmd_MetaFieldType", "MetaFieldTypeId", MetaFieldTypeId))
			{
				if (reader.Read())
				{
					Load(reader);
				}
				else
					throw new Exception(string.Format("Record with {0}.{1}={2} not found", "mcmd_MetaFieldType", "MetaFieldTypeId", MetaFieldTypeId));
			}
		}

		/// <summary>
		/// Used by the List methods to build a row from the reader's current record, after the
		/// caller has already called Read.
		/// </summary>
		private mcmd_MetaFieldTypeRow(IDataReader reader)
		{
			Load(reader);
		}

		/// <summary>
		/// Resets the state to Unchanged and copies six columns by name, so the reader must expose
		/// every one of them.
		/// </summary>
		protected virtual void Load(IDataReader reader)
		{
			_state = DataRowState.Unchanged;
			_MetaFieldTypeId = (int)SqlHelper.DBNull2Null(reader["MetaFieldTypeId"]);
			_Name = (string)SqlHelper.DBNull2Null(reader["Name"]);
			_FriendlyName = (string)SqlHelper.DBNull2Null(reader["FriendlyName"]);
			_McDataType = (int)SqlHelper.DBNull2Null(reader["McDataType"]);
			_XSViews = (string)SqlHelper.DBNull2Null(reader["XSViews"]);
			_XSAttributes = (string)SqlHelper.DBNull2Null(reader["XSAttributes"]);
		}

		/// <summary>
		/// Holds the same value as MetaFieldTypeId, wrapped as int?; it is never null, so callers
		/// can read .Value directly.
		/// </summary>
		public virtual int? PrimaryKeyId
		{
			get { return _MetaFieldTypeId; }
		}


		public virtual int MetaFieldTypeId
		{
			get { return _MetaFieldTypeId; }
		}


		public virtual string Name
		{
			get { return _Name; }
			// Only an Unchanged row moves to Modified, which holds for every setter below; an
			// Added row stays Added so Update still inserts it, and a Deleted row stays Deleted.
			set
			{
				_Name = value;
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
		public virtual int McDataType
		{
			get { return _McDataType; }
			set
			{
				_McDataType = value;
				if (_state == DataRowState.Unchanged)
				{
					_state = DataRowState.Modified;
				}
			}
		}
		public virtual string XSViews
		{
			get { return _XSViews; }
			set
			{
				_XSViews = value;
				if (_state == DataRowState.Unchanged)
				{
					_state = DataRowState.Modified;
				}
			}
		}
		public virtual string XSAttributes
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

		/// <summary>
		/// Each List overload drains the reader into an ArrayList and converts it to a typed array;
		/// the using block disposes the reader even if building a row throws.
		/// </summary>
		public static mcmd_MetaFieldTypeRow[] List()
		{
			ArrayList arrRet = new ArrayList();
			using (IDataReader reader = DataHelper.List("mcmd_MetaFieldType"))
			{
				while (reader.Read())
				{
					arrRet.Add(new mcmd_MetaFieldTypeRow(reader));
				}
			}
			return (mcmd_MetaFieldTypeRow[])arrRet.ToArray(typeof(mcmd_MetaFieldTypeRow));		}		public static mcmd_MetaFieldTypeRow[] List(params SortingElement[] sorting)
		{
			ArrayList arrRet = new ArrayList();
			using (IDataReader reader = DataHelper.List("mcmd_MetaFieldType", sorting))
			{
				while (reader.Read())
				{
					arrRet.Add(new mcmd_MetaFieldTypeRow(reader));
				}
			}
			return (mcmd_MetaFieldTypeRow[])arrRet.ToArray(typeof(mcmd_MetaFieldTypeRow));		}		public static mcmd_MetaFieldTypeRow[] List(params FilterElement[] filters)
		{
			ArrayList arrRet = new ArrayList();
			using (IDataReader reader = DataHelper.List("mcmd_MetaFieldType", filters))
			{
				while (reader.Read())
				{
					arrRet.Add(new mcmd_MetaFieldTypeRow(reader));
				}
			}
			return (mcmd_MetaFieldTypeRow[])arrRet.ToArray(typeof(mcmd_MetaFieldTypeRow));		}		public static mcmd_MetaFieldTypeRow[] List(FilterElementCollection filters, SortingElementCollection sorting)
		{
			ArrayList arrRet = new ArrayList();
			using (IDataReader reader = DataHelper.List("mcmd_MetaFieldType", filters, sorting))
			{
				while (reader.Read())
				{
					arrRet.Add(new mcmd_MetaFieldTypeRow(reader));
				}
			}
			return (mcmd_MetaFieldTypeRow[])arrRet.ToArray(typeof(mcmd_MetaFieldTypeRow));		}		public static mcmd_MetaFieldTypeRow[] List(FilterElementCollection filters, SortingElementCollection sorting, int start, int count)
		{
			ArrayList arrRet = new ArrayList();
			using (IDataReader reader = DataHelper.List("mcmd_MetaFieldType", filters, sorting))
			{
				// Skips the first start rows, then keeps up to count rows. With start 2 and count
				// 3 it returns the 3rd, 4th and 5th rows. A count of 0 or less gives an empty
				// array, and a negative start never reaches 0, so nothing is added.
				while (reader.Read() && count > 0)
				{
					if (start == 0)
					{
						arrRet.Add(new mcmd_MetaFieldTypeRow(reader));
						count--;
					}
					else
						start--;
				}
			}
			return (mcmd_MetaFieldTypeRow[])arrRet.ToArray(typeof(mcmd_MetaFieldTypeRow));		}		public static mcmd_MetaFieldTypeRow[] List(SortingElementCollection sorting, int start, int count)
		{
			ArrayList arrRet = new ArrayList();
			// Pages without filters: the collection is turned into an array to call the
			// sorting-only DataHelper.List.
			using (IDataReader reader = DataHelper.List("mcmd_MetaFieldType", sorting.ToArray()))
			{
				while (reader.Read() && count > 0)
				{
					if (start == 0)
					{
						arrRet.Add(new mcmd_MetaFieldTypeRow(reader));
						count--;
					}
					else
						start--;
				}
			}
			return (mcmd_MetaFieldTypeRow[])arrRet.ToArray(typeof(mcmd_MetaFieldTypeRow));
		}

		/// <summary>
		/// Counts the matching rows in the database without loading them.
		/// </summary>
		public static int GetTotalCount(params FilterElement[] filters)
		{
			return DataHelper.GetTotalCount("mcmd_MetaFieldType", filters);
		}

		/// <summary>
		/// The GetReader methods return the reader still open, so the caller owns it and must
		/// dispose it.
		/// </summary>
		public static IDataReader GetReader()
		{
			return DataHelper.List("mcmd_MetaFieldType");
		}

		public static IDataReader GetReader(params FilterElement[] filters)
		{
			return DataHelper.List("mcmd_MetaFieldType", filters);
		}

		public static IDataReader GetReader(FilterElementCollection filters, SortingElementCollection sorting)
		{
			return DataHelper.List("mcmd_MetaFieldType", filters, sorting);
		}

		public static DataTable GetTable()
		{
			return DataHelper.GetDataTable("mcmd_MetaFieldType");
		}

		public static DataTable GetTable(params FilterElement[] filters)
		{
			return DataHelper.GetDataTable("mcmd_MetaFieldType", filters);
		}

		/// <summary>
		/// Rows in the Unchanged or Deleted state are not written.
		/// </summary>
		public virtual void Update()
		{
			// After an update the state is not reset, so calling Update again repeats the same
			// write.
			if (_state == DataRowState.Modified)
			{
				DataHelper.Update(
					"mcmd_MetaFieldType", new SqlParameter[] { SqlHelper.SqlParameter("@MetaFieldTypeId", SqlDbType.Int, _MetaFieldTypeId), SqlHelper.SqlParameter("@Name", SqlDbType.NVarChar, 50, _Name), SqlHelper.SqlParameter("@FriendlyName", SqlDbType.NVarChar, 255, _FriendlyName), SqlHelper.SqlParameter("@McDataType", SqlDbType.Int, _McDataType), SqlHelper.SqlParameter("@XSViews", SqlDbType.NText, _XSViews), SqlHelper.SqlParameter("@XSAttributes", SqlDbType.NText, _XSAttributes) });
			}
			else if (_state == DataRowState.Added)
			{
				 // Insert returns the generated key, which replaces the _MetaFieldTypeId sent in
				 // the parameters (0 on a new row). The row then becomes Unchanged, so a later
				 // Update without changes writes nothing.
				 _MetaFieldTypeId = (int)DataHelper.Insert(
					"mcmd_MetaFieldType",
					"MetaFieldTypeId",
					new SqlParameter[] { SqlHelper.SqlParameter("@MetaFieldTypeId", SqlDbType.Int, _MetaFieldTypeId), SqlHelper.SqlParameter("@Name", SqlDbType.NVarChar, 50, _Name), SqlHelper.SqlParameter("@FriendlyName", SqlDbType.NVarChar, 255, _FriendlyName), SqlHelper.SqlParameter("@McDataType", SqlDbType.Int, _McDataType), SqlHelper.SqlParameter("@XSViews", SqlDbType.NText, _XSViews), SqlHelper.SqlParameter("@XSAttributes", SqlDbType.NText, _XSAttributes) });
				_state = DataRowState.Unchanged;
			}
		}

		/// <summary>
		/// Marks the row Deleted before removing it by key, so a later Update on this instance
		/// writes nothing.
		/// </summary>
		public virtual void Delete()
		{
			_state = DataRowState.Deleted;
			Delete(_MetaFieldTypeId);
		}

		/// <summary>
		/// Deletes by key without loading the row first.
		/// </summary>
		public static void Delete(int MetaFieldTypeId)
		{
				DataHelper.Delete("mcmd_MetaFieldType", "MetaFieldTypeId", MetaFieldTypeId);
		}
	}

}
