/*
 * Holds one record of the mcweb_FormDocument table and tracks whether it is new, edited or
 * unchanged, so that Update sends either an insert or an update through DataHelper. Rows come from
 * three places: a key lookup, an open reader, or the parameterless constructor for a new record.
 * Static List, GetReader and GetTable overloads query the same table with optional filters,
 * sorting and paging. Each property setter marks the row as modified, and Update uses that flag to
 * choose which SQL operation to run.
 */
using System;
using System.Data;
using System.Data.SqlClient;

using Mediachase.Velbero.Data;
using Mediachase.Velbero.Data.Sql;

namespace Mediachase.Velbero.Core.Database {
public class mcweb_FormDocumentRow {
	int? _FormDocumentId;
	string _MetaClassName;
	string _FormDocumentName;
	string _FormDocumentXml;
	string _MetaUITypeId;
	/// <summary>
	/// Row state decides what Update does: Added means insert, Modified means update, and any other
	/// state means Update writes nothing.
	/// </summary>
	DataRowState _state = DataRowState.Unchanged;

    /// <summary>
    /// A new row starts as Added with no key, so the first Update inserts it.
    /// </summary>
    public mcweb_FormDocumentRow() {
		_state = DataRowState.Added;
    }

    /// <summary>
    /// Loads the single row whose key matches, or throws if the reader returns no row.
    /// </summary>
    public mcweb_FormDocumentRow(int FormDocumentId) {
		using (IDataReader reader = DataHelper.Select("mcweb_FormDocument",
			"FormDocumentId", SqlDbType.Int, FormDocumentId)) {
			if (reader.Read()) {
				Load(reader);
			} else
				throw new Exception(String.Format("Record with {0}.{1}={2} not found", "mcweb_FormDocument", "FormDocumentId", FormDocumentId));
		}
	}

	public mcweb_FormDocumentRow(IDataReader reader) {
		Load(reader);
	}

	/// <summary>
	/// Load resets the state to Unchanged, so a row just read from the database is not written back
	/// until a setter changes it.
	/// </summary>
	protected virtual void Load(IDataReader reader) {
		_state = DataRowState.Unchanged;
		_FormDocumentId = (int)SqlHelper.DBNull2Null(reader["FormDocumentId"]);
		_MetaClassName = (string)SqlHelper.DBNull2Null(reader["MetaClassName"]);
		_FormDocumentName = (string)SqlHelper.DBNull2Null(reader["FormDocumentName"]);
		_FormDocumentXml = (string)SqlHelper.DBNull2Null(reader["FormDocumentXml"]);
		_MetaUITypeId = (string)SqlHelper.DBNull2Null(reader["MetaUITypeId"]);
	}

    public virtual int? PrimaryKeyId
    {
        get { return _FormDocumentId; }
        set { _FormDocumentId = value; }
    }

	/// <summary>
	/// Reading this on a new row before Update has stored a key throws, because the nullable value
	/// has not been set yet.
	/// </summary>
	public virtual int FormDocumentId {
		get {
			return _FormDocumentId.Value;
		}
    }

    public virtual string MetaClassName {
		get {
			return _MetaClassName;
		}

		// Only an Unchanged row moves to Modified, so an Added row stays Added and is still
		// inserted rather than updated.
		set {
			_MetaClassName = value;
			if (_state == DataRowState.Unchanged) {
				_state = DataRowState.Modified;
			}
		}
	}
	public virtual string FormDocumentName {
		get {
			return _FormDocumentName;
		}

		set {
			_FormDocumentName = value;
			if (_state == DataRowState.Unchanged) {
				_state = DataRowState.Modified;
			}
		}
	}
	public virtual string FormDocumentXml {
		get {
			return _FormDocumentXml;
		}

		set {
			_FormDocumentXml = value;
			if (_state == DataRowState.Unchanged) {
				_state = DataRowState.Modified;
			}
		}
	}
	public virtual string MetaUITypeId {
		get {
			return _MetaUITypeId;
		}

		set {
			_MetaUITypeId = value;
			if (_state == DataRowState.Unchanged) {
				_state = DataRowState.Modified;
			}
		}
	}

	public static mcweb_FormDocumentRow[] List() {
		System.Collections.ArrayList list = new System.Collections.ArrayList();
		using (IDataReader reader = DataHelper.List("mcweb_FormDocument")) {
			while (reader.Read()) {
				list.Add(new mcweb_FormDocumentRow(reader));
			}
		}
		return (mcweb_FormDocumentRow[])list.ToArray(typeof(mcweb_FormDocumentRow));
	}
	public static mcweb_FormDocumentRow[] List(params SortingElement[] sorting) {
		System.Collections.ArrayList list = new System.Collections.ArrayList();
		using (IDataReader reader = DataHelper.List("mcweb_FormDocument", sorting)) {
			while (reader.Read()) {
				list.Add(new mcweb_FormDocumentRow(reader));
			}
		}
		return (mcweb_FormDocumentRow[])list.ToArray(typeof(mcweb_FormDocumentRow));
	}
	public static mcweb_FormDocumentRow[] List(params FilterElement[] filters) {
		System.Collections.ArrayList list = new System.Collections.ArrayList();
		using (IDataReader reader = DataHelper.List("mcweb_FormDocument", filters)) {
			while (reader.Read()) {
				list.Add(new mcweb_FormDocumentRow(reader));
			}
		}
		return (mcweb_FormDocumentRow[])list.ToArray(typeof(mcweb_FormDocumentRow));
	}
	public static mcweb_FormDocumentRow[] List(FilterElementCollection filters, SortingElementCollection sorting) {
		System.Collections.ArrayList list = new System.Collections.ArrayList();
		using (IDataReader reader = DataHelper.List("mcweb_FormDocument", filters, sorting)) {
			while (reader.Read()) {
				list.Add(new mcweb_FormDocumentRow(reader));
			}
		}
		return (mcweb_FormDocumentRow[])list.ToArray(typeof(mcweb_FormDocumentRow));
	}

