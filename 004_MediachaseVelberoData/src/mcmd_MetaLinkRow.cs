namespace Mediachase.Velbero.Data
{
	using System;
	using System.Data;
	using System.Data.SqlClient;

	using Mediachase.Velbero.Data.Sql;

	/// <summary>
	/// Row object for the mcmd_MetaLink table: the target of a Link field, by meta class name and
	/// object id, with an optional Uid. A new row is Added, a loaded row is Unchanged, and any setter
	/// moves an Unchanged row to Modified.
	/// </summary>
	public class mcmd_MetaLinkRow
	{
		private int _LinkId;
		private System.String _MetaClassName;
		private System.Nullable<Int32> _MetaObjectId;
		private System.String _Uid;

		private DataRowState _state = DataRowState.Unchanged;

		public mcmd_MetaLinkRow()
		{
			// A new row is inserted on its first Update.
			_state = DataRowState.Added;
		}

		/// <summary>
		/// An unknown LinkId throws instead of returning an empty object.
		/// </summary>
		public mcmd_MetaLinkRow(System.Int32 LinkId)
		{
			using (IDataReader reader = DataHelper.Select("mcmd_MetaLink", "LinkId", LinkId))
			{
				if (reader.Read())
				{
					Load(reader);
				}
				else
					throw new Exception(string.Format("Record with {0}.{1}={2} not found", "mcmd_MetaLink", "LinkId", LinkId));
			}
		}

		/// <summary>
		/// Every column but LinkId may be null.
		/// </summary>
		protected virtual void Load(IDataReader reader)
		{
			this._state = DataRowState.Unchanged;
			this._LinkId = (System.Int32) SqlHelper.DBNull2Null(reader["LinkId"]);
			this._MetaClassName = (System.String) SqlHelper.DBNull2Null(reader["MetaClassName"]);
			this._MetaObjectId = (System.Nullable<Int32>) SqlHelper.DBNull2Null(reader["MetaObjectId"]);
			this._Uid = (System.String) SqlHelper.DBNull2Null(reader["Uid"]);
		}

		public virtual System.Int32 LinkId
		{
			get { return _LinkId; }
		}

		public virtual System.String MetaClassName
		{
			get { return _MetaClassName; }
			set
			{
				_MetaClassName = value;

				if (_state == DataRowState.Unchanged)
				{
					_state = DataRowState.Modified;
				}
			}
		}

		public virtual System.Nullable<Int32> MetaObjectId
		{
			get { return _MetaObjectId; }
			set
			{
				_MetaObjectId = value;

				if (_state == DataRowState.Unchanged)
				{
					_state = DataRowState.Modified;
				}
			}
		}

		public virtual System.String Uid
		{
			get { return _Uid; }
			set
			{
				_Uid = value;

				if (_state == DataRowState.Unchanged)
				{
					_state = DataRowState.Modified;
				}
			}
		}

#region Methods

		/// <summary>
		/// Saves current object
		/// </summary>
		public virtual void Update()
		{
			// MetaClassName allows 50 characters, Uid 255.
			if (_state == DataRowState.Modified)
			{
				DataHelper.Update("mcmd_MetaLink"
					, new SqlParameter[] {
						SqlHelper.SqlParameter("@LinkId", SqlDbType.Int, _LinkId),
						SqlHelper.SqlParameter("@MetaClassName", SqlDbType.NVarChar, 50, _MetaClassName),
						SqlHelper.SqlParameter("@MetaObjectId", SqlDbType.Int, _MetaObjectId),
						SqlHelper.SqlParameter("@Uid", SqlDbType.NVarChar, 255, _Uid)
						}
				);
			}
			else if (_state == DataRowState.Added)
			{
				this._LinkId = (System.Int32)DataHelper.Insert("mcmd_MetaLink", "LinkId"
					, new SqlParameter[] {
						SqlHelper.SqlParameter("@LinkId", SqlDbType.Int, _LinkId),
						SqlHelper.SqlParameter("@MetaClassName", SqlDbType.NVarChar, 50, _MetaClassName),
						SqlHelper.SqlParameter("@MetaObjectId", SqlDbType.Int, _MetaObjectId),
						SqlHelper.SqlParameter("@Uid", SqlDbType.NVarChar, 255, _Uid)
						}
				);
				// The row now exists, so a second Update writes an update instead of a second insert.
				_state = DataRowState.Unchanged;
			}
		}

		public static void Delete(System.Int32 LinkId)
		{
			DataHelper.Delete("mcmd_MetaLink", "LinkId", LinkId);
		}
#endregion
	}
}
