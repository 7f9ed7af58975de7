/*
 * Checks that a meta object's field holds a decimal amount. AllowNull decides whether null is
 * accepted, and any other value must be exactly a boxed Decimal, so a boxed Int32 or Double fails
 * even if it would convert.
 */
using System;

namespace Mediachase.Velbero.Data
{
	/// <summary>
	/// Accepts only boxed Decimal values; null passes unless AllowNull is false.
	/// </summary>
	public class CurrencyFieldValidator : BaseFieldValidator
	{
		bool _allowNull = true;

		public CurrencyFieldValidator()
		{ }

		#region AllowNull
		public bool AllowNull
		{
			get
			{
				return _allowNull;
			}
			set
			{
				_allowNull = value;
			}
		}
		#endregion

		protected override bool EvaluateIsValid()
		{
			object objValue = GetValue();

			if (objValue == null && !AllowNull)
			{
				ErrorMessage = string.Format("The '{0}' field doesn't allow null.", FieldName);
				return false;
			}
			else if (objValue == null)
				return true;

			if (objValue.GetType() != typeof(Decimal))
			{
				ErrorMessage = string.Format("Wrong type '{1}'. '{0}' field expects Decimal.", FieldName, objValue.GetType());
				return false;
			}

			return true;
		}
	}
}
