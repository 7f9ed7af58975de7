using System;
using System.Configuration;

namespace Mediachase.Velbero.Data.Meta.Configuration
{
	/// <summary>
	/// MetaClass -> MetaObject instance type mapping element
	/// </summary>
	public class MetaObjectInstanceElement : ConfigurationElement
	{
		#region Static properties

		/// <summary>
		/// metaClass is the collection key, so each meta class can map to at most one type.
		/// </summary>
		private static readonly ConfigurationProperty _propMetaClass =
			new ConfigurationProperty("metaClass", typeof(string), "", ConfigurationPropertyOptions.IsRequired | ConfigurationPropertyOptions.IsKey);
		/// <summary>
		/// When no type is given, the base MetaObject class is used.
		/// </summary>
		private static readonly ConfigurationProperty _propType =
			new ConfigurationProperty("type", typeof(string), "Mediachase.Velbero.Data.Meta.MetaObject, Mediachase.Velbero.Data", ConfigurationPropertyOptions.IsRequired);

		private static ConfigurationPropertyCollection _properties;

		#endregion

		/// <summary>
		/// Initializes the <see cref="MetaObjectInstanceElement"/> class.
		/// </summary>
		static MetaObjectInstanceElement()
		{
			// Properties are registered once per type, not per instance.
			_properties = new ConfigurationPropertyCollection();
			_properties.Add(_propMetaClass);
			_properties.Add(_propType);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="MetaObjectInstanceElement"/> class.
		/// </summary>
		public MetaObjectInstanceElement()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="MetaObjectInstanceElement"/> class.
		/// </summary>
		/// <param name="MetaClass">The meta class.</param>
		/// <param name="Type">The type.</param>
		public MetaObjectInstanceElement(string MetaClass, string Type)
		{
			this.MetaClass = MetaClass;
			this.Type = Type;
		}

		/// <summary>
		/// Gets or sets the meta class.
		/// </summary>
		/// <value>The meta class.</value>
		[ConfigurationProperty("metaClass", DefaultValue = "", IsKey = true)]
		public string MetaClass
		{
			get { return (string)base[_propMetaClass]; }
			set { base[_propMetaClass] = value; }
		}

		/// <summary>
		/// Gets or sets the type.
		/// </summary>
		/// <value>The type.</value>
		[ConfigurationProperty("type", DefaultValue = "Mediachase.Velbero.Data.Meta.MetaObject, Mediachase.Velbero.Data")]
		public string Type
		{
			get { return (string)base[_propType]; }
			set { base[_propType] = value; }
		}
	}
}
