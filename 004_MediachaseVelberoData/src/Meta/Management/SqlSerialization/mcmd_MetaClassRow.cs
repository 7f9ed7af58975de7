/*
 * Maps rows of the mcmd_MetaClass table to objects and back. The constructors and List read
 * records through DataHelper into Load, the setters record edits in _state, and Update chooses an
 * insert or an update from that state. The insert returns the key, so PrimaryKeyId and MetaClassId
 * give the stored id only after a new row's first Update. Delete needs only a key, not a loaded
 * object.
 */
namespace Mediachase.Velbero.Data.Meta.Management.SqlSerialization
{
	using System;
	using System.Data;
	using System.Data.SqlClient;
	using System.Collections;

	using Mediachase.Velbero.Data.Sql;

	/// <summary>
	/// Row object for the mcmd_MetaClass table. A new row is Added, a loaded row is Unchanged, and
	/// any setter moves an Unchanged row to Modified.
	/// </summary>
	public class mcmd_MetaClassRow
	{
		private int _MetaClassId;
		private System.String _Name;
		private System.String _FriendlyName;
		private System.String _PluralName;
		private System.String _TitleFieldName;
		private System.String _XSAttributes;
		private System.String _XSValidators;

		/// <summary>
		/// Rows built from a reader keep this value, and Load sets it again anyway; only the
		/// parameterless constructor replaces it with Added.
		/// </summary>
		private DataRowState _state = DataRowState.Unchanged;

		public mcmd_MetaClassRow()
		{
			// A new row is inserted on its first Update.
			_state = DataRowState.Added;
		}

		/// <summary>
		/// An unknown MetaClassId throws instead of returning an empty object.
		/// </summary>
		public mcmd_MetaClassRow(System.Int32 MetaClassId)
		{
			// Selects by the key column; the using block closes the reader whether Load returns,
			// Load throws, or the not-found exception is thrown.
			using (IDataReader reader = DataHelper.Select("mcmd_MetaClass", "MetaClassId", MetaClassId))
			{
				// Only the first record is read; any further matching records are ignored.
				if (reader.Read())
				{
					Load(reader);
				}
				else
					throw new Exception(string.Format("Record with {0}.{1}={2} not found", "mcmd_MetaClass", "MetaClassId", MetaClassId));
			}
		}

		/// <summary>
		/// List calls this while the reader is on a record; it reads that record and never advances
		/// the reader.
		/// </summary>
		private mcmd_MetaClassRow(IDataReader reader)
		{
			Load(reader);
		}

		/// <summary>
		/// Resets the state to Unchanged first, so loading over an edited object drops its Modified
		/// mark; an override can read more columns from the same record.
		/// </summary>
		protected virtual void Load(IDataReader reader)
		{
			this._state = DataRowState.Unchanged;
			this._MetaClassId = (System.Int32) SqlHelper.DBNull2Null(reader["MetaClassId"]);
			this._Name = (System.String) SqlHelper.DBNull2Null(reader["Name"]);
			this._FriendlyName = (System.String) SqlHelper.DBNull2Null(reader["FriendlyName"]);
			this._PluralName = (System.String) SqlHelper.DBNull2Null(reader["PluralName"]);
			this._TitleFieldName = (System.String) SqlHelper.DBNull2Null(reader["TitleFieldName"]);
			this._XSAttributes = (System.String) SqlHelper.DBNull2Null(reader["XSAttributes"]);
			this._XSValidators = (System.String) SqlHelper.DBNull2Null(reader["XSValidators"]);
		}

		/// <summary>
		/// Wraps the int key, so the value is never null: a row made with the parameterless
		/// constructor reports 0 until Update stores the key that the insert returns.
		/// </summary>
		public virtual System.Nullable<Int32> PrimaryKeyId
		{
			get { return _MetaClassId; }
		}

		public virtual System.Int32 MetaClassId
		{
			get { return _MetaClassId; }
		}

