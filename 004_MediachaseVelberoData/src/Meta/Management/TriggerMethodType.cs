using System;

namespace Mediachase.Velbero.Data.Meta.Management
{
	/// <summary>
	/// Represents the method type of <see cref="Trigger"/>.
	/// </summary>
	public enum TriggerMethodType
	{
		/// <summary>
		/// Condition.
		/// </summary>
		Condition = 1,

		/// <summary>
		/// Action.
		/// </summary>
		Action = 2
	}
}
