namespace Mediachase.Velbero.Data.Meta.Management
{
	/// <summary>
	/// Represents the value source type.
	/// </summary>
	public enum ValueSourceType
	{
		/// <summary>
		/// No value source is set.
		/// </summary>
		None = 0,

		/// <summary>
		/// Field source is set.
		/// </summary>
		Field = 1,

		/// <summary>
		/// Function source is set.
		/// </summary>
		Function = 2,

		/// <summary>
		/// Custom source is set.
		/// </summary>
		Custom = 3
	}
}