		public virtual System.String Name
		{
			get { return _Name; }
			// Any assignment counts as an edit, even of the same value. An Added row stays Added,
			// so its first Update still inserts, and a Modified row stays Modified.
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

		public virtual System.String PluralName
		{
			get { return _PluralName; }
			set
			{
				_PluralName = value;

				if (_state == DataRowState.Unchanged)
				{
					_state = DataRowState.Modified;
				}
			}
		}

		public virtual System.String TitleFieldName
		{
			get { return _TitleFieldName; }
			set
			{
				_TitleFieldName = value;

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

		public virtual System.String XSValidators
		{
			get { return _XSValidators; }
			set
			{
				_XSValidators = value;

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
		public static mcmd_MetaClassRow[] List(params FilterElement[] filters)
		{
			// ArrayList with ToArray(typeof(...)) gives a typed array; when no record matches, the
			// result is an empty array, not null.
			ArrayList retVal = new ArrayList();

			using (IDataReader reader = DataHelper.List("mcmd_MetaClass", filters))
			{
				while (reader.Read())
				{
					retVal.Add(new mcmd_MetaClassRow(reader));
				}
			}

			return (mcmd_MetaClassRow[])retVal.ToArray(typeof(mcmd_MetaClassRow));
		}

		/// <summary>
		/// Saves current object
		/// </summary>
		public virtual void Update()
		{
			// Name and TitleFieldName allow 50 characters, FriendlyName and PluralName 255; the
			// XML columns are NText.
			if (_state == DataRowState.Modified)
			{
				// The state stays Modified after this write, so each later Update call writes the
				// row again.
				DataHelper.Update("mcmd_MetaClass"
					, new SqlParameter[] {
						SqlHelper.SqlParameter("@MetaClassId", SqlDbType.Int, _MetaClassId),
						SqlHelper.SqlParameter("@Name", SqlDbType.NVarChar, 50, _Name),
						SqlHelper.SqlParameter("@FriendlyName", SqlDbType.NVarChar, 255, _FriendlyName),
						SqlHelper.SqlParameter("@PluralName", SqlDbType.NVarChar, 255, _PluralName),
						SqlHelper.SqlParameter("@TitleFieldName", SqlDbType.NVarChar, 50, _TitleFieldName),
						SqlHelper.SqlParameter("@XSAttributes", SqlDbType.NText, _XSAttributes),
						SqlHelper.SqlParameter("@XSValidators", SqlDbType.NText, _XSValidators)
						}
				);
			}
			else if (_state == DataRowState.Added)
			{
				// @MetaClassId is sent with the current field value, which is 0 for a new row. The
				// value DataHelper.Insert returns for the MetaClassId column becomes the key, for
				// example 0 before the call and 17 after it.
				this._MetaClassId = (System.Int32)DataHelper.Insert("mcmd_MetaClass", "MetaClassId"
					, new SqlParameter[] {
						SqlHelper.SqlParameter("@MetaClassId", SqlDbType.Int, _MetaClassId),
						SqlHelper.SqlParameter("@Name", SqlDbType.NVarChar, 50, _Name),
						SqlHelper.SqlParameter("@FriendlyName", SqlDbType.NVarChar, 255, _FriendlyName),
						SqlHelper.SqlParameter("@PluralName", SqlDbType.NVarChar, 255, _PluralName),
						SqlHelper.SqlParameter("@TitleFieldName", SqlDbType.NVarChar, 50, _TitleFieldName),
						SqlHelper.SqlParameter("@XSAttributes", SqlDbType.NText, _XSAttributes),
						SqlHelper.SqlParameter("@XSValidators", SqlDbType.NText, _XSValidators)
						}
				);
				// The row now exists, so a second Update writes an update instead of a second insert.
				_state = DataRowState.Unchanged;
			}
		}

		/// <summary>
		/// Works on the key alone, so an object already loaded with that key keeps its values and
		/// its state.
		/// </summary>
		public static void Delete(System.Int32 MetaClassId)
		{
			DataHelper.Delete("mcmd_MetaClass", "MetaClassId", MetaClassId);
		}
#endregion
	}
}
