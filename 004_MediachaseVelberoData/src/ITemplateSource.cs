namespace Mediachase.Velbero.Data
{
	/// <summary>
	/// Represents an interface used for template values source.
	/// </summary>
	public interface ITemplateSource
	{
		/// <summary>
		/// Gets the value based on the specified key.
		/// </summary>
		/// <param name="key">The key.</param>
		object GetValue(string key);
	}
}
