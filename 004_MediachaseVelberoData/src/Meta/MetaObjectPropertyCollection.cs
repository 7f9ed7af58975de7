using System;
using System.Collections.Generic;
using System.Collections;

namespace Mediachase.Velbero.Data.Meta
{
	/// <summary>
	/// Read-only list of properties with a lazily built name-to-position index; lookups by name are
	/// case-sensitive and a missing name gives -1 or null.
	/// </summary>
	public class MetaObjectPropertyCollection : ReadOnlyCollectionBase
	{
		private Dictionary<string, int> _PropertyNameIndex = new Dictionary<string, int>();

		internal MetaObjectPropertyCollection()
		{
		}

		internal void Add(MetaObjectProperty property)
		{
			int index = InnerList.Add(property);
			// The index is null after a removal, so adds skip it until the next name lookup
			// rebuilds it from the whole list.
			if (_PropertyNameIndex != null)
				_PropertyNameIndex.Add(property.Name, index);
		}

		internal void RemoveAt(int index)
		{
			// Removing shifts every later position, so the index is dropped instead of being
			// patched.
			_PropertyNameIndex = null;
			InnerList.RemoveAt(index);
		}

		/// <summary>
		/// Gets the <see cref="Mediachase.Velbero.Data.Meta.MetaObjectProperty"/> with the specified index.
		/// </summary>
		public MetaObjectProperty this[int index]
		{
			get { return (MetaObjectProperty)InnerList[index]; }
		}

		/// <summary>
		/// Gets the <see cref="Mediachase.Velbero.Data.Meta.MetaObjectProperty"/> with the specified name.
		/// </summary>
		public MetaObjectProperty this[string name]
		{
			get
			{
				int index = IndexOf(name);
				if (index != -1)
					return (MetaObjectProperty)InnerList[index];

				return null;
			}
		}

		/// <summary>
		/// Indexes the of property.
		/// </summary>
		/// <param name="property">The property.</param>
		public int IndexOf(MetaObjectProperty property)
		{
			return InnerList.IndexOf(property);
		}

		/// <summary>
		/// Indexes the of the property with specified name.
		/// </summary>
		/// <param name="name">The name of the property.</param>
		public int IndexOf(string name)
		{
			if (_PropertyNameIndex == null)
			{
				// generate index
				_PropertyNameIndex = new Dictionary<string, int>(this.Count);
				for (int i = 0; i < this.Count; i++)
				{
					// A duplicate name in the list makes this rebuild throw.
					_PropertyNameIndex.Add(this[i].Name, i);
				}
			}

			if (_PropertyNameIndex.ContainsKey(name))
				return _PropertyNameIndex[name];

			return -1;
		}

		/// <summary>
		/// Determines whether property with the specified name is contained in the collection.
		/// </summary>
		/// <param name="name">The name of the property.</param>
		public bool Contains(string name)
		{
			return IndexOf(name) != -1;
		}

		/// <summary>
		/// Determines whether specified property is contained in the collection.
		/// </summary>
		/// <param name="property">The property.</param>
		public bool Contains(MetaObjectProperty property)
		{
			return InnerList.Contains(property);
		}
	}
}
