namespace Mediachase.Velbero.Data.Meta
{
	/// <summary>
	/// Represents an interface that allows to track MetaObject before and after delete/deactivation
	/// </summary>
	public interface IMetaObjectDeleteTracking
	{
		/// <summary>
		/// Gets the primary key id.
		/// </summary>
		/// <value>The primary key id.</value>
		PrimaryKeyId PrimaryKeyId { get;}

		/// <summary>
		/// Gets a value indicating whether this instance is deleted.
		/// </summary>
		/// <value><c>true</c> if this instance is deleted; otherwise, <c>false</c>.</value>
		bool IsDeleted { get;}

	}
}
