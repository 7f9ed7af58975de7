/*
 * Holds MetaObjectInstanceElement entries read from configuration, keyed by MetaClass with
 * case-insensitive matching. It offers typed add, remove, lookup and replace operations on top of
 * ConfigurationElementCollection.
 */
using System;
using System.Configuration;

namespace Mediachase.Velbero.Data.Meta.Configuration
{
    [ConfigurationCollection(typeof(MetaObjectInstanceElement))]
    public class MetaObjectInstanceElementCollection : ConfigurationElementCollection
    {
        private static ConfigurationPropertyCollection _properties;

        /// <summary>
        /// The collection declares no configuration attributes of its own, so this property bag
        /// stays empty.
        /// </summary>
        static MetaObjectInstanceElementCollection()
        {
            // InitializeStaticPropertyBag
            _properties = new ConfigurationPropertyCollection();
        }

        /// <summary>
        /// OrdinalIgnoreCase makes MetaClass keys compare without regard to case, so "Task" and
        /// "task" name the same element.
        /// </summary>
        public MetaObjectInstanceElementCollection()
            : base(StringComparer.OrdinalIgnoreCase)
        {
        }

        public void Add(MetaObjectInstanceElement Item)
        {
            BaseAdd(Item);
        }

        public void Clear()
        {
            BaseClear();
        }

        protected override ConfigurationElement CreateNewElement()
        {
            return new MetaObjectInstanceElement();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            // This key drives removal by name, so elements with the same MetaClass share one key.
            return ((MetaObjectInstanceElement)element).MetaClass;
        }

        public int IndexOf(MetaObjectInstanceElement Item)
        {
            return BaseIndexOf(Item);
        }

        public void Remove(string MetaClassName)
        {
            BaseRemove(MetaClassName);
        }

        public void Remove(MetaObjectInstanceElement Item)
        {
            BaseRemove(Item.MetaClass);
        }

        public void RemoveAt(int index)
        {
            BaseRemoveAt(index);
        }

        public MetaObjectInstanceElement this[int Index]
        {
            get
            {
                return (MetaObjectInstanceElement)BaseGet(Index);
            }
            set
            {
                // The setter replaces by position: it removes any element at Index, then inserts
                // value there, so the count is unchanged when Index already held one.
                if (BaseGet(Index) != null)
                {
                    this.BaseRemoveAt(Index);
                }
                this.BaseAdd(Index, value);
            }
        }

        protected override ConfigurationPropertyCollection Properties
        {
            get { return _properties; }
        }
    }

}
