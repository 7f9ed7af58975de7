/*
 * Accepts a field value that is null, when AllowNull (default true) permits it, or a PrimaryKeyId.
 * Otherwise it sets ErrorMessage with the field name and returns false.
 */
namespace Mediachase.Velbero.Data
{
	public class ReferenceFieldValidator : BaseFieldValidator
	{
		private bool _allowNull = true;

		public ReferenceFieldValidator()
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
			// A raw int or Guid id fails this check even though MetaObjectProperty converts such
			// values to PrimaryKeyId.
			if (!(value is PrimaryKeyId))
			{
				ErrorMessage = string.Format("Wrong type '{1}'. '{0}' field expects PrimaryKeyId.", FieldName, value.GetType());
				return false;
			}

			return true;
		}
		#endregion
	}
}
