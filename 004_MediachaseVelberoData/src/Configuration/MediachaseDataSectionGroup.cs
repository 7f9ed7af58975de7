using System.Configuration;

namespace Mediachase.Velbero.Data.Configuration
{
	/// <summary>
	/// Represents the mediachase-data section group.
	/// </summary>
	public class MediachaseDataSectionGroup : ConfigurationSectionGroup
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="MediachaseDataSectionGroup"/> class.
		/// </summary>
		public MediachaseDataSectionGroup()
		{
		}

		/// <summary>
		/// Gets the meta class manager.
		/// </summary>
		/// <value>The meta class manager.</value>
		[ConfigurationProperty("metaClassManager")]
		public Meta.Management.Configuration.MetaClassManagerSection MetaClassManager
		{
			// The sections are read by name from the group's Sections collection, so each name
			// must match the name the section is registered under in the configuration file.
			get { return ((Mediachase.Velbero.Data.Meta.Management.Configuration.MetaClassManagerSection)(Sections["metaClassManager"])); }
		}

		/// <summary>
		/// Gets the meta object activator.
		/// </summary>
		/// <value>The meta object activator.</value>
		[ConfigurationProperty("metaObjectActivator")]
		public Meta.Configuration.MetaObjectSection MetaObject
		{
			// The property is declared as "metaObjectActivator" but reads the section registered
			// as "metaObject"; the configuration file must use the name read here.
			get { return ((Mediachase.Velbero.Data.Meta.Configuration.MetaObjectSection)(Sections["metaObject"])); }
		}
		
		/// <summary>
		/// Gets the business object.
		/// </summary>
		/// <value>The business object.</value>
		[ConfigurationProperty("businessObject")]
		public Meta.Configuration.BusinessObjectSection BusinessObject
		{
			get { return ((Mediachase.Velbero.Data.Meta.Configuration.BusinessObjectSection)(Sections["businessObject"])); }
		}

	}
}
