using Mediachase.Velbero.Data;
using Mediachase.Velbero.Data.Sql;
using Mediachase.Velbero.Data.Sql.Management;
using System.Collections.Specialized;

namespace Mediachase.Velbero.Data.Meta.Management
{
	/// <summary>
	/// Summary description for MetaModel
	/// </summary>
	public class MetaModel
	{
		MetaModelStorageProvider _provider;

		/// <summary>
		/// Initializes a new instance of the <see cref="MetaModel"/> class.
		/// </summary>
		public MetaModel()
		{
			// The default SQL provider is created and initialized with an empty settings
			// collection, so no configuration is required to use the model.
			Provider = new Mediachase.Velbero.Data.Meta.Management.SqlSerialization.SqlMetaModelStorageProvider();
			Provider.Initialize("McSqlMetaModel", new NameValueCollection());
		}

		/// <summary>
		/// Gets or sets the provider.
		/// </summary>
		/// <value>The provider.</value>
		public MetaModelStorageProvider Provider
		{
			get { return _provider; }
			set { _provider = value; }
		}

		/// <summary>
		/// Gets the registered types.
		/// </summary>
		/// <value>The registered types.</value>
		public MetaFieldType[] RegisteredTypes
		{
			get { return Provider.GetMetaFieldTypes(); }
		}

		/// <summary>
		/// Gets the meta classes.
		/// </summary>
		/// <value>The meta classes.</value>
		public string[] MetaClasses
		{
			get { return Provider.GetMetaClassNames(); }
		}

		/// <summary>
		/// Gets the meta class.
		/// </summary>
		/// <param name="metaClassName">Name of the meta class.</param>
		public MetaClass GetMetaClass(string metaClassName)
		{
			return Provider.GetMetaClass(metaClassName);
		}

		/// <summary>
		/// Gets the meta views.
		/// </summary>
		/// <param name="metaClassName">Name of the meta class.</param>
		public MetaView[] GetMetaViews(string metaClassName)
		{
			return Provider.GetMetaViews(metaClassName);
		}
	}
}
