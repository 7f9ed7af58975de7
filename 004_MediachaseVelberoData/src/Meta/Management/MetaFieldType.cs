using System;
using System.Collections;
using System.Configuration;

using Mediachase.Velbero.Data.Meta.Configuration;

namespace Mediachase.Velbero.Data.Meta.Management
{
    /// <summary>
    /// Represents a meta field type of the meta model
    /// </summary>
    [Serializable]
    public class MetaFieldType
    {
        #region static string constants
        /// <summary>
        /// Defines Guid MetaField type
        /// </summary>
        public const string Guid = "Guid";

        /// <summary>
        /// Defines DateTime MetaField type
        /// </summary>
        public const string DateTime = "DateTime";

        /// <summary>
        /// Defines Date MetaField type
        /// </summary>
        public const string Date = "Date";

        /// <summary>
        /// Defines Integer MetaField type
        /// </summary>
        public const string Integer = "Integer";

        /// <summary>
        /// Defines Float MetaField type
        /// </summary>
        public const string Float = "Float";

        /// <summary>
        /// Defines Currency MetaField type
        /// </summary>
        public const string Currency = "Currency";

        /// <summary>
        /// Defines Checkbox Boolean MetaField type
        /// </summary>
        public const string CheckboxBoolean = "CheckboxBoolean";

        /// <summary>
        /// Defines DropDown Boolean MetaField type
        /// </summary>
        public const string DropDownBoolean = "DropDownBoolean";

        /// <summary>
        /// Defines Text MetaField type
        /// </summary>
        public const string Text = "Text";

        /// <summary>
        /// Defines EMail MetaField type
        /// </summary>
        public const string EMail = "EMail";

        /// <summary>
        /// Defines URL MetaField type
        /// </summary>
        public const string Url = "Url";

        /// <summary>
        /// Defines LongText MetaField type
        /// </summary>
        public const string LongText = "LongText";

        /// <summary>
        /// Defines HTML MetaField type
        /// </summary>
        public const string Html = "Html";

        /// <summary>
        /// Defines File MetaField type
        /// </summary>
        public const string File = "File";

        /// <summary>
        /// Defines Image MetaField type
        /// </summary>
        public const string Image = "Image";

        /// <summary>
        /// Defines Reference MetaField type
        /// </summary>
        public const string Reference = "Reference";

        /// <summary>
        /// Defines ReferencedField MetaField type
        /// </summary>
        public const string ReferencedField = "ReferencedField";

        /// <summary>
        /// Defines BackReference MetaField type
        /// </summary>
        public const string BackReference = "BackReference";

        /// <summary>
        /// Defines Card MetaField type
        /// </summary>
        public const string Card = "Card";

        /// <summary>
        /// Defines Link MetaField type
        /// </summary>
        public const string Link = "Link";

        /// <summary>
        /// Defines Aggregation MetaField type
        /// </summary>
        public const string Aggregation = "Aggregation";
        #endregion

        #region
        /// <summary>
        /// Maps a field type name to the binder Type loaded from configuration, or to an empty
        /// string when the configured binder is blank; an empty string means "no binder" and yields
        /// null.
        /// </summary>
        private static Hashtable _binderTypeCache = null;
        /// <summary>
        /// Maps a field type name to the installer Type, or to an empty string when configuration
        /// names no installer; an empty string makes GetInstaller return null.
        /// </summary>
        private static Hashtable _installerTypeCache = null;

        #endregion

        #region Instance variables

        private string _name;
        private string _friendlyName;

        /// <summary>
        /// Underlying storage data type; an Enum value makes the SQL provider load EnumItems for
        /// this type.
        /// </summary>
        private McDataType _mcDataType;

        private AttributeCollection _attributes = new AttributeCollection();
        /// <summary>
        /// Starts as an empty array, so callers can enumerate EnumItems without a null check on
        /// non-enum types.
        /// </summary>
        private MetaEnumItem[] _enumItems = new MetaEnumItem[] {};
        #endregion

        #region Constructors & Destructor
        /// <summary>
        /// Creates and initializes new instance of <see cref="MetaFieldType"/> instance
        /// </summary>
        public MetaFieldType()
        {}

        /// <summary>
        /// Creates and initializes new instance of <see cref="MetaFieldType"/> instance
        /// </summary>
        public MetaFieldType(string name, McDataType dataType)
        {
            this.Name = name;
            McDataType = dataType;
        }

