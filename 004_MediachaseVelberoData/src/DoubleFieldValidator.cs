/*
 * Validates a value from GetValue as a nullable Double within the inclusive range [MinValue,
 * MaxValue], setting ErrorMessage on the first check that fails.
 */
using System;

namespace Mediachase.Velbero.Data
{
	public class DoubleFieldValidator : BaseFieldValidator
	{
		bool _allowNull = true;

		/// <summary>
		/// These defaults span every finite double, so by default only the null and type rules
		/// reject a value.
		/// </summary>
		double _minValue = double.MinValue;
		double _maxValue = double.MaxValue;

		public DoubleFieldValidator()
		{ }

		#region MinValue
		public double MinValue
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
		public double MaxValue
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

			// Null passes unless AllowNull is false.
			if (objValue == null && !AllowNull)
			{
				ErrorMessage = string.Format("The '{0}' field doesn't allow null.", FieldName);
				return false;
			}
			else if (objValue == null)
				return true;

			// Exact type test: a boxed int or float is rejected, not converted.
			if (objValue.GetType() != typeof(Double))
			{
				ErrorMessage = string.Format("Wrong type '{1}'. '{0}' field expects Double.", FieldName, objValue.GetType());
				return false;
			}

			Double val = (Double)objValue;

			// Both bounds are inclusive: with MinValue 0 and MaxValue 10, 10.0 passes and 10.5
			// fails. A NaN fails neither comparison and so passes.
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
