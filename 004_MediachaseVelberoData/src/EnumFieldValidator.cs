using System.Collections.Generic;
using Mediachase.Velbero.Data.Meta;
using Mediachase.Velbero.Data.Meta.Management;

namespace Mediachase.Velbero.Data
{
	/// <summary>
	/// Provides validation opportunity for <see cref="MetaEnum"/> fields.
	/// </summary>
	public class EnumFieldValidator : BaseFieldValidator
	{
		string _enumType;
		bool _allowNull = true;
		bool _isMultivalue = false;

		#region constructors
		/// <summary>
		/// Initializes a new instance of the <see cref="EnumFieldValidator"/> class.
		/// </summary>
		public EnumFieldValidator()
		{ }
		#endregion

		#region public properties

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

		/// <summary>
		/// Gets or sets the name of enum type.
		/// </summary>
		/// <value>The name of the enum type.</value>
		public string EnumTypeName
		{
			get
			{
				return _enumType;
			}
			set
			{
				_enumType = value;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="MetaEnum"/> field is multivalue.
		/// </summary>
		/// <value><c>true</c> if this field is multivalue; otherwise, <c>false</c>.</value>
		public bool IsMultivalue
		{
			get
			{
				return _isMultivalue;
			}
			set
			{
				_isMultivalue = value;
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
			// With AllowNull true, both null and an empty multivalue array count as valid.
			object value = base.GetValue();
			if (value == null && !AllowNull)
			{
				ErrorMessage = string.Format("The '{0}' field doesn't allow null.", FieldName);
				return false;
			}
			else if (value == null)
				return true;

			List<object> enumValues = new List<object>();
			if (IsMultivalue)
			{
				// The exact type is compared, so other IList types such as List<int> are rejected.
				if (value.GetType() != typeof(int[]) && value.GetType() != typeof(string[]))
				{
					ErrorMessage = string.Format("Wrong type '{1}'. '{0}' field expects int[] or string[].", FieldName, value.GetType());
					return false;
				}

				System.Collections.IList list = value as System.Collections.IList;
				if (list.Count == 0 && !AllowNull)
				{
					ErrorMessage = string.Format("The '{0}' field doesn't allow empty collection.", FieldName);
					return false;
				}
				
				foreach (object obj in list)
					enumValues.Add(obj);
			}
			else
			{
				if (value.GetType() != typeof(int) && value.GetType() != typeof(string))
				{
					ErrorMessage = string.Format("Wrong type '{1}'. '{0}' field expects int or string.", FieldName, value.GetType());
					return false;
				}

				enumValues.Add(value);
			}

			// EnumTypeName must be set and DataContext.Current must be non-null, or this lookup
			// throws.
			MetaFieldType type = DataContext.Current.MetaModel.RegisteredTypes[EnumTypeName];
			MetaEnumItem[] items = Meta.Management.MetaEnum.GetItems(type);

			foreach (object obj in enumValues)
			{
				bool contains = false;
				foreach (MetaEnumItem item in items)
					if (obj.GetType() == typeof(string))
					{
						if ((string)obj == item.Name)
						{
							contains = true;
							break;
						}
					}
					else
					{
						if ((int)obj == item.Handle)
						{
							contains = true;
							break;
						}
					}
				
				if (!contains)
				{
					ErrorMessage = string.Format("Field '{0}' has a wrong enum id '{1}'.", FieldName, obj);
					return false;
				}
			}
			return true;
		}
	}
}
