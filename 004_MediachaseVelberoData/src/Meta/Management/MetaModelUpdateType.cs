namespace Mediachase.Velbero.Data.Meta.Management
{
	/// <summary>
	/// Represents the type of meta model update operation.
	/// </summary>
	public enum MetaModelUpdateType
	{
		/// <summary>
		/// Not set
		/// </summary>
		Empty = 0,

		/// <summary>
		/// Insert operation.
		/// </summary>
		Insert = 1,

		/// <summary>
		/// Update operation.
		/// </summary>
		Update = 2,

		/// <summary>
		/// Delete operation.
		/// </summary>
		Delete = 3
	}
}
