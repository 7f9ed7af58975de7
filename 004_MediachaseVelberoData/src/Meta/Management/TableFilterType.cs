using System;

namespace Mediachase.Velbero.Data.Meta.Management
{
	/// <summary>
	/// Represents the type of entity: adding to or removing from collection.
	/// </summary>
	[Serializable]
	public enum TableFilterType
	{
		/// <summary>
		/// Removes queried values set.
		/// </summary>
		Deny,

		/// <summary>
		/// Adds queried values set.
		/// </summary>
		Allow
	}
}
