using System;
using System.Configuration;
using System.Xml.Serialization;

namespace Mediachase.Velbero.Data.Meta.Configuration
{
	[ConfigurationCollection(typeof(TypeElement))]
	public class TypeElementCollection : ConfigurationElementCollection
	{
		private static ConfigurationPropertyCollection _properties;

		/// <summary>
		/// The collection declares no properties of its own; elements come through the
		/// add/remove/clear map.
		/// </summary>
		static TypeElementCollection()
		{
			_properties = new ConfigurationPropertyCollection();

			// The element uses CollectionType.AddRemoveClearMap, but does not explicitly 
			// define its add, remove, or clear element names. Therefore, the
			// configuration library uses the default element names "add", "remove", and "clear".
		}

		/// <summary>
		/// Keys compare case-insensitively, so names differing only in case collide as duplicates.
		/// </summary>
		public TypeElementCollection() : base(StringComparer.OrdinalIgnoreCase)
		{
		}

		public void Add(TypeElement Item)
		{
			BaseAdd(Item);
		}

		public void Clear()
		{
			BaseClear();
		}

		protected override ConfigurationElement CreateNewElement()
		{
			return new TypeElement();
		}

		protected override object GetElementKey(ConfigurationElement element)
		{
			// Elements are keyed by Name; Remove(string) and Remove(TypeElement) both look up by
			// that key.
			return ((TypeElement)element).Name;
		}

		public int IndexOf(TypeElement Item)
		{
			return BaseIndexOf(Item);
		}

		public void Remove(string MetaClassName)
		{
			BaseRemove(MetaClassName);
		}

		public void Remove(TypeElement Item)
		{
			BaseRemove(Item.Name);
		}

		public void RemoveAt(int index)
		{
			BaseRemoveAt(index);
		}

		public TypeElement this[int Index]
		{
			get
			{
				return (TypeElement)BaseGet(Index);
			}
			set
			{
				// Replacing at an index removes the old element first, because BaseAdd at an
				// occupied index would not overwrite it.
				if (BaseGet(Index) != null)
				{
					BaseRemoveAt(Index);
				}
				BaseAdd(Index, value);
			}
		}

		/// <summary>
		/// Gets an object that is used to view the properties of a configuration element at run time.
		/// </summary>
		/// <returns>An <see cref="T:System.Configuration.ConfigurationElementProperties"/> containing properties of the element.</returns>
		protected override ConfigurationPropertyCollection Properties
		{
			get { return _properties; }
		}
	}
}
