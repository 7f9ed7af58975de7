namespace Mediachase.Velbero.Data.Meta.Schema
{
	/// <summary>
	/// Represents the synchronization command type.
	/// </summary>
	public enum SyncCommandType
	{
		/// <summary>
		/// Not set.
		/// </summary>
		NotSet = 0,

		/// <summary>
		/// Add command.
		/// </summary>
		Add = 1,

		/// <summary>
		/// Update command.
		/// </summary>
		Update = 2,

		/// <summary>
		/// Remove command.
		/// </summary>
		Remove = 3
	}
}
