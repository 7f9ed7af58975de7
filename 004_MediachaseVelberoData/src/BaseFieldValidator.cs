using System;
using Mediachase.Velbero.Data.Meta;

namespace Mediachase.Velbero.Data
{
	/// <summary>
	/// Base of the validators that check the value of one field of the object to validate.
	/// </summary>
	public abstract class BaseFieldValidator : IFieldValidator
	{
		#region Vars
		string _fieldName = string.Empty;
		object _objectToValidate = null;
		string _errorMessage = string.Empty;
		bool _isValid = true;
		#endregion

		#region Constructors
		/// <summary>
		/// Initializes a new instance of the <see cref="BaseFieldValidator"/> class.
		/// </summary>
		protected BaseFieldValidator()
		{
		}
		#endregion

		#region Properties
		/// <summary>
		/// Gets or sets the name of the field.
		/// </summary>
		public string FieldName
		{
			get { return _fieldName; }
			set { _fieldName = value; }
		}

		/// <summary>
		/// Gets or sets the object to validate.
		/// </summary>
		public object ObjectToValidate
		{
			get { return _objectToValidate; }
			set { _objectToValidate = value; }
		}

		/// <summary>
		/// Gets or sets the error message.
		/// </summary>
		public string ErrorMessage
		{
			get { return _errorMessage; }
			set { _errorMessage = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether the last validation passed.
		/// </summary>
		public bool IsValid
		{
			get { return _isValid; }
			set { _isValid = value; }
		}
		#endregion

		#region Methods
		/// <summary>
		/// Validates the field value and sets <see cref="IsValid"/>.
		/// </summary>
		public void Validate()
		{
			this.IsValid = EvaluateIsValid();
		}

		/// <summary>
		/// When overridden in a derived class, this method contains the logic to perform validation.
		/// </summary>
		/// <returns>true if the value is valid, false otherwise</returns>
		protected abstract bool EvaluateIsValid();

		/// <summary>
		/// Gets the value of the field from the meta object to validate.
		/// </summary>
		protected object GetValue()
		{
			return ((MetaObject)this.ObjectToValidate).Properties[this.FieldName].Value;
		}
		#endregion
	}
}
