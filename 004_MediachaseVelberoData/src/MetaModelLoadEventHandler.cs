namespace Mediachase.Velbero.Data
{
	/// <summary>
	/// Represents a method that will handle a meta model load event.
	/// </summary>
	public delegate void MetaModelLoadEventHandler(object sender, MetaModelLoadEventArgs args);

}
