namespace Mediachase.Velbero.Data
{
	using System;
	using System.Data;
	using System.Data.SqlClient;
	using System.Collections;

	using Mediachase.Velbero.Data.Sql;

	/// <summary>
	/// Row object for the mcmd_SelectedEnumValue table: one selected item (Id) of a multivalue enum
	/// field. All items selected in one field value share the Guid Key stored in the field's column.
	/// </summary>
	public class mcmd_SelectedEnumValueRow
	{
		private int _SelectedEnumValueId;
		private System.Guid _Key;
		private System.String _TypeName;
		private int _Id;

		private DataRowState _state = DataRowState.Unchanged;

		public mcmd_SelectedEnumValueRow()
		{
			// A new row is inserted on its first Update.
			_state = DataRowState.Added;
		}

		private mcmd_SelectedEnumValueRow(IDataReader reader)
		{
			Load(reader);
		}

		protected virtual void Load(IDataReader reader)
		{
			this._state = DataRowState.Unchanged;
			this._SelectedEnumValueId = (System.Int32) SqlHelper.DBNull2Null(reader["SelectedEnumValueId"]);
			this._Key = (System.Guid) SqlHelper.DBNull2Null(reader["Key"]);
			this._TypeName = (System.String) SqlHelper.DBNull2Null(reader["TypeName"]);
			this._Id = (System.Int32) SqlHelper.DBNull2Null(reader["Id"]);
		}

		public virtual System.Guid Key
		{
			get { return _Key; }
			set
			{
				_Key = value;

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

		/// <summary>
		/// Handle of the selected enum item (mcmd_MetaEnum.Id).
		/// </summary>
		public virtual System.Int32 Id
		{
			get { return _Id; }
			set
			{
				_Id = value;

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
		public static mcmd_SelectedEnumValueRow[] List(params FilterElement[] filters)
		{
			ArrayList retVal = new ArrayList();

			using (IDataReader reader = DataHelper.List("mcmd_SelectedEnumValue", filters))
			{
				while (reader.Read())
				{
					retVal.Add(new mcmd_SelectedEnumValueRow(reader));
				}
			}

			return (mcmd_SelectedEnumValueRow[])retVal.ToArray(typeof(mcmd_SelectedEnumValueRow));
		}

		/// <summary>
		/// Saves current object
		/// </summary>
		public virtual void Update()
		{
			// TypeName allows 50 characters.
			if (_state == DataRowState.Modified)
			{
				DataHelper.Update("mcmd_SelectedEnumValue"
					, new SqlParameter[] {
						SqlHelper.SqlParameter("@SelectedEnumValueId", SqlDbType.Int, _SelectedEnumValueId),
						SqlHelper.SqlParameter("@Key", SqlDbType.UniqueIdentifier, _Key),
						SqlHelper.SqlParameter("@TypeName", SqlDbType.NVarChar, 50, _TypeName),
						SqlHelper.SqlParameter("@Id", SqlDbType.Int, _Id)
						}
				);
			}
			else if (_state == DataRowState.Added)
			{
				this._SelectedEnumValueId = (System.Int32)DataHelper.Insert("mcmd_SelectedEnumValue", "SelectedEnumValueId"
					, new SqlParameter[] {
						SqlHelper.SqlParameter("@SelectedEnumValueId", SqlDbType.Int, _SelectedEnumValueId),
						SqlHelper.SqlParameter("@Key", SqlDbType.UniqueIdentifier, _Key),
						SqlHelper.SqlParameter("@TypeName", SqlDbType.NVarChar, 50, _TypeName),
						SqlHelper.SqlParameter("@Id", SqlDbType.Int, _Id)
						}
				);
				// The row now exists, so a second Update writes an update instead of a second insert.
				_state = DataRowState.Unchanged;
			}
		}

		/// <summary>
		/// Deletes current object.
		/// </summary>
		public virtual void Delete()
		{
			_state = DataRowState.Deleted;
			DataHelper.Delete("mcmd_SelectedEnumValue", "SelectedEnumValueId", _SelectedEnumValueId);
		}
#endregion
	}
}
