namespace Mediachase.Velbero.Data.Meta
{
	/// <summary>
	/// Provides an interface that extends <see cref="IChangeTracking"/> interface and allows to get original values of meta fields
	/// </summary>
	public interface IMetaObjectChangeTracking : IChangeTracking
	{
		/// <summary>
		/// Gets the primary key id.
		/// </summary>
		/// <value>The primary key id.</value>
		int PrimaryKeyId { get;}

		/// <summary>
		/// Gets the changed fields.
		/// </summary>
		string[] GetChangedFields();

		/// <summary>
		/// Determines whether the specified field is changed.
		/// </summary>
		/// <param name="fieldName">Name of the field.</param>
		/// <returns>
		///     <c>true</c> if field is changed; otherwise, <c>false</c>.
		/// </returns>
		bool IsFieldChanged(string fieldName);

		/// <summary>
		/// Gets the original value for the specified field.
		/// </summary>
		/// <param name="fieldName">Name of the field.</param>
		object GetOriginalValue(string fieldName);
	}
}
