namespace Mediachase.Velbero.Data.Meta.Management
{
	/// <summary>
	/// Represents the types of meta field data sources.
	/// </summary>
	public enum MetaFieldDataSourceType
	{
		/// <summary>
		/// Not set.
		/// </summary>
		NotSet,
		/// <summary>
		/// SQL table.
		/// </summary>
		Table,
		/// <summary>
		/// Meta reference.
		/// </summary>
		Reference,
		/// <summary>
		/// Data provider.
		/// </summary>
		DataProvider,
		/// <summary>
		/// Back reference.
		/// </summary>
		BackReference,
		/// <summary>
		/// Expression.
		/// </summary>
		Expression
	}
}
