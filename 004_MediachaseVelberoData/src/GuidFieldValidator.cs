using System;

namespace Mediachase.Velbero.Data
{
	/// <summary>
	/// Represents Guid field validator
	/// </summary>
	public class GuidFieldValidator : BaseFieldValidator
	{
		#region AllowNull
		private bool _allowNull = true;
		/// <summary>
		/// Gets or sets a value indicating whether to allow null.
		/// </summary>
		/// <value><c>true</c> if [allow null]; otherwise, <c>false</c>.</value>
		public bool AllowNull
		{
			get { return _allowNull; }
			set { _allowNull = value; }
		}
		#endregion

		#region GuidFieldValidator

		/// <summary>
		/// Initializes a new instance of the <see cref="GuidFieldValidator"/> class.
		/// </summary>
		public GuidFieldValidator() {}

		#endregion

		#region EvaluateIsValid

		/// <summary>
		/// When overridden in a derived class, this method contains the logic to perform validation.
		/// </summary>
		/// <returns></returns>
		protected override bool EvaluateIsValid()
		{
			object val = GetValue();

			// A null value passes only while AllowNull is true.
			if (val == null && !AllowNull)
			{
				ErrorMessage = String.Format("The '{0}' field doesn't allow null.", FieldName);
				return false;
			}
			else if (val == null)
				return true;

			// An exact type check, so a Guid stored as a string fails here.
			if (val.GetType() != typeof(Guid))
			{
				ErrorMessage = String.Format("Wrong type '{1}'. '{0}' field expects Guid.", FieldName, val.GetType());
				return false;
			}

			return true;
		}

		#endregion
	}
}
