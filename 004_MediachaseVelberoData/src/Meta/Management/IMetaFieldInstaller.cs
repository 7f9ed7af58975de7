namespace Mediachase.Velbero.Data.Meta.Management
{
	/// <summary>
	/// Represents the interface of the class that is used to assign data sources and validators of field types.
	/// </summary>
	public interface IMetaFieldInstaller
	{
		/// <summary>
		/// Assigns the data source.
		/// </summary>
		/// <param name="field">The field.</param>
		void AssignDataSource(MetaField field);

		/// <summary>
		/// Assigns the validators.
		/// </summary>
		/// <param name="field">The field.</param>
		void AssignValidators(MetaField field);

		/// <summary>
		/// Updates the data source.
		/// </summary>
		/// <param name="field">The field.</param>
		void UpdateDataSource(MetaField field);

		/// <summary>
		/// Updates the validators.
		/// </summary>
		/// <param name="field">The field.</param>
		void UpdateValidators(MetaField field);

		/// <summary>
		/// Removes the data source.
		/// </summary>
		/// <param name="field">The field.</param>
		void RemoveDataSource(MetaClass owner, MetaField field);

		/// <summary>
		/// Removes the validators.
		/// </summary>
		/// <param name="field">The field.</param>
		void RemoveValidators(MetaClass owner, MetaField field);
	}
}
