using System.Configuration;
using System.Web.Configuration;
using System.Web;

namespace Mediachase.Velbero.Data.Meta.Management.Configuration
{
	/// <summary>
	/// The property collection is empty, so the section declares no attributes or child elements.
	/// </summary>
	public class MetaClassManagerSection : ConfigurationSection
	{
		private static ConfigurationPropertyCollection _properties;
		/// <summary>
		/// One static collection is shared by every instance of the section.
		/// </summary>
		static MetaClassManagerSection()
		{
			_properties = new ConfigurationPropertyCollection();
		}

		public MetaClassManagerSection()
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
	}
}
