namespace Mediachase.Velbero.Data.Meta.Schema
{
	/// <summary>
	/// Represents possible values of the output level of the schema elements.
	/// </summary>
	public enum MetaModelElementOutputLevel
	{
		Public = 1,

		System = 2,

		Hiden = 4,

		/// <summary>
		/// PublicAndSystem equals Public | System, and All combines all three flags to 7.
		/// </summary>
		PublicAndSystem = 3,

		All = Public | System | Hiden
	}
}
