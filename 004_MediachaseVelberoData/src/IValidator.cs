namespace Mediachase.Velbero.Data
{
	/// <summary>
	/// Represents an interface used to implement value validators.
	/// </summary>
	public interface IValidator
	{
		/// <summary>
		/// Gets or sets the error message.
		/// </summary>
		/// <value>The error message.</value>
		string ErrorMessage { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether this instance is valid.
		/// </summary>
		/// <value><c>true</c> if this instance is valid; otherwise, <c>false</c>.</value>
		bool IsValid { get; set; }

		/// <summary>
		/// Performs the validation.
		/// </summary>
		void Validate();
	}
}
