using System;

namespace Mediachase.Velbero.Data.Meta.Management
{
	/// <summary>
	/// Implements a strongly typed collection of <see cref="MetaFieldMap"/> objects, looked up by name.
	/// </summary>
	[Serializable]
	public class MetaFieldMapCollection : System.Collections.CollectionBase
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="MetaFieldMapCollection"/> class.
		/// </summary>
		public MetaFieldMapCollection()
		{
		}

		/// <summary>
		/// Adds the map to the end of the collection.
		/// </summary>
		/// <param name="item">The map.</param>
		public void Add(MetaFieldMap item)
		{
			List.Add(item);
		}

		/// <summary>
		/// Removes the map.
		/// </summary>
		/// <param name="item">The map.</param>
		public void Remove(MetaFieldMap item)
		{
			List.Remove(item);
		}

		/// <summary>
		/// Removes the map with the specified name; an unknown name changes nothing.
		/// </summary>
		/// <param name="name">The name.</param>
		public void Remove(string name)
		{
			int index = IndexOf(name);
			if (index != -1)
				List.RemoveAt(index);
		}

		/// <summary>
		/// Returns the index of the first map with the specified name, or -1.
		/// </summary>
		/// <param name="name">The name.</param>
		public int IndexOf(string name)
		{
			for (int i = 0; i < List.Count; i++)
			{
				if (((MetaFieldMap)List[i]).Name == name)
					return i;
			}
			return -1;
		}

		/// <summary>
		/// Determines whether the collection contains a map with the specified name.
		/// </summary>
		/// <param name="name">The name.</param>
		public bool Contains(string name)
		{
			return IndexOf(name) != -1;
		}
	}
}
