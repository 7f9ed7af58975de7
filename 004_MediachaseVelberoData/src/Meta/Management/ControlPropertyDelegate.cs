namespace Mediachase.Velbero.Data.Meta.Management
{
	/// <summary>
	/// Represents a method that handles a meta object property.
	/// </summary>
	public delegate void ControlPropertyDelegate(MetaObjectProperty property);
}
