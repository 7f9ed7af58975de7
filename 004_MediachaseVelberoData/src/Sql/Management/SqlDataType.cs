using System;

namespace Mediachase.Velbero.Data.Sql.Management
{
	/// <summary>
	/// SQL data types.
	/// </summary>
	public enum SqlDataType : short
	{
		/// <summary>
		/// sql_variant.
		/// </summary>
		SqlVariant = -150,
		/// <summary>
		/// uniqueidentifier.
		/// </summary>
		UniqueIdentifier = -11,
		/// <summary>
		/// ntext.
		/// </summary>
		NText = -10,
		/// <summary>
		/// nvarchar.
		/// </summary>
		NVarchar = -9,
		/// <summary>
		/// nchar.
		/// </summary>
		NChar = -8,
		/// <summary>
		/// bit.
		/// </summary>
		Bit = -7,
		/// <summary>
		/// tinyint.
		/// </summary>
		TinyInt = -6,
		/// <summary>
		/// bigint.
		/// </summary>
		BigInt = -5,
		/// <summary>
		/// image.
		/// </summary>
		Image = -4,
		/// <summary>
		/// varbinary.
		/// </summary>
		Varbinary = -3,
		/// <summary>
		/// binary.
		/// </summary>
		Binary = -2,
		/// <summary>
		/// timestamp.
		/// </summary>
		Timestamp = -2,
		/// <summary>
		/// text.
		/// </summary>
		Text = -1,
		/// <summary>
		/// char.
		/// </summary>
		Char = 1,
		/// <summary>
		/// numeric.
		/// </summary>
		Numeric = 2,
		/// <summary>
		/// decimal.
		/// </summary>
		Decimal = 3,
		/// <summary>
		/// int.
		/// </summary>
		Int = 4,
		/// <summary>
		/// smallint.
		/// </summary>
		SmallInt = 5,
		/// <summary>
		/// float.
		/// </summary>
		Float = 6,
		/// <summary>
		/// real.
		/// </summary>
		Real = 7,
		/// <summary>
		/// datetime.
		/// </summary>
		Datetime = 9,
		/// <summary>
		/// varchar.
		/// </summary>
		Varchar = 12
	}
}
