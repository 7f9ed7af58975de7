using System;
using System.Configuration;
using Mediachase.Velbero.Data.Meta;

namespace Mediachase.Velbero.Core.Configuration
{
    /// <summary>
    /// Configuration entry binding the UI types in its default collection to one meta class.
    /// </summary>
    public class MetaUITypeLocationElement : ConfigurationElement
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MetaUITypeLocationElement"/> class.
        /// </summary>
        public MetaUITypeLocationElement()
        { }

        /// <summary>
        /// Gets or sets the meta class name.
        /// </summary>
        /// <value>The meta class name.</value>
        [ConfigurationProperty("metaClassName", DefaultValue = "*", IsRequired = true, IsKey = true)]
        [StringValidator(MinLength = 1)]
        public string MetaClassName
	    {
            get { return (string)base["metaClassName"]; }
            set 
            {
                base["metaClassName"] = value; 
            }
	    }

        /// <summary>
        /// Child metaUIType elements sit directly under this element, with no wrapper element.
        /// </summary>
        [ConfigurationProperty("", IsDefaultCollection = true)]
        public MetaUITypeElementCollection Types
        {
            get
            {
                return (MetaUITypeElementCollection)base[String.Empty];
            }
        }
    }
}
