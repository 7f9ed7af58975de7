using System;
using System.Configuration;

namespace Mediachase.Velbero.Data.Meta.Configuration
{
	/// <summary>
	/// Represents collection of <see cref="BuilderHandlerElement"/>s.
	/// </summary>
	[ConfigurationCollection(typeof(BuilderHandlerElement))]
	public class BuilderHandlerElementCollection : ConfigurationElementCollection
	{
		/// <summary>
		/// ConfigurationPropertyCollection.
		/// </summary>
		private static ConfigurationPropertyCollection _properties;

		/// <summary>
		/// Provides static constructor for the <see cref="BuilderHandlerElementCollection"/> class.
		/// </summary>
		static BuilderHandlerElementCollection()
		{
			// The collection declares no attributes of its own. The empty property bag is returned
			// by Properties.
			_properties = new ConfigurationPropertyCollection();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="BuilderHandlerElementCollection"/> class.
		/// </summary>
		public BuilderHandlerElementCollection() : base(StringComparer.OrdinalIgnoreCase)
		{
		}

		/// <summary>
		/// Gets or sets the <see cref="BuilderHandlerElement"/> at the specified index.
		/// </summary>
		/// <value></value>
		public BuilderHandlerElement this[int Index]
		{
			get
			{
				return (BuilderHandlerElement)BaseGet(Index);
			}
			set
			{
				// The setter replaces the element at that index: the old one is removed before the
				// new one is inserted at the same position.
				if (BaseGet(Index) != null)
				{
					BaseRemoveAt(Index);
				}
				BaseAdd(Index, value);
			}
		}

		#region Methods
		/// <summary>
		/// Adds the specified item.
		/// </summary>
		/// <param name="Item">The item.</param>
		public void Add(BuilderHandlerElement Item)
		{
			BaseAdd(Item);
		}

		/// <summary>
		/// Clears this instance.
		/// </summary>
		public void Clear()
		{
			BaseClear();
		}

		/// <summary>
		/// When overridden in a derived class, creates a new <see cref="T:System.Configuration.ConfigurationElement"/>.
		/// </summary>
		/// <returns>
		/// A new <see cref="T:System.Configuration.ConfigurationElement"/>.
		/// </returns>
		protected override ConfigurationElement CreateNewElement()
		{
			return new BuilderHandlerElement();
		}

		/// <summary>
		/// Gets the element key for a specified configuration element when overridden in a derived class.
		/// </summary>
		/// <param name="element">The <see cref="T:System.Configuration.ConfigurationElement"/> to return the key for.</param>
		/// <returns>
		/// An <see cref="T:System.Object"/> that acts as the key for the specified <see cref="T:System.Configuration.ConfigurationElement"/>.
		/// </returns>
		protected override object GetElementKey(ConfigurationElement element)
		{
			// The element name is the key. This is what makes Remove(string) and duplicate
			// detection work by name.
			return ((BuilderHandlerElement)element).Name;
		}

		/// <summary>
		/// Indexes the of.
		/// </summary>
		/// <param name="Item">The item.</param>
		/// <returns></returns>
		public int IndexOf(BuilderHandlerElement Item)
		{
			return BaseIndexOf(Item);
		}

		/// <summary>
		/// Removes the specified item.
		/// </summary>
		/// <param name="Name">The name.</param>
		public void Remove(string Name)
		{
			BaseRemove(Name);
		}

		/// <summary>
		/// Removes the specified item.
		/// </summary>
		/// <param name="Item">The item.</param>
		public void Remove(BuilderHandlerElement Item)
		{
			// Removal goes by name, so any element with the same name is removed, not only this
			// instance.
			BaseRemove(Item.Name);
		}

		/// <summary>
		/// Removes at.
		/// </summary>
		/// <param name="index">The index.</param>
		public void RemoveAt(int index)
		{
			BaseRemoveAt(index);
		}
		#endregion

		/// <summary>
		/// Gets the properties.
		/// </summary>
		/// <value>The properties.</value>
		protected override ConfigurationPropertyCollection Properties
		{
			get
			{
				return _properties;
			}
		}
	}
}
