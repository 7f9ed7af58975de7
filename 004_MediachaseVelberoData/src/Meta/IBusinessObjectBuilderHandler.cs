namespace Mediachase.Velbero.Data.Meta
{
	/// <summary>
	/// Represents a public interface of the class that is used to create BusinessObject-derived classes and register them in DataContext.
	/// </summary>
	public interface IBusinessObjectBuilderHandler
	{
		/// <summary>
		/// Initializes this instance.
		/// </summary>
		void Init();
	}
}
