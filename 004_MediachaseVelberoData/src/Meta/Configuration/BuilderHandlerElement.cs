/*
 * A configuration element with a string name, which is the key, and a string type. Each is read
 * and written through a static ConfigurationProperty object built once in the static constructor.
 */
using System;
using System.Configuration;

namespace Mediachase.Velbero.Data.Meta.Configuration
{
	public class BuilderHandlerElement : ConfigurationElement
	{
		private static readonly ConfigurationProperty _propName;
		private static readonly ConfigurationProperty _propType;
		private static ConfigurationPropertyCollection _properties;

		static BuilderHandlerElement()
		{
			// Both properties are registered as required with an empty default, and name is also
			// the element's key.
			_propName = new ConfigurationProperty("name", typeof(string), "", ConfigurationPropertyOptions.IsRequired | ConfigurationPropertyOptions.IsKey);
			_propType = new ConfigurationProperty("type", typeof(string), "", ConfigurationPropertyOptions.IsRequired);
			_properties = new ConfigurationPropertyCollection();
			_properties.Add(_propName);
			_properties.Add(_propType);
		}

		public BuilderHandlerElement()
		{
		}

		/// <summary>
		/// The parameter names shadow the properties, so this.Name and this.Type are needed to
		/// reach the properties.
		/// </summary>
		public BuilderHandlerElement(string Name, string Type)
		{
			this.Name = Name;
			this.Type = Type;
		}

		[ConfigurationProperty("name", IsKey = true, DefaultValue = "")]
		public string Name
		{
			get { return (string)base[_propName]; }
			set { base[_propName] = value; }
		}

		[ConfigurationProperty("type", DefaultValue = "")]
		public string Type
		{
			get { return (string)base[_propType]; }
			set { base[_propType] = value; }
		}
	}
}
