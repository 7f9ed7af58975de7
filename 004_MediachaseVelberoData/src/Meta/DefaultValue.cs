using System;
using System.Collections.Generic;
using System.Globalization;
using Mediachase.Velbero.Data.Meta.Management;

namespace Mediachase.Velbero.Data.Meta
{
	/// <summary>
	/// Turns the default value of a meta field, which is written as the SQL default of its column
	/// (for example "getutcdate()", "newid()", "''", "1" or "-1"), into the value a new object
	/// starts with.
	/// </summary>
	public static class DefaultValue
	{
		#region Evaluate
		/// <summary>
		/// Evaluates the default value of the specified field. An empty default gives null.
		/// </summary>
		/// <param name="field">The field.</param>
		/// <returns>The default value converted to the field's type.</returns>
		public static object Evaluate(MetaField field)
		{
			if (field == null)
				throw new ArgumentNullException("field");

			string value = field.DefaultValue;
			if (string.IsNullOrEmpty(value))
				return null;

			switch (field.GetMetaType().McDataType)
			{
				case McDataType.Boolean:
					if (value == "1")
						return true;
					if (value == "0")
						return false;
					return bool.Parse(value);
				case McDataType.Integer:
					return int.Parse(value, CultureInfo.InvariantCulture);
				case McDataType.Double:
					return double.Parse(value, CultureInfo.InvariantCulture);
				case McDataType.Currency:
					return decimal.Parse(value, CultureInfo.InvariantCulture);
				case McDataType.Guid:
					if (string.Compare(value, "newid()", StringComparison.OrdinalIgnoreCase) == 0)
						return Guid.NewGuid();
					return new Guid(value);
				case McDataType.DateTime:
					if (string.Compare(value, "getutcdate()", StringComparison.OrdinalIgnoreCase) == 0)
						return DateTime.UtcNow;
					if (string.Compare(value, "getdate()", StringComparison.OrdinalIgnoreCase) == 0)
						return DateTime.Now;
					return DateTime.Parse(value, CultureInfo.InvariantCulture);
				case McDataType.String:
					// An SQL string literal such as 'text' or N'text' gives its text; quotes doubled
					// inside it stand for one quote.
					if (value.StartsWith("N'"))
						value = value.Substring(1);
					if (value.Length >= 2 && value.StartsWith("'") && value.EndsWith("'"))
						return value.Substring(1, value.Length - 2).Replace("''", "'");
					return value;
				case McDataType.Enum:
					// A multi-value enum holds the selected item handles, written as "1,3".
					if (field.IsMultivalueEnum)
					{
						List<int> handles = new List<int>();
						foreach (string item in value.Split(','))
							handles.Add(int.Parse(item.Trim(), CultureInfo.InvariantCulture));
						return handles.ToArray();
					}
					return int.Parse(value, CultureInfo.InvariantCulture);
				default:
					return value;
			}
		}
		#endregion
	}
}
