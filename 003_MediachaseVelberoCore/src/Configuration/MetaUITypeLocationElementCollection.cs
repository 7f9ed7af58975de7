/*
 * Maps the configuration collection of "location" elements to MetaUITypeLocationElement objects,
 * keyed by each element's MetaClassName, and gives index-based access to them.
 */
using System;
using System.Configuration;

namespace Mediachase.Velbero.Core.Configuration
{
	[System.Configuration.ConfigurationCollection(typeof(MetaUITypeLocationElement), AddItemName = "location")]
    public class MetaUITypeLocationElementCollection : ConfigurationElementCollection
    {
		public MetaUITypeLocationElementCollection()
        {
        }

        protected override ConfigurationElement CreateNewElement()
        {
			return new MetaUITypeLocationElement();
        }

        protected override Object GetElementKey(ConfigurationElement element)
        {
			return ((MetaUITypeLocationElement)element).MetaClassName;
        }

		public MetaUITypeLocationElement this[int index]
        {
			get { return (MetaUITypeLocationElement)BaseGet(index); }
            // Assigning at an index replaces any element already stored there by removing it first
            // and then inserting the new one at that same position.
            set
            {
                if (BaseGet(index) != null)
                {
                    BaseRemoveAt(index);
                }
                BaseAdd(index, value);
            }
        }
    }
}
