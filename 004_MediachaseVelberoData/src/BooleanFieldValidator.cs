namespace Mediachase.Velbero.Data
{
	/// <summary>
	/// Validates that a field value is a boolean.
	/// </summary>
	public class BooleanFieldValidator : BaseFieldValidator
	{
		#region Vars
		bool _allowNull = true;
		#endregion
		#region Constructors
		/// <summary>
		/// Initializes a new instance of the <see cref="BooleanFieldValidator"/> class.
		/// </summary>
		public BooleanFieldValidator()
		{
		}
		#endregion
		#region Properties
		/// <summary>
		/// Gets or sets a value indicating whether [allow null].
		/// </summary>
		/// <value><c>true</c> if [allow null]; otherwise, <c>false</c>.</value>
		public bool AllowNull
		{
			get { return _allowNull; }
			set { _allowNull = value; }
		}
		#endregion
		#region Methods
		/// <summary>
		/// Evaluates the is valid.
		/// </summary>
		/// <returns>true if the validation is valid, false otherwise</returns>
		protected override bool EvaluateIsValid()
		{
			object value = base.GetValue();

			// A null value fails only when AllowNull is false. Otherwise null is accepted before
			// the type check.
			if (value == null && !AllowNull)
			{
				ErrorMessage = string.Format("The '{0}' field doesn't allow null.", FieldName);
				return false;
			}

			if (value == null)
				return true;

			// Requires the exact type bool. Other types, including strings like "true" and
			// integers, are rejected.
			if (!(value.GetType() == typeof(bool)))
			{
				ErrorMessage = string.Format("Wrong type '{1}'. '{0}' field expects boolean.", FieldName, value.GetType());
				return false;
			}

			return true;
		}
		#endregion


	}
}
