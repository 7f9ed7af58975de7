/*
 * Maps rows of the mcmd_MetaView table to objects and back. A view row holds its meta class id, an
 * optional card class name and NText columns with attributes, filters, sorts and available fields.
 * List reads records through DataHelper into Load, the setters mark edits in _state, and Update
 * picks an insert or an update from that state. The key returned by the insert is what
 * PrimaryKeyId reports after a new row is saved.
 */
namespace Mediachase.Velbero.Data.Meta.Management.SqlSerialization
{
	using System;
	using System.Data;
	using System.Data.SqlClient;
	using System.Collections;

	using Mediachase.Velbero.Data.Sql;

	/// <summary>
	/// Row object for the mcmd_MetaView table. A new row is Added, a loaded row is Unchanged, and
	/// any setter moves an Unchanged row to Modified.
	/// </summary>
	public class mcmd_MetaViewRow
	{
		private int _MetaViewId;
		private int _MetaClassId;
		private System.String _Name;
		private System.String _Card;
		private System.String _FriendlyName;
		private System.String _XSAttributes;
		private System.String _XSFilters;
		private System.String _XSSorts;
		private System.String _XSAvailableFields;

		/// <summary>
		/// Rows read by List keep this value, since Load sets Unchanged again; the parameterless
		/// constructor switches the state to Added.
		/// </summary>
		private DataRowState _state = DataRowState.Unchanged;

		public mcmd_MetaViewRow()
		{
			// A new row is inserted on its first Update.
			_state = DataRowState.Added;
		}

		/// <summary>
		/// Reads the record the reader is on; List advances the reader before each call.
		/// </summary>
		private mcmd_MetaViewRow(IDataReader reader)
		{
			Load(reader);
		}

		/// <summary>
		/// Setting Unchanged first means a row returned by List has no pending write until a setter
		/// runs.
		/// </summary>
		protected virtual void Load(IDataReader reader)
		{
			this._state = DataRowState.Unchanged;
			this._MetaViewId = (System.Int32) SqlHelper.DBNull2Null(reader["MetaViewId"]);
			this._MetaClassId = (System.Int32) SqlHelper.DBNull2Null(reader["MetaClassId"]);
			this._Name = (System.String) SqlHelper.DBNull2Null(reader["Name"]);
			this._Card = (System.String) SqlHelper.DBNull2Null(reader["Card"]);
			this._FriendlyName = (System.String) SqlHelper.DBNull2Null(reader["FriendlyName"]);
			this._XSAttributes = (System.String) SqlHelper.DBNull2Null(reader["XSAttributes"]);
			this._XSFilters = (System.String) SqlHelper.DBNull2Null(reader["XSFilters"]);
			this._XSSorts = (System.String) SqlHelper.DBNull2Null(reader["XSSorts"]);
			this._XSAvailableFields = (System.String) SqlHelper.DBNull2Null(reader["XSAvailableFields"]);
		}

		/// <summary>
		/// Never null: it is 0 until a new row's first Update stores the key that the insert
		/// returns. There is no separate MetaViewId property.
		/// </summary>
		public virtual System.Nullable<Int32> PrimaryKeyId
		{
			get { return _MetaViewId; }
		}

