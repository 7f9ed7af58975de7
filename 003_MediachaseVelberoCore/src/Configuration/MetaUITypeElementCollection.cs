/*
 * Holds the metaUIType entries of a configuration element. The configuration system fills the
 * empty MetaUITypeElement instances created here, and each entry is keyed by its Name.
 */
using System.Configuration;

namespace Mediachase.Velbero.Core.Configuration
{
    [ConfigurationCollection(typeof(MetaUITypeElement), AddItemName = "metaUIType")]
    public class MetaUITypeElementCollection : ConfigurationElementCollection
    {
        protected override ConfigurationElement CreateNewElement()
        {
            return new MetaUITypeElement();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            // Entries are told apart by Name, not by Id, so two entries with different ids but the
            // same name count as the same key.
            MetaUITypeElement pe = (MetaUITypeElement)element;
            return pe.Name;
        }

        /// <summary>
        /// Индексатор.
        /// </summary>
        public MetaUITypeElement this[int index]
        {
            get
            {
                return (MetaUITypeElement)BaseGet(index);
            }
            set
            {
                // Replacing removes the element at the index first and then inserts the new one at
                // that same index, so the replacement keeps its position.
                if (BaseGet(index) != null)
                {
                    BaseRemoveAt(index);
                }
                BaseAdd(index, value);
            }
        } 
    }
}
