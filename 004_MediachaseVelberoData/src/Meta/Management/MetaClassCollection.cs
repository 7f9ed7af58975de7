using System;

namespace Mediachase.Velbero.Data.Meta.Management
{
	/// <summary>
	/// Implements a strongly typed collection of <see cref="MetaClass"/> objects, looked up by name.
	/// </summary>
	[Serializable]
	public class MetaClassCollection : System.Collections.CollectionBase
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="MetaClassCollection"/> class.
		/// </summary>
		public MetaClassCollection()
		{
		}

		/// <summary>
		/// Adds the meta class to the end of the collection.
		/// </summary>
		/// <param name="item">The meta class.</param>
		public void Add(MetaClass item)
		{
			List.Add(item);
		}

		/// <summary>
		/// Removes the meta class.
		/// </summary>
		/// <param name="item">The meta class.</param>
		public void Remove(MetaClass item)
		{
			List.Remove(item);
		}

		/// <summary>
		/// Gets the <see cref="MetaClass"/> at the specified index.
		/// </summary>
		public MetaClass this[int index]
		{
			get { return (MetaClass)List[index]; }
		}

		/// <summary>
		/// Gets the <see cref="MetaClass"/> with the specified name, or null when there is none.
		/// </summary>
		public MetaClass this[string name]
		{
			get
			{
				int index = IndexOf(name);
				if (index != -1)
					return this[index];
				return null;
			}
		}

		/// <summary>
		/// Returns the index of the first meta class with the specified name (case-sensitive), or -1.
		/// </summary>
		/// <param name="name">The name.</param>
		public int IndexOf(string name)
		{
			for (int i = 0; i < List.Count; i++)
			{
				if (this[i].Name == name)
					return i;
			}
			return -1;
		}

		/// <summary>
		/// Determines whether the collection contains a meta class with the specified name.
		/// </summary>
		/// <param name="name">The name.</param>
		public bool Contains(string name)
		{
			return IndexOf(name) != -1;
		}
	}
}
