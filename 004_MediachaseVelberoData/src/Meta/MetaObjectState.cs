namespace Mediachase.Velbero.Data.Meta
{
	/// <summary>
	/// Represents possible values of <see cref="MetaObject"/> state.
	/// </summary>
	public enum MetaObjectState
	{
		/// <summary>
		/// <see cref="MetaObject"/> was not changed. It was either loaded and not modified or just saved.
		/// </summary>
		Unchanged = 2,
		/// <summary>
		/// <see cref="MetaObject"/> was created. Exists in memory only.
		/// </summary>
		Created = 4,
		/// <summary>
		/// <see cref="MetaObject"/> was deleted. Is marked for deletion on Save().
		/// </summary>
		Deleted = 8,
		/// <summary>
		/// <see cref="MetaObject"/> was loaded from database and then modified. Has unsaved data.
		/// </summary>
		Modified = 16
	}
}
