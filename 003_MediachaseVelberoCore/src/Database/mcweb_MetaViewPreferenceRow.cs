/*
 * Maps rows of the mcweb_MetaViewPreference table to objects and writes them back, tracking a
 * DataRowState so that Update knows whether to insert, update or skip the row. A row made with the
 * parameterless constructor starts as Added, and a row read through List or the reader constructor
 * starts as Unchanged. Any property setter moves an Unchanged row to Modified. Update sends Added
 * rows through DataHelper.Insert, which supplies the new id, and sends Modified rows through
 * DataHelper.Update.
 */
using System;
using System.Data;
using System.Data.SqlClient;

using Mediachase.Velbero.Data;
using Mediachase.Velbero.Data.Sql;

namespace Mediachase.Velbero.Core.Database {
/// <summary>
/// Row wrapper over the mcweb_MetaViewPreference table: one XML preference per meta view and
/// principal, the row with a null PrincipalId being the view's default.
/// </summary>
public class mcweb_MetaViewPreferenceRow {
	int? _MetaViewPreferenceId;
	string _MetaViewName;
	int? _PrincipalId;
	string _XSMetaViewPreference;
	DataRowState _state = DataRowState.Unchanged;

    public mcweb_MetaViewPreferenceRow() {
		_state = DataRowState.Added;
    }

	public mcweb_MetaViewPreferenceRow(IDataReader reader) {
		Load(reader);
	}

	/// <summary>
	/// Resets the state to Unchanged so that values just read from the database do not count as
	/// edits; DBNull columns pass through SqlHelper.DBNull2Null before the casts.
	/// </summary>
	protected virtual void Load(IDataReader reader) {
		_state = DataRowState.Unchanged;
		_MetaViewPreferenceId = (int)SqlHelper.DBNull2Null(reader["MetaViewPreferenceId"]);
		_MetaViewName = (string)SqlHelper.DBNull2Null(reader["MetaViewName"]);
		_PrincipalId = (int?)SqlHelper.DBNull2Null(reader["PrincipalId"]);
		_XSMetaViewPreference = (string)SqlHelper.DBNull2Null(reader["XSMetaViewPreference"]);
	}

	/// <summary>
	/// Reading Value on a null Nullable throws, so the id can be read only after the row was loaded
	/// or inserted by Update.
	/// </summary>
	public virtual int MetaViewPreferenceId {
		get {
			return _MetaViewPreferenceId.Value;
		}
    }

    public virtual string MetaViewName {
		get {
			return _MetaViewName;
		}

		set {
			_MetaViewName = value;
			// Only an Unchanged row becomes Modified; an Added row stays Added, so Update still
			// inserts it.
			if (_state == DataRowState.Unchanged) {
				_state = DataRowState.Modified;
			}
		}
	}
	public virtual int? PrincipalId {
		get {
			return _PrincipalId;
		}

		set {
			_PrincipalId = value;
			if (_state == DataRowState.Unchanged) {
				_state = DataRowState.Modified;
			}
		}
	}
	public virtual string XSMetaViewPreference {
		get {
			return _XSMetaViewPreference;
		}

		set {
			_XSMetaViewPreference = value;
			if (_state == DataRowState.Unchanged) {
				_state = DataRowState.Modified;
			}
		}
	}

	/// <summary>
	/// Wraps each record of the reader that DataHelper.List returns for the filters; the reader is
	/// disposed before the array is built.
	/// </summary>
	public static mcweb_MetaViewPreferenceRow[] List(params FilterElement[] filters) {
		System.Collections.ArrayList list = new System.Collections.ArrayList();
		using (IDataReader reader = DataHelper.List("mcweb_MetaViewPreference", filters)) {
			while (reader.Read()) {
				list.Add(new mcweb_MetaViewPreferenceRow(reader));
			}
		}
		return (mcweb_MetaViewPreferenceRow[])list.ToArray(typeof(mcweb_MetaViewPreferenceRow));
	}

	/// <summary>
	/// Only Modified and Added rows reach the database.
	/// </summary>
	public virtual void Update() {
		if (_state == DataRowState.Modified) {
			DataHelper.Update("mcweb_MetaViewPreference",
				SqlHelper.SqlParameter("@MetaViewPreferenceId", SqlDbType.Int, _MetaViewPreferenceId),
				SqlHelper.SqlParameter("@MetaViewName", SqlDbType.NVarChar, 50, _MetaViewName),
				SqlHelper.SqlParameter("@PrincipalId", SqlDbType.Int, _PrincipalId),
				SqlHelper.SqlParameter("@XSMetaViewPreference", SqlDbType.NText, _XSMetaViewPreference));

		} else if (_state == DataRowState.Added) {
			// The id returned by Insert is stored so that MetaViewPreferenceId and Delete work on
			// the new row; the state then becomes Unchanged, so a second Update does nothing until
			// a property changes.
			_MetaViewPreferenceId = DataHelper.Insert("mcweb_MetaViewPreference", "MetaViewPreferenceId", 
				SqlHelper.SqlParameter("@MetaViewPreferenceId", SqlDbType.Int, _MetaViewPreferenceId),
				SqlHelper.SqlParameter("@MetaViewName", SqlDbType.NVarChar, 50, _MetaViewName),
				SqlHelper.SqlParameter("@PrincipalId", SqlDbType.Int, _PrincipalId),
				SqlHelper.SqlParameter("@XSMetaViewPreference", SqlDbType.NText, _XSMetaViewPreference));
			_state = DataRowState.Unchanged;
		}
	}
	/// <summary>
	/// Needs a row that has an id, read from the database or set by an earlier Update.
	/// </summary>
	public virtual void Delete() {
		_state = DataRowState.Deleted;
		Delete(MetaViewPreferenceId);
	}
	public static void Delete(int MetaViewPreferenceId) {
		DataHelper.Delete("mcweb_MetaViewPreference", "MetaViewPreferenceId", SqlDbType.Int, MetaViewPreferenceId);
	}
}
}
