namespace Mediachase.Velbero.Data.Meta.Configuration
{
	using System;
	using System.Configuration;
	using System.Collections.Specialized;

	/// <summary>
	///	Represents element of service configuration section.
	/// </summary>
	public class BusinessObjectServiceElement : ConfigurationElement
	{
		#region ConfigurationProperty definitions
		/// <summary>
		/// Name configuration property.
		/// </summary>
		private static readonly ConfigurationProperty _propName = new ConfigurationProperty("name",
			typeof(string),
			"",
			ConfigurationPropertyOptions.IsRequired | ConfigurationPropertyOptions.IsKey);

		/// <summary>
		/// InstallerType configuration property.
		/// </summary>
		private static readonly ConfigurationProperty _propInstaller = new ConfigurationProperty("installer",
			typeof(string),
			"",
			ConfigurationPropertyOptions.IsRequired);

		/// <summary>
		/// Type configuration property.
		/// </summary>
		private static readonly ConfigurationProperty _propType = new ConfigurationProperty("type",
			typeof(string),
			"",
			ConfigurationPropertyOptions.None);

		/// <summary>
		/// Activation enum configuration property.
		/// </summary>
		private static readonly ConfigurationProperty _propActivation = new ConfigurationProperty("activation",
			typeof(ServiceActivationType),
			ServiceActivationType.Default,
			ConfigurationPropertyOptions.None);
		#endregion

		/// <summary>
		/// ConfigurationPropertyCollection instance.
		/// </summary>
		private static ConfigurationPropertyCollection _properties;

		/// <summary>
		/// Provides static constructor for the <see cref="BusinessObjectServiceElement"/> class.
		/// </summary>
		static BusinessObjectServiceElement()
		{
			// The property bag is built once per type. Properties not listed here are not handled
			// as declared properties.
			_properties = new ConfigurationPropertyCollection();
			_properties.Add(_propName);
			_properties.Add(_propInstaller);
			_properties.Add(_propType);
			_properties.Add(_propActivation);
		}

		/// <summary>
		/// Modifies the handling of unrecognized attributes encountered while deserializing the configuration element.
		/// </summary>
		/// <param name="name">Name of the unrecognized attribute.</param>
		/// <param name="value">Value of the unrecognized attribute.</param>
		/// <returns>true to indicate that the unrecognized attribute was deserialized successfully; otherwise, false.</returns>
		protected override bool OnDeserializeUnrecognizedAttribute(string name, string value)
		{
			// Any attribute not declared on the element is stored in Parameters instead of causing
			// a configuration error. Repeating a name adds another value under the same key.
			Parameters.Add(name, value);

			return true;
		}

		/// <summary>
		/// NameValueParameter instance.
		/// </summary>
		private NameValueCollection _params = new NameValueCollection();

		/// <summary>
		/// Initializes a new instance of the <see cref="BusinessObjectServiceElement"/> class.
		/// </summary>
		public BusinessObjectServiceElement()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="BusinessObjectServiceElement"/> class.
		/// </summary>
		/// <param name="Name">Name of the installer.</param>
		/// <param name="Installer">Type representing installer.</param>
		/// <param name="Type">Service type.</param>
		/// <param name="activation">Specifies how service will be activated.</param>
		public BusinessObjectServiceElement(string Name, string Installer, string Type, ServiceActivationType activation)
		{
			// The setters write to the same properties that are read from the configuration file.
			this.Name = Name;
			this.Installer = Installer;
			this.Type = Type;
			this.Activation = activation;
		}

		/// <summary>
		/// Gets or sets the name.
		/// </summary>
		/// <value>The name.</value>
		[ConfigurationProperty("name", IsKey = true, DefaultValue = "")]
		public string Name
		{
			get
			{
				return (string)base[_propName];
			}
			set
			{
				base[_propName] = value;
			}
		}

		/// <summary>
		/// Gets or sets the installer.
		/// </summary>
		/// <value>The installer.</value>
		[ConfigurationProperty("installer", DefaultValue = "")]
		public string Installer
		{
			get
			{
				return (string)base[_propInstaller];
			}
			set
			{
				base[_propInstaller] = value;
			}
		}

		/// <summary>
		/// Gets or sets the type.
		/// </summary>
		/// <value>The type.</value>
		[ConfigurationProperty("type", DefaultValue = "")]
		public string Type
		{
			get
			{
				return (string)base[_propType];
			}
			set
			{
				base[_propType] = value;
			}
		}

		/// <summary>
		/// Gets or sets the activation.
		/// </summary>
		/// <value>The activation.</value>
		[ConfigurationProperty("activation", DefaultValue = ServiceActivationType.Default)]
		public ServiceActivationType Activation
		{
			get
			{
				return (ServiceActivationType)base[_propActivation];
			}
			set
			{
				base[_propActivation] = value;
			}
		}

		/// <summary>
		/// Gets the parameters.
		/// </summary>
		/// <value>The parameters.</value>
		public NameValueCollection Parameters
		{
			get
			{
				return _params;
			}
		}
	}
}
