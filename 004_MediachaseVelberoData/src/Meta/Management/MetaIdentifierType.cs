namespace Mediachase.Velbero.Data.Meta.Management
{
	/// <summary>
	/// The type of the Identifier MetaField
	/// </summary>
	public enum MetaIdentifierType
	{
		/// <summary>
		/// Global identifier.
		/// </summary>
		Global = 0,
		/// <summary>
		/// Class identifier.
		/// </summary>
		Class = 1,
		/// <summary>
		/// Field identifier.
		/// </summary>
		Field = 2
	}
}
