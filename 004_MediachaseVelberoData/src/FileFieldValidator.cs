/*
 * Checks a meta object's field that holds a file. AllowNull decides whether null is accepted, and
 * any other value must be exactly of type FileInfo. When ValidationExpression is not empty, the
 * file's Name must also match it as a regular expression. Each failure sets ErrorMessage before
 * returning false.
 */
using System;
using System.Text.RegularExpressions;
using Mediachase.Velbero.Data.Meta;

namespace Mediachase.Velbero.Data
{
	/// <summary>
	/// Accepts only FileInfo values whose name matches ValidationExpression, when one is set; null
	/// passes unless AllowNull is false.
	/// </summary>
	public class FileFieldValidator : BaseFieldValidator
	{
		bool _allowNull = true;

		string _validationExpression = String.Empty;

		public FileFieldValidator()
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

		#region ValidationExpression
		public string ValidationExpression
		{
			get
			{
				return _validationExpression;
			}
			set
			{
				_validationExpression = value;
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

			if (objValue.GetType() != typeof(FileInfo))
			{
				ErrorMessage = string.Format("Wrong type '{1}'. '{0}' field expects FileInfo.", FieldName, objValue.GetType());
				return false;
			}

			// An empty expression skips this check. Regex.IsMatch finds a match anywhere in the
			// name unless the pattern is anchored, so "\.pdf" accepts "a.pdf.exe" while "\.pdf$"
			// does not.
			if (ValidationExpression != String.Empty && !Regex.IsMatch(((FileInfo)objValue).Name, ValidationExpression))
			{
				ErrorMessage = string.Format("The file name '{1}' of the '{0}' field doesn't match regex pattern '{2}'.", FieldName, ((FileInfo)objValue).Name, ValidationExpression);
				return false;
			}
			return true;
		}
	}
}
