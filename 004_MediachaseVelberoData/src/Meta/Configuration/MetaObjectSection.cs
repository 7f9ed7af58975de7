using System;
using System.Configuration;

namespace Mediachase.Velbero.Data.Meta.Configuration
{
	/// <summary>
	/// Reads listing limits, caching and stored procedure settings, and the instance and type
	/// lists, from the configuration file; values that are left out fall back to the defaults
	/// below.
	/// </summary>
	public class MetaObjectSection : ConfigurationSection
	{
		private static ConfigurationPropertyCollection _properties;
		private static readonly ConfigurationProperty _propMaxListObject;
		private static readonly ConfigurationProperty _propUseCache;
		private static readonly ConfigurationProperty _propCacheItemExpiration;
		private static readonly ConfigurationProperty _propUseSpOptimization;
		private static readonly ConfigurationProperty _propSpItemExpiration;
		private static readonly ConfigurationProperty _propMetaObjectInstances;
		private static readonly ConfigurationProperty _propMetaObjectTypes;

		/// <summary>
		/// The static collection returned by Properties is what the configuration system uses, so
		/// each setting needs both its ConfigurationProperty and the matching attribute on its
		/// accessor.
		/// </summary>
		static MetaObjectSection()
		{
			_properties = new ConfigurationPropertyCollection();
			// Both the instances and the types collections are marked as the default collection.
			_propMetaObjectInstances = new ConfigurationProperty("instances", typeof(MetaObjectInstanceElementCollection), null, ConfigurationPropertyOptions.IsDefaultCollection);
			_propMetaObjectTypes = new ConfigurationProperty("types", typeof(TypeElementCollection), null, ConfigurationPropertyOptions.IsDefaultCollection);
			// The default of int.MaxValue leaves list results effectively unlimited unless
			// maxListObject is set.
			_propMaxListObject = new ConfigurationProperty("maxListObject", typeof(int), (int)Int32.MaxValue, ConfigurationPropertyOptions.None);
			_propUseCache = new ConfigurationProperty("useCache", typeof(bool), false, ConfigurationPropertyOptions.None);
			// The default of 30 applies only when useCache is true.
			_propCacheItemExpiration = new ConfigurationProperty("cacheItemExpiration", typeof(int), 30, ConfigurationPropertyOptions.None);
			_propUseSpOptimization = new ConfigurationProperty("useSpOptimization", typeof(bool), false, ConfigurationPropertyOptions.None);
			// The default of 10080 applies only when useSpOptimization is true; 10080 equals 7 ×
			// 24 × 60, one week if the unit is minutes.
			_propSpItemExpiration = new ConfigurationProperty("spItemExpiration", typeof(int), 10080, ConfigurationPropertyOptions.None);
			_properties.Add(_propMetaObjectInstances);
			_properties.Add(_propMetaObjectTypes);
			_properties.Add(_propMaxListObject);
			_properties.Add(_propUseCache);
			_properties.Add(_propCacheItemExpiration);
			_properties.Add(_propUseSpOptimization);
			_properties.Add(_propSpItemExpiration);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="MetaObjectSection"/> class.
		/// </summary>
		public MetaObjectSection()
		{
		}

		/// <summary>
		/// Gets a collection of the configuration element's properties.
		/// </summary>
		/// <returns>A <see cref="T:System.Configuration.ConfigurationPropertyCollection"></see> that contains the configuration element's properties.</returns>
		protected override ConfigurationPropertyCollection Properties
		{
			get { return _properties; }
		}

		/// <summary>
		/// Gets a collection of MetaObject instance definitions.
		/// </summary>
		/// <value>The instances.</value>
		[ConfigurationProperty("instances", IsDefaultCollection = true)]
		public MetaObjectInstanceElementCollection Instances
		{
			get
			{
				return (MetaObjectInstanceElementCollection)base[_propMetaObjectInstances];
			}
		}

		/// <summary>
		/// Gets a collection of Type that represents MetaObject types.
		/// </summary>
		/// <value>The Types.</value>
		[ConfigurationProperty("types", IsDefaultCollection = true)]
		public TypeElementCollection Types
		{
			get
			{
				return (TypeElementCollection)base[_propMetaObjectTypes];
			}
		}

		/// <summary>
		/// Gets or sets the maximum allowed results returned from GetList.
		/// </summary>
		/// <value>The max list object.</value>
		[ConfigurationProperty("maxListObject", DefaultValue = 2147483647)]
		public int MaxListObject
		{
			get { return (int)base[_propMaxListObject]; }
			set { base[_propMaxListObject] = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether MetaObject_Get results will be cached.
		/// </summary>
		/// <value><c>true</c> if [use cache]; otherwise, <c>false</c>.</value>
		[ConfigurationProperty("useCache", DefaultValue = false)]
		public bool UseCache
		{
			get { return (bool)base[_propUseCache]; }
			set { base[_propUseCache] = value; }
		}

		/// <summary>
		/// Gets or sets the time interval while MetaObject_Get results will be cached.
		/// </summary>
		/// <value>The cache item expiration.</value>
		[ConfigurationProperty("cacheItemExpiration", DefaultValue = 30)]
		public int CacheItemExpiration
		{
			get { return (int)base[_propCacheItemExpiration]; }
			set { base[_propCacheItemExpiration] = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether to use stored procedure optimizations.
		/// </summary>
		/// <value><c>true</c> if [use sp optimization]; otherwise, <c>false</c>.</value>
		[ConfigurationProperty("useSpOptimization", DefaultValue = false)]
		public bool UseSpOptimization
		{
			get { return (bool)base[_propUseSpOptimization]; }
			set { base[_propUseSpOptimization] = value; }
		}

		/// <summary>
		/// Gets or sets the time interval while stored procedures will be held in the store.
		/// </summary>
		/// <value>The sp item expiration.</value>
		[ConfigurationProperty("spItemExpiration", DefaultValue = 10080)]
		public int SpItemExpiration
		{
			get { return (int)base[_propSpItemExpiration]; }
			set { base[_propSpItemExpiration] = value; }
		}

	}
}
