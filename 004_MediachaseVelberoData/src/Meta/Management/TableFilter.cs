namespace Mediachase.Velbero.Data.Meta.Management
{
	using System;
	using System.Xml.Serialization;
	using System.Collections.Specialized;

	#region class: TableFilter
	/// <summary>
	/// Pairs a Deny or allow style TableFilterType with a list of table-name masks. IsMatch checks
	/// only the masks, so callers apply Type themselves.
	/// </summary>
	[Serializable]
	public class TableFilter
	{
		#region Private vars
		private StringCollection	_tablesMask = new StringCollection();
		private TableFilterType		_type = TableFilterType.Deny;
		#endregion
		#region TableFilter()
		/// <summary>
		/// Initializes a new instance of the <see cref="TableFilter"/> class.
		/// </summary>
		/// <param name="type">The type.</param>
		/// <param name="table">The table.</param>
		public TableFilter(TableFilterType type, string table)
		{
			this._type = type;
			// Masks may be separated by ';' or ',', and empty pieces are dropped, so "A;;B," gives
			// two masks. A null table throws NullReferenceException.
			this._tablesMask.AddRange(table.Split(new char[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries));
		}
		#endregion

		#region Type
		/// <summary>
		/// Gets the type.
		/// </summary>
		/// <value>The type.</value>
		public TableFilterType Type
		{
			get
			{
				return this._type;
			}
		}
		#endregion

		#region Methods
		/// <summary>
		/// Determines whether the specified table name is match.
		/// </summary>
		/// <param name="tableName">Name of the table.</param>
		/// <returns>
		/// 	<c>true</c> if the specified table name is match; otherwise, <c>false</c>.
		/// </returns>
		public bool IsMatch(string tableName)
		{
			// One matching mask is enough. With no masks, IsMatch always returns false.
			foreach (string tableMask in this._tablesMask)
			{
				if (WildcardUtil.PatternMatch(tableName, tableMask))
					return true;
			}
			return false;
		}
		#endregion
	}
	#endregion
}
