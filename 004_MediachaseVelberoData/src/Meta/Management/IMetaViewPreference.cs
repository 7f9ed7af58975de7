namespace Mediachase.Velbero.Data.Meta.Management
{
	/// <summary>
	/// Represents the interface of the meta view preference.
	/// </summary>
	public interface IMetaViewPreference
	{
		/// <summary>
		/// Gets the filters.
		/// </summary>
		FilterElementCollection GetFilters();

		/// <summary>
		/// Gets the sorting.
		/// </summary>
		SortingElementCollection GetSorting();

		/// <summary>
		/// Gets the visible fields.
		/// </summary>
		MetaField[] GetVisibleMetaField();
		}
}