		/// <summary>
		/// Unlike MetaClassRow's key, this class id is settable; the new id is written on the next
		/// Update.
		/// </summary>
		public virtual System.Int32 MetaClassId
		{
			get { return _MetaClassId; }
			set
			{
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
			// Any assignment counts as an edit, even of the same value. An Added row stays Added,
			// so its first Update still inserts.
			set
			{
				_Name = value;

				if (_state == DataRowState.Unchanged)
				{
					_state = DataRowState.Modified;
				}
			}
		}

		/// <summary>
		/// Name of the card class the view also shows fields of; an empty string means none.
		/// </summary>
		public virtual System.String Card
		{
			get { return _Card; }
			// The value is stored as given; the setter does not check it against any class name.
			set
			{
				_Card = value;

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

		public virtual System.String XSFilters
		{
			get { return _XSFilters; }
			set
			{
				_XSFilters = value;

				if (_state == DataRowState.Unchanged)
				{
					_state = DataRowState.Modified;
				}
			}
		}

		public virtual System.String XSSorts
		{
			get { return _XSSorts; }
			set
			{
				_XSSorts = value;

				if (_state == DataRowState.Unchanged)
				{
					_state = DataRowState.Modified;
				}
			}
		}

		public virtual System.String XSAvailableFields
		{
			get { return _XSAvailableFields; }
			set
			{
				_XSAvailableFields = value;

				if (_state == DataRowState.Unchanged)
				{
					_state = DataRowState.Modified;
				}
			}
		}

#region Methods

		/// <summary>
		/// Retrieves records from table matching the given filters
		/// </summary>
		public static mcmd_MetaViewRow[] List(params FilterElement[] filters)
		{
			// ArrayList with ToArray(typeof(...)) gives a typed array; when nothing matches, the
			// result is an empty array, not null.
			ArrayList retVal = new ArrayList();

			using (IDataReader reader = DataHelper.List("mcmd_MetaView", filters))
			{
				while (reader.Read())
				{
					retVal.Add(new mcmd_MetaViewRow(reader));
				}
			}

			return (mcmd_MetaViewRow[])retVal.ToArray(typeof(mcmd_MetaViewRow));
		}

		/// <summary>
		/// Saves current object
		/// </summary>
		public virtual void Update()
		{
			// Name and Card allow 50 characters, FriendlyName 255; the XML columns are NText.
			if (_state == DataRowState.Modified)
			{
				// The state stays Modified after this write, so every later Update sends the same
				// update again.
				DataHelper.Update("mcmd_MetaView"
					, new SqlParameter[] {
						SqlHelper.SqlParameter("@MetaViewId", SqlDbType.Int, _MetaViewId),
						SqlHelper.SqlParameter("@MetaClassId", SqlDbType.Int, _MetaClassId),
						SqlHelper.SqlParameter("@Name", SqlDbType.NVarChar, 50, _Name),
						SqlHelper.SqlParameter("@Card", SqlDbType.NVarChar, 50, _Card),
						SqlHelper.SqlParameter("@FriendlyName", SqlDbType.NVarChar, 255, _FriendlyName),
						SqlHelper.SqlParameter("@XSAttributes", SqlDbType.NText, _XSAttributes),
						SqlHelper.SqlParameter("@XSFilters", SqlDbType.NText, _XSFilters),
						SqlHelper.SqlParameter("@XSSorts", SqlDbType.NText, _XSSorts),
						SqlHelper.SqlParameter("@XSAvailableFields", SqlDbType.NText, _XSAvailableFields)
						}
				);
			}
			else if (_state == DataRowState.Added)
			{
				// @MetaViewId is sent with the current value, 0 for a new row; the value Insert
				// returns for the MetaViewId column becomes the key, for example 0 before the call
				// and 42 after it.
				this._MetaViewId = (System.Int32)DataHelper.Insert("mcmd_MetaView", "MetaViewId"
					, new SqlParameter[] {
						SqlHelper.SqlParameter("@MetaViewId", SqlDbType.Int, _MetaViewId),
						SqlHelper.SqlParameter("@MetaClassId", SqlDbType.Int, _MetaClassId),
						SqlHelper.SqlParameter("@Name", SqlDbType.NVarChar, 50, _Name),
						SqlHelper.SqlParameter("@Card", SqlDbType.NVarChar, 50, _Card),
						SqlHelper.SqlParameter("@FriendlyName", SqlDbType.NVarChar, 255, _FriendlyName),
						SqlHelper.SqlParameter("@XSAttributes", SqlDbType.NText, _XSAttributes),
						SqlHelper.SqlParameter("@XSFilters", SqlDbType.NText, _XSFilters),
						SqlHelper.SqlParameter("@XSSorts", SqlDbType.NText, _XSSorts),
						SqlHelper.SqlParameter("@XSAvailableFields", SqlDbType.NText, _XSAvailableFields)
						}
				);
				// The row now exists, so a second Update writes an update instead of a second insert.
				_state = DataRowState.Unchanged;
			}
		}

		/// <summary>
		/// Deletes by key only; an object already loaded with that key keeps its values and its
		/// state.
		/// </summary>
		public static void Delete(System.Int32 MetaViewId)
		{
			DataHelper.Delete("mcmd_MetaView", "MetaViewId", MetaViewId);
		}
#endregion
	}
}
