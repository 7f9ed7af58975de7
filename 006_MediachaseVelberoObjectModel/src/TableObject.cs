/*
 * Provides a code-generation object model over a SQL table, plus static helpers that translate
 * SqlDbType values into C# and SQL type names. CreateObjectModel installs a new SqlContext on
 * ConnectionString as SqlContext.Current and returns the table named by Table from that database,
 * so both properties must be set first. The helpers are pure switches: one gives C# type names,
 * three classify a type as primitive, binary or string, and two overloads give SQL type names for
 * SqlDbType and for the library's SqlDataType enum. Values no switch lists fall through to
 * "object" or false.
 */
using System;
using Mediachase.Velbero.Data.Sql;
using System.Data;
namespace Mediachase.Velbero.ObjectModel {
	public class TableObject: Mediachase.CodeGen.BaseObjectModel {
		#region private string _connectionString = string.Empty;
		/// <summary>
		/// Connection string
		/// </summary>
		private string _connectionString = string.Empty;
		#endregion
		#region private string _table = string.Empty;
		/// <summary>
		/// Table
		/// </summary>
		private string _table = string.Empty;
		#endregion
		#region public constructor TableObject()
		/// <summary>
		/// Initializes a new instance of the <see cref="Mediachase.Velbero.ObjectModel.TableObject"/> class.
		/// </summary>
		public TableObject() {
		}
		#endregion
		#region public string Table
		/// <summary>
		/// Gets or sets the table.
		/// </summary>
		/// <value>The table.</value>
		public string Table {
			get { return _table; }
			set { _table = value; }
		}
		#endregion
		#region public string ConnectionString
		/// <summary>
		/// Gets or sets the connection string.
		/// </summary>
		/// <value>The connection string.</value>
		public string ConnectionString {
			get { return _connectionString; }
			set { _connectionString = value; }
		}
		#endregion
		#region protected override object CreateObjectModel()
		/// <summary>
		/// Creates the object model.
		/// </summary>
		/// <returns></returns>
		protected override object CreateObjectModel() {
			// Replaces the shared SqlContext.Current, so later code reading Current uses this
			// connection; the table lookup below depends on it.
			SqlContext.Current = new SqlContext(ConnectionString);

			Mediachase.Velbero.Data.Sql.Management.Table table = SqlContext.Current.Database.Tables[this.Table];

			return table;
		}
		#endregion

		/// <summary>
		/// Returns C# type names as source text; SqlDbType members not in the switch, such as
		/// Money, SmallDateTime or Timestamp, reach the final return and give "object".
		/// </summary>
		public static string GetCSType(SqlDbType type) {
			switch (type) {
				case SqlDbType.BigInt:
					return "long";
				case SqlDbType.Binary:
					return "byte[]";
				case SqlDbType.Bit:
					return "bool";
				case SqlDbType.Char:
					return "string";
				case SqlDbType.DateTime:
					return "DateTime";
				case SqlDbType.Decimal:
					return "decimal";
				case SqlDbType.Float:
					return "double";
				case SqlDbType.Image:
					return "byte[]";
				case SqlDbType.Int:
					return "int";
				case SqlDbType.NChar:
					return "string";
				case SqlDbType.NText:
					return "string";
				case SqlDbType.NVarChar:
					return "string";
				// Real maps to the System type name Single, the 32-bit float, while Float maps to
				// double.
				case SqlDbType.Real:
					return "Single";
				case SqlDbType.SmallInt:
					return "short";
				case SqlDbType.Text:
					return "string";
				case SqlDbType.TinyInt:
					return "byte";
				case SqlDbType.UniqueIdentifier:
					return "Guid";
				case SqlDbType.VarBinary:
					return "byte[]";
				case SqlDbType.VarChar:
					return "string";
				case SqlDbType.Variant:
					return "object";
			}

			// Reached for every SqlDbType value not handled above.
			return "object";
		}

		/// <summary>
		/// True for the fixed-size numeric, bit, date and Guid types. Character, binary and Variant
		/// types return false, and so does any unlisted value, so the explicit false branch and the
		/// final return give the same result.
		/// </summary>
		public static bool IsPrimitive(SqlDbType type) {
			switch (type) {
				case SqlDbType.BigInt:
				case SqlDbType.Bit:
				case SqlDbType.DateTime:
				case SqlDbType.Decimal:
				case SqlDbType.Float:
				case SqlDbType.Int:
				case SqlDbType.Real:
				case SqlDbType.UniqueIdentifier:
				case SqlDbType.SmallInt:
				case SqlDbType.TinyInt:
					return true;

				case SqlDbType.Binary:
				case SqlDbType.Char:
				case SqlDbType.Image:
				case SqlDbType.NChar:
				case SqlDbType.NText:
				case SqlDbType.NVarChar:
				case SqlDbType.Text:
				case SqlDbType.VarBinary:
				case SqlDbType.VarChar:
				case SqlDbType.Variant:
					return false;
			}

			return false;
		}

