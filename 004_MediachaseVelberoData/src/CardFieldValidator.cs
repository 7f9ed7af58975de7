using System;
using System.Data;

namespace Mediachase.Velbero.Data
{
	/// <summary>
	/// Represents validator that checks if field contains card with name of metaclass
	/// </summary>
	public class CardFieldValidator : BaseFieldValidator
	{
		private bool _allowNull = true;

		public CardFieldValidator()
		{
		}

		/// <summary>
		/// Gets or sets a value indicating whether [allow null].
		/// </summary>
		/// <value>
		///     <c>true</c> if [allow null]; otherwise, <c>false</c>.
		/// </value>
		public bool AllowNull
		{
			get { return _allowNull; }
			set { _allowNull = value; }
		}

		/// <summary>
		/// When implemented in a derived class, controls whether validation passes. 
		/// </summary>
		/// <returns>
		/// true if the value in the input control passes validation; otherwise, false. 
		/// </returns>
		protected override bool EvaluateIsValid()
		{
			object data = base.GetValue();

			// Check null
			if (data == null)
			{
				if (!AllowNull)
				{
					ErrorMessage = String.Format("The '{0}' field doesn't allow null.", FieldName);
					return false;
				}
				else
					return true;
			}

			// Checks for the exact type string. Any other type, including objects that convert to
			// a string, fails validation.
			if (data.GetType() != typeof(string))
			{
				ErrorMessage = String.Format("Wrong type '{1}'. '{0}' field expects string.", FieldName, data.GetType());
				return false;
			}

			// Validate if value is metaclass name
			if (!DataContext.Current.MetaModel.MetaClasses.Contains((string)data) ||
				!DataContext.Current.MetaModel.MetaClasses[(string)data].Attributes.ContainsKey("IsCard"))
			{
				ErrorMessage = String.Format("Value '{0}' is not  card class name.", (string)data);
				return false;
			}

			return true;
		}
	}
}
