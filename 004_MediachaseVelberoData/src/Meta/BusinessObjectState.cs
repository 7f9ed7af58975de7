namespace Mediachase.Velbero.Data.Meta
{
	/// <summary>
	/// The values are powers of two, so a state can also be tested as a single bit.
	/// </summary>
	public enum BusinessObjectState
	{
		/// <summary>
		/// BusinessObject was not changed. It was either loaded and not modified or just saved.
		/// </summary>
		Unchanged = 2,
		/// <summary>
		/// BusinessObject was created. Exists in memory only.
		/// </summary>
		Created = 4,
		/// <summary>
		/// BusinessObject was deleted. Is marked for deletion on Save().
		/// </summary>
		Deleted = 8,
		/// <summary>
		/// BusinessObject was loaded from database and then modified. Has unsaved data.
		/// </summary>
		Modified = 16
	}

}
