namespace Mediachase.Velbero.Data
{
	/// <summary>
	/// Used to indicate the type of change when using collections which need to know when they change.
	/// </summary>
	public enum CollectionChangeType
	{
		/// <summary>
		/// An item was added to the collection.
		/// </summary>
		Added,
		/// <summary>
		/// An item was removed from the collection.
		/// </summary>
		Removed,
		/// <summary>
		/// An item was replaced in the collection.
		/// </summary>
		Replaced,
		/// <summary>
		/// Collection has been cleared.
		/// </summary>
		Cleared
	}
}
