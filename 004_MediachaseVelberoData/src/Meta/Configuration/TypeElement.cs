using System;
using System.Configuration;

namespace Mediachase.Velbero.Data.Meta.Configuration
{
	/// <summary>
	/// Configuration entry for one type. Installer and binder are assembly-qualified type names
	/// held as plain strings; nothing here checks that they resolve.
	/// </summary>
	public class TypeElement : ConfigurationElement
	{
		/// <summary>
		/// Name is the required key of the entry, so two entries with the same name clash in the
		/// enclosing collection.
		/// </summary>
		private static readonly ConfigurationProperty _name = new ConfigurationProperty("name", typeof(string), "", ConfigurationPropertyOptions.IsRequired | ConfigurationPropertyOptions.IsKey);
		private static readonly ConfigurationProperty _installer = new ConfigurationProperty("installer", typeof(string), "Mediachase.Velbero.Data.Meta.Management.DefaultMetaFieldInstaller, Mediachase.Velbero.Data", ConfigurationPropertyOptions.None);
		private static readonly ConfigurationProperty _binder = new ConfigurationProperty("binder", typeof(string), "Mediachase.Velbero.Data.Meta.DefaultMetaObjectPropertyBinder, Mediachase.Velbero.Data", ConfigurationPropertyOptions.None);
		private static ConfigurationPropertyCollection _properties;

		/// <summary>
		/// Implementing the property collection in code means the ConfigurationProperty attributes
		/// on the members below are not what defines the schema. Their defaults should be kept in
		/// step with these fields.
		/// </summary>
		static TypeElement()
		{
			_properties = new ConfigurationPropertyCollection();
			_properties.Add(_name);
			_properties.Add(_installer);
			_properties.Add(_binder);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="TypeElement"/> class.
		/// </summary>
		public TypeElement()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="TypeElement"/> class.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <param name="installer">The installer.</param>
		/// <param name="binder">The binder.</param>
		public TypeElement(string name, string installer, string binder)
		{
			// Passing null through the setters is rejected up front, so it never reaches the
			// configuration storage.
			if (name == null)
				throw new ArgumentNullException("name");

			if (installer == null)
				throw new ArgumentNullException("installer");

			if (binder == null)
				throw new ArgumentNullException("binder");

			Name = name;
			Installer = installer;
			Binder = binder;
		}

		/// <summary>
		/// Gets or sets the name.
		/// </summary>
		/// <value>The name.</value>
		[ConfigurationProperty("name", IsKey = true, DefaultValue = "")]
		public string Name
		{
			get { return (string)base[_name]; }
			set { base[_name] = value; }
		}

		/// <summary>
		/// Gets or sets the installer.
		/// </summary>
		/// <value>The installer.</value>
		[ConfigurationProperty("installer", DefaultValue = "Mediachase.Velbero.Data.Meta.Management.DefaultMetaFieldInstaller, Mediachase.Velbero.Data")]
		public string Installer
		{
			get { return (string)base[_installer]; }
			set { base[_installer] = value; }
		}

		/// <summary>
		/// Gets or sets the binder.
		/// </summary>
		/// <value>The binder.</value>
		[ConfigurationProperty("binder", DefaultValue = "Mediachase.Velbero.Data.Meta.DefaultMetaObjectPropertyBinder, Mediachase.Velbero.Data")]
		public string Binder
		{
			get { return (string)base[_binder]; }
			set { base[_binder] = value; }
		}
	}
}
