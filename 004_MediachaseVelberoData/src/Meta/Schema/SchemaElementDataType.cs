namespace Mediachase.Velbero.Data.Meta.Schema
{
	/// <summary>
	/// Represents the value type of the schema element.
	/// </summary>
	public enum SchemaElementDataType
	{
		/// <summary>
		/// Text value.
		/// </summary>
		Text,
		/// <summary>
		/// XML value.
		/// </summary>
		Xml
	}
}
