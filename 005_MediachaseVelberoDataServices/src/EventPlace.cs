namespace Mediachase.Velbero.Data.Services
{
	/// <summary>
	/// The part of an event group (see <see cref="EventGroup"/>) where an event of a type is shown.
	/// </summary>
	public enum EventPlace
	{
		/// <summary>
		/// Shown in the header of the group.
		/// </summary>
		Header = 0,
		/// <summary>
		/// Shown in the body of the group.
		/// </summary>
		Body = 1,
		/// <summary>
		/// Shown in the footer of the group.
		/// </summary>
		Footer = 2
	}
}