	/// <summary>
	/// Paging is done on the client side by walking the reader. For example, with start=2 and
	/// count=3, the first two rows are skipped and the next three are kept. Reading stops once
	/// three rows have been taken or the reader runs out of rows.
	/// </summary>
	public static mcweb_FormDocumentRow[] List(FilterElementCollection filters, SortingElementCollection sorting, int start, int count) {
		System.Collections.ArrayList list = new System.Collections.ArrayList();
		using (IDataReader reader = DataHelper.List("mcweb_FormDocument", filters, sorting)) {
			while (reader.Read() && count > 0) {
				if (start == 0) {
					list.Add(new mcweb_FormDocumentRow(reader));
					count--;
				} else
					start--;
			}
		}
		return (mcweb_FormDocumentRow[])list.ToArray(typeof(mcweb_FormDocumentRow));
	}
	/// <summary>
	/// Works like the paged overload above but with no filters, passing the sorting collection as
	/// an array.
	/// </summary>
	public static mcweb_FormDocumentRow[] List(SortingElementCollection sorting, int start, int count) {
		System.Collections.ArrayList list = new System.Collections.ArrayList();
		using (IDataReader reader = DataHelper.List("mcweb_FormDocument", sorting.ToArray())) {
			while (reader.Read() && count > 0) {
				if (start == 0) {
					list.Add(new mcweb_FormDocumentRow(reader));
					count--;
				} else
					start--;
			}
		}
		return (mcweb_FormDocumentRow[])list.ToArray(typeof(mcweb_FormDocumentRow));
	}


    
	public static int GetTotalCount(params FilterElement[] filters) {
		return DataHelper.GetTotalCount("mcweb_FormDocument", filters);
	}

	public static IDataReader GetReader() {
		return DataHelper.List("mcweb_FormDocument");
	}
	public static IDataReader GetReader(params FilterElement[] filters) {
		return DataHelper.List("mcweb_FormDocument", filters);
	}
	public static IDataReader GetReader(FilterElementCollection filters, SortingElementCollection sorting) {
		return DataHelper.List("mcweb_FormDocument", filters, sorting);
	}

	public static DataTable GetTable() {
		return DataHelper.GetDataTable("mcweb_FormDocument");
	}
	public static DataTable GetTable(params FilterElement[] filters) {
		return DataHelper.GetDataTable("mcweb_FormDocument", filters);
	}
	
	/// <summary>
	/// An Unchanged or Deleted row sends nothing. After the Modified branch the state stays
	/// Modified, so a later call sends the same update again.
	/// </summary>
	public virtual void Update() {
		if (_state == DataRowState.Modified) {
			DataHelper.Update("mcweb_FormDocument",
				SqlHelper.SqlParameter("@FormDocumentId", SqlDbType.Int, _FormDocumentId),
				SqlHelper.SqlParameter("@MetaClassName", SqlDbType.NVarChar, 50, _MetaClassName),
				SqlHelper.SqlParameter("@FormDocumentName", SqlDbType.NVarChar, 50, _FormDocumentName),
				SqlHelper.SqlParameter("@FormDocumentXml", SqlDbType.NText, _FormDocumentXml),
				SqlHelper.SqlParameter("@MetaUITypeId", SqlDbType.NVarChar, 50, _MetaUITypeId));

		} else if (_state == DataRowState.Added) {
			// The value returned by the insert becomes the row's key, and the state then becomes
			// Unchanged, so FormDocumentId and Delete can be used afterwards.
			_FormDocumentId = DataHelper.Insert("mcweb_FormDocument", "FormDocumentId", 
				SqlHelper.SqlParameter("@FormDocumentId", SqlDbType.Int, _FormDocumentId),
				SqlHelper.SqlParameter("@MetaClassName", SqlDbType.NVarChar, 50, _MetaClassName),
				SqlHelper.SqlParameter("@FormDocumentName", SqlDbType.NVarChar, 50, _FormDocumentName),
				SqlHelper.SqlParameter("@FormDocumentXml", SqlDbType.NText, _FormDocumentXml),
				SqlHelper.SqlParameter("@MetaUITypeId", SqlDbType.NVarChar, 50, _MetaUITypeId));
			_state = DataRowState.Unchanged;
		}
	}
	/// <summary>
	/// Needs a stored key, because FormDocumentId is read to find the record to delete.
	/// </summary>
	public virtual void Delete() {
		_state = DataRowState.Deleted;
		Delete(FormDocumentId);
	}
	public static void Delete(int FormDocumentId) {
		DataHelper.Delete("mcweb_FormDocument", "FormDocumentId", SqlDbType.Int, FormDocumentId);
	}
}
}