		/// <summary>
		/// Only Binary and Image return true; VarBinary is not listed and returns false here,
		/// although GetCSType maps it to "byte[]".
		/// </summary>
		public static bool IsBinary(SqlDbType type) {
			switch (type) {
				case SqlDbType.Binary:
				case SqlDbType.Image:
					return true;
			}

			return false;
		}

		/// <summary>
		/// Only Char, NChar, NVarChar and VarChar return true; Text and NText return false here
		/// even though GetCSType maps them to "string".
		/// </summary>
		public static bool IsString(SqlDbType type) {
			switch (type) {
				case SqlDbType.Char:
				case SqlDbType.NChar:
				case SqlDbType.NVarChar:
				case SqlDbType.VarChar:
					return true;
			}

			return false;
		}

		/// <summary>
		/// Mostly returns the enum member's own name; Variant becomes "SqlVariant". Unlisted values
		/// give "object", a C# name rather than a SQL one.
		/// </summary>
		public static string GetSqlType(SqlDbType type) {
			switch (type) {
				case SqlDbType.BigInt:
					return "BigInt";
				case SqlDbType.Binary:
					return "Binary";
				case SqlDbType.Bit:
					return "Bit";
				case SqlDbType.Char:
					return "Char";
				case SqlDbType.DateTime:
					return "DateTime";
				case SqlDbType.Decimal:
					return "Decimal";
				case SqlDbType.Float:
					return "Float";
				case SqlDbType.Image:
					return "Image";
				case SqlDbType.Int:
					return "Int";
				case SqlDbType.NChar:
					return "NChar";
				case SqlDbType.NText:
					return "NText";
				case SqlDbType.NVarChar:
					return "NVarChar";
				case SqlDbType.Real:
					return "Real";
				case SqlDbType.SmallInt:
					return "SmallInt";
				case SqlDbType.Text:
					return "Text";
				case SqlDbType.TinyInt:
					return "TinyInt";
				case SqlDbType.UniqueIdentifier:
					return "UniqueIdentifier";
				case SqlDbType.VarBinary:
					return "VarBinary";
				case SqlDbType.VarChar:
					return "VarChar";
				case SqlDbType.Variant:
					return "SqlVariant";
			}

			return "object";
		}

		/// <summary>
		/// Same mapping for the library's SqlDataType enum. Members spelled differently there
		/// (Datetime, NVarchar, Varbinary, Varchar) come out with the same spelling as the
		/// SqlDbType overload, e.g. Datetime gives "DateTime", so both overloads produce matching
		/// text.
		/// </summary>
		public static string GetSqlType(Mediachase.Velbero.Data.Sql.Management.SqlDataType type) {
			switch (type) {
				case Mediachase.Velbero.Data.Sql.Management.SqlDataType.BigInt:
					return "BigInt";
				case Mediachase.Velbero.Data.Sql.Management.SqlDataType.Binary:
					return "Binary";
				case Mediachase.Velbero.Data.Sql.Management.SqlDataType.Bit:
					return "Bit";
				case Mediachase.Velbero.Data.Sql.Management.SqlDataType.Char:
					return "Char";
				case Mediachase.Velbero.Data.Sql.Management.SqlDataType.Datetime:
					return "DateTime";
				case Mediachase.Velbero.Data.Sql.Management.SqlDataType.Decimal:
					return "Decimal";
				case Mediachase.Velbero.Data.Sql.Management.SqlDataType.Float:
					return "Float";
				case Mediachase.Velbero.Data.Sql.Management.SqlDataType.Image:
					return "Image";
				case Mediachase.Velbero.Data.Sql.Management.SqlDataType.Int:
					return "Int";
				case Mediachase.Velbero.Data.Sql.Management.SqlDataType.NChar:
					return "NChar";
				case Mediachase.Velbero.Data.Sql.Management.SqlDataType.NText:
					return "NText";
				case Mediachase.Velbero.Data.Sql.Management.SqlDataType.NVarchar:
					return "NVarChar";
				case Mediachase.Velbero.Data.Sql.Management.SqlDataType.Real:
					return "Real";
				case Mediachase.Velbero.Data.Sql.Management.SqlDataType.SmallInt:
					return "SmallInt";
				case Mediachase.Velbero.Data.Sql.Management.SqlDataType.Text:
					return "Text";
				case Mediachase.Velbero.Data.Sql.Management.SqlDataType.TinyInt:
					return "TinyInt";
				case Mediachase.Velbero.Data.Sql.Management.SqlDataType.UniqueIdentifier:
					return "UniqueIdentifier";
				case Mediachase.Velbero.Data.Sql.Management.SqlDataType.Varbinary:
					return "VarBinary";
				case Mediachase.Velbero.Data.Sql.Management.SqlDataType.Varchar:
					return "VarChar";
				case Mediachase.Velbero.Data.Sql.Management.SqlDataType.SqlVariant:
					return "SqlVariant";
			}

			// Any SqlDataType member not listed above, like the other overload's fallback, yields
			// "object".
			return "object";
		}

	}
}
