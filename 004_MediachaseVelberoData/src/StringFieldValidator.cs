/*
 * Validates a value from GetValue as a nullable string with an optional length limit and an
 * optional regex that must match the whole value, setting ErrorMessage on the first check that
 * fails.
 */
using System;
using System.Text.RegularExpressions;

namespace Mediachase.Velbero.Data
{
	public class StringFieldValidator : BaseFieldValidator
	{
		int _maxLength = int.MaxValue;
		bool _allowNull = true;

		string _regexPattern = String.Empty;

		public StringFieldValidator()
		{ }

		#region MaxLength
		public int MaxLength
		{
			get
			{
				return _maxLength;
			}
			set
			{
				_maxLength = value;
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

		#region RegexPattern
		public string RegexPattern
		{
			get
			{
				return _regexPattern;
			}
			set
			{
				_regexPattern = value;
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

			// Exact type test; values of other types are rejected, not converted.
			if (objValue.GetType() != typeof(String))
			{
				ErrorMessage = string.Format("Wrong type '{1}'. '{0}' field expects string.", FieldName, objValue.GetType());
				return false;
			}

			String value = (String)objValue;

			// A MaxLength of zero or below disables the length check; with MaxLength 5, 'abcdef'
			// fails with length 6.
			if (MaxLength > 0 && value.Length > MaxLength)
			{
				ErrorMessage = string.Format("The field value is too long '{2}'. Max length of the '{0}' field is equal {1}.", FieldName, MaxLength, value.Length);
				return false;
			}

			// An empty pattern skips the regex check.
			if (RegexPattern != String.Empty)
			{
				Match m = Regex.Match(value, RegexPattern);
				// Only a match starting at index 0 and covering the whole string passes: pattern
				// '[a-z]+' accepts 'abc' but rejects 'abc1', whose first match covers only 3 of
				// its 4 characters.
				if (!m.Success || m.Index != 0 || value.Length != m.Length)
				{
					ErrorMessage = string.Format("The property '{0}' value doesn't match regex pattern '{1}'.", FieldName, RegexPattern);
					return false;
				}
			}
			return true;
		}
	}
}
