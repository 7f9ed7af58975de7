using System;
using System.Configuration;

namespace Mediachase.Velbero.Data.Meta.Configuration
{
	/// <summary>
	/// Reads the "mediachase.velbero.data/businessObject" section: the business object services
	/// to register and the builder handlers to load.
	/// </summary>
	public class BusinessObjectSection : ConfigurationSection
	{
		private static ConfigurationPropertyCollection _properties;
		private static readonly ConfigurationProperty _propServices;
		private static readonly ConfigurationProperty _propBuilderHandlers;

		static BusinessObjectSection()
		{
			_properties = new ConfigurationPropertyCollection();
			_propServices = new ConfigurationProperty("services", typeof(BusinessObjectServiceElementCollection), null, ConfigurationPropertyOptions.None);
			_propBuilderHandlers = new ConfigurationProperty("builderHandlers", typeof(BuilderHandlerElementCollection), null, ConfigurationPropertyOptions.None);
			_properties.Add(_propServices);
			_properties.Add(_propBuilderHandlers);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="BusinessObjectSection"/> class.
		/// </summary>
		public BusinessObjectSection()
		{
		}

		/// <summary>
		/// Gets a collection of the configuration element's properties.
		/// </summary>
		protected override ConfigurationPropertyCollection Properties
		{
			get { return _properties; }
		}

		/// <summary>
		/// Gets the business object services to register.
		/// </summary>
		/// <value>The services.</value>
		[ConfigurationProperty("services")]
		public BusinessObjectServiceElementCollection Services
		{
			get { return (BusinessObjectServiceElementCollection)base[_propServices]; }
		}

		/// <summary>
		/// Gets the builder handlers that <see cref="BusinessObjectBuilder"/> loads.
		/// </summary>
		/// <value>The builder handlers.</value>
		[ConfigurationProperty("builderHandlers")]
		public BuilderHandlerElementCollection BuilderHandlers
		{
			get { return (BuilderHandlerElementCollection)base[_propBuilderHandlers]; }
		}
	}
}
