using System.Configuration;

namespace Mediachase.Velbero.Core.Configuration
{
    /// <summary>
    /// Configuration section registered as "metaUIManager"; its metaUITypes element holds one
    /// location element per meta class pattern.
    /// </summary>
    public class MetaUIManagerSection : ConfigurationSection
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MetaUIManagerSection"/> class.
        /// </summary>
        public MetaUIManagerSection()
        { }

        /// <summary>
        /// Gets the UI type locations, in configuration order.
        /// </summary>
        /// <value>The meta UI types.</value>
        [ConfigurationProperty("metaUITypes")]
        public MetaUITypeLocationElementCollection MetaUITypes
        {
            get { return (MetaUITypeLocationElementCollection)base["metaUITypes"]; }
        }
    }
}
