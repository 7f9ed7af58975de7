namespace Mediachase.Velbero.Data
{
	/// <summary>
	/// Represents the type of <c>SortingElement</c>.
	/// </summary>
	public enum SortingElementType
	{
		/// <summary>
		/// Element: order by field asc.
		/// </summary>
		Asc,
		/// <summary>
		/// Element: order by field desc.
		/// </summary>
		Desc,
	}
}
