/*
 * Checks that a meta object's field holds a whole number within configured bounds. AllowNull
 * decides whether null is accepted. Any other value must be exactly a boxed Int32, so a boxed
 * Int64 or Int16 fails. The value is then compared with MinValue and MaxValue, both inclusive.
 */
using System;

namespace Mediachase.Velbero.Data
{
	/// <summary>
	/// Accepts only boxed Int32 values in [MinValue, MaxValue], both bounds included; null passes
	/// unless AllowNull is false.
	/// </summary>
	public class IntegerFieldValidator : BaseFieldValidator
	{
		bool _allowNull = true;

		/// <summary>
		/// The defaults span the whole Int32 range, so with neither bound set any Int32 passes;
		/// with MinValue 1 and MaxValue 10, the values 0 and 11 fail while 1 and 10 pass.
		/// </summary>
		int _minValue = int.MinValue;
		int _maxValue = int.MaxValue;

		public IntegerFieldValidator()
		{ }

		#region MinValue
		public int MinValue
		{
			get
			{
				return _minValue;
			}
			set
			{
				_minValue = value;
			}
		}
		#endregion

		#region MaxValue
		public int MaxValue
		{
			get
			{
				return _maxValue;
			}
			set
			{
				_maxValue = value;
			}
		}
		#endregion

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

			if (objValue.GetType() != typeof(Int32))
			{
				ErrorMessage = string.Format("Wrong type '{1}'. '{0}' field expects Int32.", FieldName, objValue.GetType());
				return false;
			}

			Int32 val = (Int32)objValue;

			// The lower bound is tested first, so a value below MinValue gets this message even
			// when MinValue is set above MaxValue.
			if (val < MinValue)
			{
				ErrorMessage = string.Format("Specified '{0}' field value {3}  was out of the range of valid values [{1}, {2}].", FieldName, MinValue, MaxValue, val);
				return false;
			}

			if (val > MaxValue)
			{
				ErrorMessage = string.Format("Specified '{0}' field value {3} was out of the range of valid values [{1}, {2}].", FieldName, MinValue, MaxValue, val);
				return false;
			}
			return true;
		}
	}
}
