/*
 * Checks that a field value is either null, when AllowNull (default true) permits it, or exactly a
 * string or MetaIdentifierValue. On failure it stores a formatted ErrorMessage naming the field.
 */
namespace Mediachase.Velbero.Data
{
	public class IdentifierFieldValidator : BaseFieldValidator
	{
		private bool _allowNull = true;

		public IdentifierFieldValidator()
		{
			// do nothing
		}

		#region Public Properties
		public bool AllowNull
		{
			get
			{
				return this._allowNull;
			}
			set
			{
				this._allowNull = value;
			}
		}
		#endregion

		#region EvaluateIsValid
		protected override bool EvaluateIsValid()
		{
			object value = base.GetValue();

			if (value == null && !AllowNull)
			{
				ErrorMessage = string.Format("The '{0}' field doesn't allow null.", FieldName);
				return false;
			}

			if (value == null)
				return true;
			// Exact runtime types are compared, so a subclass of MetaIdentifierValue fails here
			// even though an is test would accept it.
			if (value.GetType() != typeof(string) && value.GetType() != typeof(Meta.MetaIdentifierValue))
			{
				ErrorMessage = string.Format("Wrong type '{1}'. '{0}' field expects string.", FieldName, value.GetType());
				return false;
			}
			return true;
		}
		#endregion
	}
}
