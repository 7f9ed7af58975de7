using System;

namespace Mediachase.Velbero.Data
{
	/// <summary>
	/// Provides validation opportunity for <see cref="DateTime"/> fields.
	/// </summary>
	public class DateTimeFieldValidator : BaseFieldValidator
	{
		#region private fields
		bool _allowNull = true;
		DateTime _minValue = DateTime.MinValue;
		DateTime _maxValue = DateTime.MaxValue;
		#endregion

		#region constructors
		/// <summary>
		/// Initializes a new instance of the <see cref="DateTimeFieldValidator"/> class.
		/// </summary>
		public DateTimeFieldValidator()
		{ }
		#endregion

		#region public properties

		/// <summary>
		/// Gets or sets the min value.
		/// </summary>
		/// <value>The min value.</value>
		public DateTime MinValue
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

		/// <summary>
		/// Gets or sets the max value.
		/// </summary>
		/// <value>The max value.</value>
		public DateTime MaxValue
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

		/// <summary>
		/// Gets or sets a value indicating whether validator allow null values.
		/// </summary>
		/// <value><c>true</c> if allow null; otherwise, <c>false</c>.</value>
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

		/// <summary>
		/// Determines whether this instance is valid.
		/// </summary>
		/// <returns>
		/// 	<c>true</c> if this instance is valid; otherwise, <c>false</c>.
		/// </returns>
		protected override bool EvaluateIsValid()
		{
			// Bounds are inclusive, and the default bounds accept any DateTime.
			object value = base.GetValue();
			if (value == null && !AllowNull)
			{
				ErrorMessage = string.Format("The '{0}' field doesn't allow null.", FieldName);
				return false;
			}
			else if (value == null)
				return true;
			
			// The exact type is compared, so a DateTime? holding a value also passes, because a
			// boxed nullable becomes a DateTime.
			if (value.GetType() != typeof(DateTime))
			{
				ErrorMessage = string.Format("Wrong type '{1}'. '{0}' field expects DateTime.", FieldName, value.GetType());
				return false;
			}

			DateTime dt = (DateTime)value;
			if (dt < MinValue)
			{
				ErrorMessage = string.Format("Specified '{0}' field value {3}  was out of the range of valid values [{1}, {2}].", FieldName, MinValue, MaxValue, dt);
				return false;
			}
			else if (dt > MaxValue)
			{
				ErrorMessage = string.Format("Specified '{0}' field value {3} was out of the range of valid values [{1}, {2}].", FieldName, MinValue, MaxValue, dt);
				return false;
			}
			
			return true;
		}
	}
}
