/*
 * Maps rows of the mcmd_MetaFieldMap table to objects and back; each row links a named map to a
 * source meta class id and a destination meta class id. List reads records through DataHelper into
 * Load, the setters mark edits in _state, and Update inserts or updates according to that state,
 * taking the new key from the insert. There is no constructor that loads by key, so a single map
 * is found through List with a filter.
 */
namespace Mediachase.Velbero.Data.Meta.Management.SqlSerialization
{
	using System;
	using System.Data;
	using System.Data.SqlClient;
	using System.Collections;

	using Mediachase.Velbero.Data.Sql;

	/// <summary>
	/// Row object for the mcmd_MetaFieldMap table. A new row is Added, a loaded row is Unchanged,
	/// and any setter moves an Unchanged row to Modified.
	/// </summary>
	public class mcmd_MetaFieldMapRow
	{
		private int _MetaFieldMapId;
		private System.String _Name;
		private int _SrcMetaClassId;
		private int _DestMetaClassId;
		private System.String _XSReferences;
		private System.String _XSElements;

		/// <summary>
		/// Rows read by List keep this value, because Load sets Unchanged again; only the
		/// parameterless constructor switches the state to Added.
		/// </summary>
		private DataRowState _state = DataRowState.Unchanged;

		public mcmd_MetaFieldMapRow()
		{
			// A new row is inserted on its first Update.
			_state = DataRowState.Added;
		}

		/// <summary>
		/// Reads the record the reader is currently on; List advances the reader before each call.
		/// </summary>
		private mcmd_MetaFieldMapRow(IDataReader reader)
		{
			Load(reader);
		}

		/// <summary>
		/// Sets Unchanged before reading, so a row returned by List has no pending write.
		/// </summary>
		protected virtual void Load(IDataReader reader)
		{
			this._state = DataRowState.Unchanged;
			this._MetaFieldMapId = (System.Int32) SqlHelper.DBNull2Null(reader["MetaFieldMapId"]);
			this._Name = (System.String) SqlHelper.DBNull2Null(reader["Name"]);
			this._SrcMetaClassId = (System.Int32) SqlHelper.DBNull2Null(reader["SrcMetaClassId"]);
			this._DestMetaClassId = (System.Int32) SqlHelper.DBNull2Null(reader["DestMetaClassId"]);
			this._XSReferences = (System.String) SqlHelper.DBNull2Null(reader["XSReferences"]);
			this._XSElements = (System.String) SqlHelper.DBNull2Null(reader["XSElements"]);
		}

		/// <summary>
		/// Never null: it is 0 until a new row's first Update. This is the only public way to read
		/// MetaFieldMapId.
		/// </summary>
		public virtual System.Nullable<Int32> PrimaryKeyId
		{
			get { return _MetaFieldMapId; }
		}

		public virtual System.String Name
		{
			get { return _Name; }
			set
			{
				_Name = value;

				// Only Unchanged moves to Modified; an Added row stays Added, so it is still
				// inserted on its first Update.
				if (_state == DataRowState.Unchanged)
				{
					_state = DataRowState.Modified;
				}
			}
		}

		/// <summary>
		/// Takes any int; nothing in this class looks the id up in mcmd_MetaClass.
		/// </summary>
		public virtual System.Int32 SrcMetaClassId
		{
			get { return _SrcMetaClassId; }
			set
			{
				_SrcMetaClassId = value;

				if (_state == DataRowState.Unchanged)
				{
					_state = DataRowState.Modified;
				}
			}
		}

		public virtual System.Int32 DestMetaClassId
		{
			get { return _DestMetaClassId; }
			set
			{
				_DestMetaClassId = value;

				if (_state == DataRowState.Unchanged)
				{
					_state = DataRowState.Modified;
				}
			}
		}

		public virtual System.String XSReferences
		{
			get { return _XSReferences; }
			set
			{
				_XSReferences = value;

				if (_state == DataRowState.Unchanged)
				{
					_state = DataRowState.Modified;
				}
			}
		}

		public virtual System.String XSElements
		{
			get { return _XSElements; }
			set
			{
				_XSElements = value;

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
		public static mcmd_MetaFieldMapRow[] List(params FilterElement[] filters)
		{
			ArrayList retVal = new ArrayList();

			using (IDataReader reader = DataHelper.List("mcmd_MetaFieldMap", filters))
			{
				while (reader.Read())
				{
					retVal.Add(new mcmd_MetaFieldMapRow(reader));
				}
			}

			// When nothing matches, the result is an empty typed array, not null.
			return (mcmd_MetaFieldMapRow[])retVal.ToArray(typeof(mcmd_MetaFieldMapRow));
		}

		/// <summary>
		/// Saves current object
		/// </summary>
		public virtual void Update()
		{
			// Name allows 50 characters; the XML columns are NText.
			if (_state == DataRowState.Modified)
			{
				// The state stays Modified afterward, so repeated Update calls each send this
				// write.
				DataHelper.Update("mcmd_MetaFieldMap"
					, new SqlParameter[] {
						SqlHelper.SqlParameter("@MetaFieldMapId", SqlDbType.Int, _MetaFieldMapId),
						SqlHelper.SqlParameter("@Name", SqlDbType.NVarChar, 50, _Name),
						SqlHelper.SqlParameter("@SrcMetaClassId", SqlDbType.Int, _SrcMetaClassId),
						SqlHelper.SqlParameter("@DestMetaClassId", SqlDbType.Int, _DestMetaClassId),
						SqlHelper.SqlParameter("@XSReferences", SqlDbType.NText, _XSReferences),
						SqlHelper.SqlParameter("@XSElements", SqlDbType.NText, _XSElements)
						}
				);
			}
			else if (_state == DataRowState.Added)
			{
				// The current key, 0 for a new row, is sent as @MetaFieldMapId; the value Insert
				// returns for the MetaFieldMapId column replaces it.
				this._MetaFieldMapId = (System.Int32)DataHelper.Insert("mcmd_MetaFieldMap", "MetaFieldMapId"
					, new SqlParameter[] {
						SqlHelper.SqlParameter("@MetaFieldMapId", SqlDbType.Int, _MetaFieldMapId),
						SqlHelper.SqlParameter("@Name", SqlDbType.NVarChar, 50, _Name),
						SqlHelper.SqlParameter("@SrcMetaClassId", SqlDbType.Int, _SrcMetaClassId),
						SqlHelper.SqlParameter("@DestMetaClassId", SqlDbType.Int, _DestMetaClassId),
						SqlHelper.SqlParameter("@XSReferences", SqlDbType.NText, _XSReferences),
						SqlHelper.SqlParameter("@XSElements", SqlDbType.NText, _XSElements)
						}
				);
				// The row now exists, so a second Update writes an update instead of a second insert.
				_state = DataRowState.Unchanged;
			}
		}

		/// <summary>
		/// Deletes by key only; a loaded object with that key is not changed.
		/// </summary>
		public static void Delete(System.Int32 MetaFieldMapId)
		{
			DataHelper.Delete("mcmd_MetaFieldMap", "MetaFieldMapId", MetaFieldMapId);
		}
#endregion
	}
}
