namespace Mediachase.Velbero.Data.Sql.Management
{
	/// <summary>
	/// Represents the type of SQL table.
	/// </summary>
	public enum TableType
	{
		/// <summary>
		/// System table.
		/// </summary>
		SystemTable = 1,
		/// <summary>
		/// Table.
		/// </summary>
		Table = 2,
		/// <summary>
		/// View.
		/// </summary>
		View = 3
	}
}
