/*
 * Exposes one SQL table as an object model and holds static helpers that describe SqlDbType values
 * for code generation. A caller sets ConnectionString and Table before the CreateObjectModel
 * override runs. That override creates a new SqlContext and looks up the table by name. The static
 * methods need no instance state. Each maps an SqlDbType, or in one overload an SqlDataType, to a
 * C# type name, a SQL type name or a yes/no classification. The lookups line up with each other:
 * IsPrimitive is true for exactly the types that GetCSType turns into value types.
 */
using System;
using Mediachase.CodeGen;
using Mediachase.BusinessFoundation.Data.Sql;
using Mediachase.BusinessFoundation.Data.Sql.Management;
using System.Data;

namespace Mediachase.BusinessFoundation.ObjectModel
{
    public class TableObject : BaseObjectModel
    {
        /// <summary>
        /// Both fields start as empty strings rather than null.
        /// </summary>
        private string _connectionString = string.Empty;
        private string _table = string.Empty;

        public TableObject()
        {
        }

        public string Table
        {
            get { return _table; }
            set { _table = value; }
        }

        public string ConnectionString
        {
            get { return _connectionString; }
            set { _connectionString = value; }
        }


        /// <summary>
        /// When implemented in derived class, creates domain object model obejct.
        /// </summary>
        protected override Object CreateObjectModel()
        {
            // Assigning SqlContext.Current replaces any previously current context, so later code
            // that reads SqlContext.Current sees this connection.
            SqlContext.Current = new SqlContext(ConnectionString);
            return SqlContext.Current.Database.Tables[Table];
        }

        /// <summary>
        /// Returns C# source spelling rather than a Type. Most results are keywords, for example
        /// SmallInt gives "short" and Money gives "decimal". DateTime, Guid and Single are bare
        /// type names, so generated code needs System in scope. Both Variant and any SqlDbType not
        /// listed, such as SmallMoney or Timestamp, give "object".
        /// </summary>
        public static string GetCSType(SqlDbType type)
        {
            switch (type)
            {
                case SqlDbType.BigInt:
                    return "long";
                case SqlDbType.Money:
                    return "decimal";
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
                case SqlDbType.Real:
                    // Real is the one numeric case returned as a framework type name ("Single")
                    // instead of the keyword "float".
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
                default:
                    return "object";
            }
        }

        /// <summary>
        /// True for the numeric types, Bit, DateTime, UniqueIdentifier and Money. Each of these is
        /// one that GetCSType maps to a value type (long, bool, DateTime, decimal, double, int,
        /// Single, Guid, short, byte). False for the string, binary and Variant types and for any
        /// unlisted value, all of which GetCSType maps to string, byte[] or object.
        /// </summary>
        public static bool IsPrimitive(SqlDbType type)
        {
            switch (type)
            {
                case SqlDbType.BigInt:
                    return true;
                case SqlDbType.Binary:
                    return false;
                case SqlDbType.Bit:
                    return true;
                case SqlDbType.Char:
                    return false;
                case SqlDbType.DateTime:
                    return true;
                case SqlDbType.Decimal:
                    return true;
                case SqlDbType.Float:
                    return true;
                case SqlDbType.Image:
                    return false;
                case SqlDbType.Int:
                    return true;
                case SqlDbType.NChar:
                    return false;
                case SqlDbType.NText:
                    return false;
                case SqlDbType.NVarChar:
                    return false;
                case SqlDbType.Real:
                    return true;
                case SqlDbType.UniqueIdentifier:
                    return true;
                case SqlDbType.SmallInt:
                    return true;
                case SqlDbType.Text:
                    return false;
                case SqlDbType.TinyInt:
                    return true;
                case SqlDbType.VarBinary:
                    return false;
                case SqlDbType.VarChar:
                    return false;
                case SqlDbType.Variant:
                    return false;
                case SqlDbType.Money:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Only Binary and Image count. VarBinary, which GetCSType also maps to byte[], falls
        /// through and returns false.
        /// </summary>
        public static bool IsBinary(SqlDbType type)
        {
            switch (type)
            {
                case SqlDbType.Binary:
                    return true;
                case SqlDbType.Image:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// True for Char, NChar, NVarChar and VarChar. NText returns false explicitly, and Text
        /// along with every other type reaches the final return false. So "string" from GetCSType
        /// does not imply true here.
        /// </summary>
        public static bool IsString(SqlDbType type)
        {
            switch (type)
            {
                case SqlDbType.Char:
                    return true;
                case SqlDbType.NChar:
                    return true;
                case SqlDbType.NText:
                    return false;
                case SqlDbType.NVarChar:
                    return true;
                case SqlDbType.VarChar:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Each result matches the enum member name, with two exceptions. Variant becomes
        /// "SqlVariant", and any type not listed, such as SmallMoney, becomes "Variant".
        /// </summary>
        public static string GetSqlType(SqlDbType type)
        {
            switch (type)
            {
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
                case SqlDbType.Money:
                    return "Money";
                default:
                    return "Variant";
            }
        }

        /// <summary>
        /// Same mapping as the SqlDbType overload but for SqlDataType. It has no Money case, and
        /// its fallback is "SqlVariant" rather than "Variant", so an unlisted value and Variant
        /// give the same string.
        /// </summary>
        public static string GetSqlType(SqlDataType type)
        {
            switch (type)
            {
                case SqlDataType.BigInt:
                    return "BigInt";
                case SqlDataType.Binary:
                    return "Binary";
                case SqlDataType.Bit:
                    return "Bit";
                case SqlDataType.Char:
                    return "Char";
                case SqlDataType.DateTime:
                    return "DateTime";
                case SqlDataType.Decimal:
                    return "Decimal";
                case SqlDataType.Float:
                    return "Float";
                case SqlDataType.Image:
                    return "Image";
                case SqlDataType.Int:
                    return "Int";
                case SqlDataType.NChar:
                    return "NChar";
                case SqlDataType.NText:
                    return "NText";
                case SqlDataType.NVarChar:
                    return "NVarChar";
                case SqlDataType.Real:
                    return "Real";
                case SqlDataType.SmallInt:
                    return "SmallInt";
                case SqlDataType.Text:
                    return "Text";
                case SqlDataType.TinyInt:
                    return "TinyInt";
                case SqlDataType.UniqueIdentifier:
                    return "UniqueIdentifier";
                case SqlDataType.VarBinary:
                    return "VarBinary";
                case SqlDataType.VarChar:
                    return "VarChar";
                case SqlDataType.Variant:
                    return "SqlVariant";
                default:
                    return "SqlVariant";
            }
        }
    }
}
