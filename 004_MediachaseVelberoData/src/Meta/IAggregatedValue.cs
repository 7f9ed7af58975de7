namespace Mediachase.Velbero.Data.Meta
{
	/// <summary>
	/// Represents the aggregated value key.
	/// </summary>
	public interface IAggregatedValue
	{
		/// <summary>
		/// Gets the value.
		/// </summary>
		object GetValue();

		/// <summary>
		/// Sets the value.
		/// </summary>
		/// <param name="value">The value.</param>
		void SetValue(object value);
	}
}
