namespace Mediachase.Velbero.Data.Meta
{
	/// <summary>
	/// Represents an object that is able to track if it has been changed.
	/// </summary>
	public interface IChangeTracking
	{
		/// <summary>
		/// Gets a value indicating whether this instance is changed.
		/// </summary>
		/// <value><c>true</c> if this instance is changed; otherwise, <c>false</c>.</value>
		bool IsChanged { get;}

		/// <summary>
		/// Accepts the changes.
		/// </summary>
		void AcceptChanges();
	}
}
