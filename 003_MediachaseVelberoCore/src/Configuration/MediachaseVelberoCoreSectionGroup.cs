using System.Configuration;
using System.Data.Sql;

namespace Mediachase.Velbero.Core.Configuration
{
    /// <summary>
    /// Defines VELBERO configuration section group.
    /// </summary>
    public class MediachaseVelberoCoreSectionGroup : ConfigurationSectionGroup
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MediachaseVelberoCoreSectionGroup"/> class.
        /// </summary>
        public MediachaseVelberoCoreSectionGroup()
        { }

        /// <summary>
        /// Gets the <see cref="MetaUIManagerSection"/>.
        /// </summary>
        /// <value>The meta UI manager section.</value>
        [ConfigurationProperty("metaUIManager")]
        public MetaUIManagerSection MetaUIManagerSection
        {
            // Returns the section registered under "metaUIManager" within this group.
            get { return (MetaUIManagerSection)Sections["metaUIManager"]; }
        }     
    }
}
