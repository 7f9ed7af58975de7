using System;

namespace Mediachase.Velbero.Data
{
	/// <summary>
	/// Represents helper that check value if it's null and null to string.
	/// </summary>
	public static class NullHelper
	{
		#region Constants
		/// <summary>
		/// This is not Guid.Empty. Guid.Empty is not treated as null by IsNull(Guid).
		/// </summary>
		public static readonly Guid NullGuid = new Guid("{00000000-0000-0000-C000-000000000000}");
		#endregion -

		#region Methods
		/// <summary>
		/// Determines whether the specified <see cref="Byte"/> value is null.
		/// </summary>
		/// <param name="value">The value to check.</param>
		/// <returns>
		/// 	<c>true</c> if the specified value is null; otherwise, <c>false</c>.
		/// </returns>
		public static bool IsNull(byte value)
		{
			return (Byte.MinValue == value);
		}

		/// <summary>
		/// Determines whether the specified <see cref="Int16"/> value is null.
		/// </summary>
		/// <param name="value">The value to check.</param>
		/// <returns>
		/// 	<c>true</c> if the specified value is null; otherwise, <c>false</c>.
		/// </returns>
		public static bool IsNull(short value)
		{
			return (Int16.MinValue == value);
		}

		/// <summary>
		/// Determines whether the specified <see cref="Int32"/> value is null.
		/// </summary>
		/// <param name="value">The value to check.</param>
		/// <returns>
		/// 	<c>true</c> if the specified value is null; otherwise, <c>false</c>.
		/// </returns>
		public static bool IsNull(int value)
		{
			return (Int32.MinValue == value);
		}

		/// <summary>
		/// Determines whether the specified <see cref="Int64"/> value is null.
		/// </summary>
		/// <param name="value">The value to check.</param>
		/// <returns>
		/// 	<c>true</c> if the specified value is null; otherwise, <c>false</c>.
		/// </returns>
		public static bool IsNull(long value)
		{
			return (Int64.MinValue == value);
		}

		/// <summary>
		/// Determines whether the specified <see cref="Double"/> value is null.
		/// </summary>
		/// <param name="value">The value to check.</param>
		/// <returns>
		/// 	<c>true</c> if the specified value is null; otherwise, <c>false</c>.
		/// </returns>
		public static bool IsNull(double value)
		{
			// Compares exactly with Double.MinValue. NaN and values that merely round near it do
			// not count as null.
			return (Double.MinValue == value);
		}

		/// <summary>
		/// Determines whether the specified <see cref="Decimal"/> value is null.
		/// </summary>
		/// <param name="value">The value to check.</param>
		/// <returns>
		/// 	<c>true</c> if the specified value is null; otherwise, <c>false</c>.
		/// </returns>
		public static bool IsNull(decimal value)
		{
			return (Decimal.MinValue == value);
		}

		/// <summary>
		/// Determines whether the specified <see cref="Single"/> value is null.
		/// </summary>
		/// <param name="value">The value to check.</param>
		/// <returns>
		/// 	<c>true</c> if the specified value is null; otherwise, <c>false</c>.
		/// </returns>
		public static bool IsNull(float value)
		{
			return (Single.MinValue == value);
		}

		/// <summary>
		/// Determines whether the specified <see cref="DateTime"/> value is null.
		/// </summary>
		/// <param name="value">The value to check.</param>
		/// <returns>
		/// 	<c>true</c> if the specified value is null; otherwise, <c>false</c>.
		/// </returns>
		public static bool IsNull(DateTime value)
		{
			return (DateTime.MinValue == value);
		}

		/// <summary>
		/// Determines whether the specified <see cref="Guid"/> value is null.
		/// </summary>
		/// <param name="value">The value to check.</param>
		/// <returns>
		/// 	<c>true</c> if the specified value is null; otherwise, <c>false</c>.
		/// </returns>
		public static bool IsNull(Guid value)
		{
			return (NullGuid == value);
		}

		/// <summary>
		/// Determines whether the specified <see cref="Object"/> value is null.
		/// </summary>
		/// <param name="value">The value to check.</param>
		/// <returns>
		/// 	<c>true</c> if the specified value is null; otherwise, <c>false</c>.
		/// </returns>
		public static bool IsNull(object value)
		{
			return null == value;
		}

		/// <summary>
		/// Converts a date, numeric or Guid value to its string representation using the specified
		/// format. For null or any other type of value the provided string is returned.
		/// </summary>
		/// <param name="value">The value to convert.</param>
		/// <param name="format">The format to use</param>
		/// <param name="nullText">The text to use as string representation if object is null.</param>
		/// <returns>Equivalent string representation of the given object.</returns>
		public static string ToString(object value, string format, string nullText)
		{
			string output = nullText;
			if (value != null)
			{
				if (value is System.DateTime)
					output = ((System.DateTime)value).ToString(format);
				else if (value is byte)
					output = ((byte)value).ToString(format);
				else if (value is System.SByte)
					output = ((sbyte)value).ToString(format);
				else if (value is System.Int16)
					output = ((System.Int16)value).ToString(format);
				else if (value is System.UInt16)
					output = ((System.UInt16)value).ToString(format);
				else if (value is System.Int32)
					output = ((System.Int32)value).ToString(format);
				else if (value is System.UInt32)
					output = ((System.UInt32)value).ToString(format);
				else if (value is System.Int64)
					output = ((System.Int64)value).ToString(format);
				else if (value is System.UInt64)
					output = ((System.UInt64)value).ToString(format);
				else if (value is System.Single)
					output = ((System.Single)value).ToString(format);
				else if (value is System.Double)
					output = ((System.Double)value).ToString(format);
				else if (value is System.Decimal)
					output = ((System.Decimal)value).ToString(format);
				else if (value is System.Guid)
					output = ((System.Guid)value).ToString(format);
			}

			return output;
		}

		/// <summary>
		/// Converts to equivalent string representation. If the specified object is null, 
		/// it converts to string using provided string.
		/// </summary>
		/// <param name="value">The value to convert.</param>
		/// <param name="nullText">The text to use as string representation if object is null.</param>
		/// <returns>Equivalent string representation of the given object.</returns>
		public static string ToString(object value, string nullText)
		{
			return (value == null) ? nullText : value.ToString();
		}

		#endregion -
	}
}
