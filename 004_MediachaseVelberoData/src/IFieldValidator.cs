namespace Mediachase.Velbero.Data
{
	/// <summary>
	/// Represents an interface used to implement validators that check value of the specified field.
	/// </summary>
	public interface IFieldValidator	: IValidator
	{
		/// <summary>
		/// Gets or sets the name of the field.
		/// </summary>
		/// <value>The name of the field.</value>
		string FieldName { get; set; }

		/// <summary>
		/// Gets or sets the object to validate.
		/// </summary>
		/// <value>The object to validate.</value>
		object ObjectToValidate { get; set; }
	}
}
