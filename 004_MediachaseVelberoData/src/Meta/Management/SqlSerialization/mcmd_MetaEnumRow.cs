namespace Mediachase.Velbero.Data.Meta.Management.SqlSerialization
{
	using System;
	using System.Data;
	using System.Collections;

	using Mediachase.Velbero.Data.Sql;

	/// <summary>
	/// Row object for the mcmd_MetaEnum table: one item of an enum meta type. Id is the item handle
	/// stored in enum columns, TypeName the enum type it belongs to.
	/// </summary>
	public class mcmd_MetaEnumRow
	{
		private int _Id;
		private System.String _FriendlyName;
		private int _OrderId;

		private mcmd_MetaEnumRow(IDataReader reader)
		{
			Load(reader);
		}

		protected virtual void Load(IDataReader reader)
		{
			this._Id = (System.Int32) SqlHelper.DBNull2Null(reader["Id"]);
			this._FriendlyName = (System.String) SqlHelper.DBNull2Null(reader["FriendlyName"]);
			this._OrderId = (System.Int32) SqlHelper.DBNull2Null(reader["OrderId"]);
		}

		public virtual System.Int32 Id
		{
			get { return _Id; }
		}

		public virtual System.String FriendlyName
		{
			get { return _FriendlyName; }
		}

		public virtual System.Int32 OrderId
		{
			get { return _OrderId; }
		}

#region Methods

		/// <summary>
		/// Retrieves records from table matching the given filters
		/// </summary>
		public static mcmd_MetaEnumRow[] List(params FilterElement[] filters)
		{
			ArrayList retVal = new ArrayList();

			using (IDataReader reader = DataHelper.List("mcmd_MetaEnum", filters))
			{
				while (reader.Read())
				{
					retVal.Add(new mcmd_MetaEnumRow(reader));
				}
			}

			return (mcmd_MetaEnumRow[])retVal.ToArray(typeof(mcmd_MetaEnumRow));
		}

		/// <summary>
		/// Retrieves records from table matching the given filters, ordered by the given sorting
		/// </summary>
		public static mcmd_MetaEnumRow[] List(FilterElementCollection filters, SortingElementCollection sorting)
		{
			ArrayList retVal = new ArrayList();

			using (IDataReader reader = DataHelper.List("mcmd_MetaEnum", filters, sorting))
			{
				while (reader.Read())
				{
					retVal.Add(new mcmd_MetaEnumRow(reader));
				}
			}

			return (mcmd_MetaEnumRow[])retVal.ToArray(typeof(mcmd_MetaEnumRow));
		}

		/// <summary>
		/// Deletes current object.
		/// </summary>
		public virtual void Delete()
		{
			DataHelper.Delete("mcmd_MetaEnum", "Id", _Id);
		}
#endregion
	}
}
