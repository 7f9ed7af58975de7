namespace Mediachase.Velbero.Data.Meta.Management
{
	/// <summary>
	/// The period type of the Identifier MetaField
	/// </summary>
	public enum MetaIdentifierPeriodType
	{
		/// <summary>
		/// No period.
		/// </summary>
		None = 0,
		/// <summary>
		/// Year period.
		/// </summary>
		Year = 1,
		/// <summary>
		/// Quarter period.
		/// </summary>
		Quarter = 2,
		/// <summary>
		/// Month period.
		/// </summary>
		Month = 3,
		/// <summary>
		/// Day period.
		/// </summary>
		Day = 4
	}
}
