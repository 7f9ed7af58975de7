/*
 * Exposes one meta class from the Business Foundation meta model as an object model, and maps meta
 * field data types to .NET type names. A caller sets ConnectionString and MetaClass first, because
 * the CreateObjectModel override reads both. That override opens a new DataContext and looks up
 * the class by name. GetNetTypeByMetaField is static and independent of that state. It returns a
 * type name as a string and wraps value types in Nullable<...> when the field is nullable.
 */
using System;
using Mediachase.CodeGen;
using Mediachase.BusinessFoundation.Data;
using Mediachase.BusinessFoundation.Data.Business; 
using Mediachase.BusinessFoundation.Data.Meta;
using Mediachase.BusinessFoundation.Data.Meta.Management;

namespace Mediachase.BusinessFoundation.ObjectModel
{
    public class EntityObject : BaseObjectModel
    {
        /// <summary>
        /// Both fields start as empty strings rather than null, so the getters never return null
        /// unless a caller assigns null.
        /// </summary>
        private string _connectionString = string.Empty;
        private string _metaClass = string.Empty;

        public EntityObject()
        {
        }

        public string MetaClass
        {
            get { return _metaClass; }
            set { _metaClass = value; }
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
            // Assigning DataContext.Current replaces whatever context was current before, so any
            // later code that reads DataContext.Current uses this connection.
            DataContext.Current = new DataContext(ConnectionString);
            return DataContext.Current.MetaModel.MetaClasses[MetaClass];
        }

        /// <summary>
        /// Returns a name string, not a Type. Nullable value types come out in C# generic syntax.
        /// For example, a nullable Boolean field gives "Nullable&lt;System.Boolean&gt;" and a
        /// non-nullable one gives "System.Boolean".
        /// </summary>
        public static string GetNetTypeByMetaField(MetaField field)
        {
            string retType;
            switch (field.GetMetaType().McDataType)
            {
                // Image fields map to an array of MetaObject and skip the IsNullable check.
                case McDataType.Image:
                    retType = typeof(MetaObject[]).FullName;
                    break;
                case McDataType.Boolean:
                    retType = typeof(bool).FullName;
                    if (field.IsNullable)
                        retType = String.Format("Nullable<{0}>", retType);
                    break;
                case McDataType.Char:
                    retType = typeof(string).FullName;
                    break;
                case McDataType.Currency:
                    retType = typeof(decimal).FullName;
                    if (field.IsNullable)
                        retType = String.Format("Nullable<{0}>", retType);
                    break;
                case McDataType.DateTime:
                    retType = typeof(DateTime).FullName;
                    if (field.IsNullable)
                        retType = String.Format("Nullable<{0}>", retType);
                    break;
                case McDataType.Float:
                    retType = typeof(double).FullName;
                    if (field.IsNullable)
                        retType = String.Format("Nullable<{0}>", retType);
                    break;
                case McDataType.Integer:
                    // multivalue
                    if (field.Attributes.ContainsKey("MultiValue"))
                    {
                        retType = typeof(int[]).FullName;
                    }
                    else
                    {
                        retType = typeof(int).FullName;
                        if (field.IsNullable)
                            retType = String.Format("Nullable<{0}>", retType);
                    }
                    break;
                // File, Char, String, Variant, Metalink, MetaObject and MultiReference all skip
                // the IsNullable check and return the bare type name.
                case McDataType.File:
                    retType = typeof(FileInfo).FullName;
                    break;
                case McDataType.Unique:
                    retType = typeof(Guid).FullName;
                    if (field.IsNullable)
                        retType = String.Format("Nullable<{0}>", retType);
                    break;
                case McDataType.Variant:
                    retType = typeof(string).FullName;
                    break;
                case McDataType.StrictInteger:
                    retType = typeof(int).FullName;
                    if (field.IsNullable)
                        retType = String.Format("Nullable<{0}>", retType);
                    break;
                case McDataType.Reference:
                    retType = typeof(PrimaryKeyId).FullName;
                    if (field.IsNullable)
                        retType = String.Format("Nullable<{0}>", retType);
                    break;
                case McDataType.String:
                    retType = typeof(string).FullName;
                    break;
                case McDataType.Metalink:
                    retType = typeof(MetaLink).FullName;
                    break;
                case McDataType.MetaObject:
                    retType = typeof(MetaObject).FullName;
                    break;
                case McDataType.MultiReference:
                    retType = typeof(MultiReferenceObject).FullName;
                    break;
                // Any data type not listed above falls back to "System.Object".
                default:
                    retType = typeof(object).FullName;
                    break;
            }
            return retType;
        }
    }
}