        /// <summary>
        /// Creates and initializes new instance of <see cref="MetaFieldType"/> instance
        /// </summary>
        public MetaFieldType(string name, string friendlyName, McDataType dataType)
        {
            this.Name = name;
            this.FriendlyName = friendlyName;
            McDataType = dataType;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets the unique name of MetaFieldType within MetaModel
        /// </summary>
        /// <value>The name.</value>
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        /// <summary>
        /// Gets the friendly name of MetaFieldType in English
        /// </summary>
        /// <value>The friendly name.</value>
        public string FriendlyName
        {
            get
            {
                // Falls back to Name while no friendly name is set, so the getter returns null
                // only when Name is null too.
                return _friendlyName == null ? Name : _friendlyName;
            }
            set
            {
                _friendlyName = value;
            }
        }

        /// <summary>
        /// Gets the MC data type of MetaFieldType
        /// </summary>
        public McDataType McDataType
        {
            get { return _mcDataType; }
            set { _mcDataType = value; }
        }

        /// <summary>
        /// Gets the collection of attributes for MetaFieldType
        /// </summary>
        public AttributeCollection Attributes
        {
            get { return _attributes; }
        }

        /// <summary>
        /// Gets the list of enum items
        /// </summary>
        public MetaEnumItem[] EnumItems
        {
            get { return _enumItems; }
            set { _enumItems = value; }
        }
        #endregion

        #region Internal use methods
        /// <summary>
        /// Resolves the type through DataContext.Current, so a current data context must exist
        /// before this call.
        /// </summary>
        public static IMetaFieldInstaller GetInstaller(string typeName)
        {
            if (typeName == null)
                throw new ArgumentNullException("typeName");
            return GetInstaller(DataContext.Current.GetMetaFieldType(typeName));
        }

        public static IMetaFieldInstaller GetInstaller(MetaFieldType type)
        {
            if (type == null)
                throw new ArgumentNullException("type");

            // Double-checked initialization: the cache is filled from configuration once per
            // process, and later calls skip the lock.
            if (_installerTypeCache == null)
            {
                lock (typeof(MetaFieldType))
                {
                    if (_installerTypeCache == null)
                    {
                        Hashtable installerCache = new Hashtable();

                        // A missing section leaves the cache empty, so every type then goes
                        // through the attribute or default lookup below.
                        MetaObjectSection section = (MetaObjectSection)ConfigurationManager.GetSection("mediachase.velbero.data/metaObject");

                        if (section != null)
                        {
                            foreach (TypeElement element in section.Types)
                            {
                                // Hashtable.Add throws on a duplicate name, so each type name may
                                // appear only once in the configuration section.
                                if (!string.IsNullOrEmpty(element.Installer))
                                    installerCache.Add(element.Name, AssemblyUtil.LoadType(element.Installer));
                                else
                                    installerCache.Add(element.Name, String.Empty);
                            }
                        }

                        _installerTypeCache = installerCache;
                    }
                }
            }

            object typeObj = _installerTypeCache[type.Name];
            // Not configured: the type's own "_InstallerType" attribute wins, otherwise the
            // default installer is used; the result is cached under the type name.
            if (typeObj == null)
            {
                if (type.Attributes.ContainsKey("_InstallerType"))
                {
                    typeObj = AssemblyUtil.LoadType(type.Attributes.GetValue<string>("_InstallerType"));
                }
                else
                {
                    typeObj = typeof(DefaultMetaFieldInstaller);
                }

                lock (typeof(MetaFieldType))
                {
                    _installerTypeCache[type.Name] = typeObj;
                }
            }

            // An empty-string entry marks a configured type that has no installer.
            if (typeObj is string)
                return null;
			
			// The default installer is built directly rather than through Activator.
			if( typeObj == typeof(DefaultMetaFieldInstaller) )
				return new DefaultMetaFieldInstaller();

            return (IMetaFieldInstaller)Activator.CreateInstance((Type)typeObj);
        }

        /// <summary>
        /// Resolves the type through DataContext.Current, so a current data context must exist
        /// before this call.
        /// </summary>
        public static IMetaObjectPropertyBinder GetObjectPropertyBinder(string typeName)
        {
            if (typeName == null)
                throw new System.ArgumentNullException("typeName");
	
            return GetObjectPropertyBinder(DataContext.Current.GetMetaFieldType(typeName));
        }

        public static IMetaObjectPropertyBinder GetObjectPropertyBinder(MetaFieldType type)
        {
            if (type == null)
                throw new System.ArgumentNullException("type");

            // Double-checked initialization: the cache is filled from configuration once per
            // process, and later calls skip the lock.
            if (_binderTypeCache == null)
            {
                lock (typeof(MetaFieldType))
                {
                    if (_binderTypeCache == null)
                    {
                        Hashtable binderCache = new Hashtable();

                        MetaObjectSection section = (MetaObjectSection)ConfigurationManager.GetSection("mediachase.velbero.data/metaObject");

                        if (section != null)
                        {
                            foreach (TypeElement element in section.Types)
                            {
                                if (!string.IsNullOrEmpty(element.Binder))
                                    binderCache.Add(element.Name, AssemblyUtil.LoadType(element.Binder));
                                else
                                    binderCache.Add(element.Name, String.Empty);
                            }
                        }

                        _binderTypeCache = binderCache;
                    }
                }
            }

            object typeObj = _binderTypeCache[type.Name];
            // An empty-string entry marks a configured type that has no binder.
            if (typeObj is string)
                return null;

            if (typeObj == typeof(DefaultMetaObjectPropertyBinder))
                return new DefaultMetaObjectPropertyBinder();

            if (typeObj is Type)
                return (IMetaObjectPropertyBinder)Activator.CreateInstance((Type)typeObj);

            // Not in the cache: the "_BinderType" attribute wins, otherwise the default binder is
            // used; the result is cached under the type name.
            if (type.Attributes.ContainsKey("_BinderType"))
            {
                typeObj = AssemblyUtil.LoadType(type.Attributes.GetValue<string>("_BinderType"));
            }
            else
            {
                typeObj = typeof(DefaultMetaObjectPropertyBinder);
            }

            lock (typeof(MetaFieldType))
            {
                _binderTypeCache[type.Name] = typeObj;
            }

            return (IMetaObjectPropertyBinder)Activator.CreateInstance((Type)typeObj);
        }

        /// <summary>
        /// Determines whether the specified type is used.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns>
        /// 	<c>true</c> if the specified type is used; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsUsed(MetaFieldType type)
        {
            if (type == null)
                throw new ArgumentNullException("type");

            foreach (MetaClass cls in DataContext.Current.MetaModel.MetaClasses)
            {
                foreach (MetaField field in cls.Fields)
                {
                    // Reference comparison, so it matches only the very instance held by the
                    // model.
                    if (field.GetMetaType() == type)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
        #endregion
    }
}
