/*
 * Keeps a typed list of MetaFieldTypeView objects on top of CollectionBase, which can be reached
 * by position or by name. Every name lookup goes through IndexOf(string), which scans linearly and
 * compares names ignoring case, so a missing name gives -1 or null instead of an exception.
 */
using System;
using System.Collections;

namespace Mediachase.Velbero.Data.Meta.Management
{
	[Serializable]
	public class MetaFieldTypeViewCollection: CollectionBase
	{
		public MetaFieldTypeViewCollection()
		{
		}
		#region List operations
		public void Add(MetaFieldTypeView view)
		{
			this.List.Add(view);
		}
		public void Add(MetaFieldTypeViewCollection views)
		{
			foreach (MetaFieldTypeView view in views)
				this.Add(view);
		}

		public void Remove(MetaFieldTypeView view)
		{
			this.List.Remove(view);
		}

		/// <summary>
		/// Removes only the first view whose name matches, ignoring case; an unknown name does
		/// nothing.
		/// </summary>
		public void Remove(string name)
		{
			int index = IndexOf(name);
			if (index != -1)
				List.RemoveAt(index);
		}

		public MetaFieldTypeView this[int index]
		{
			get
			{
				return (MetaFieldTypeView)List[index];
			}
		}
		public MetaFieldTypeView this[string name]
		{
			get
			{
				int index = IndexOf(name);

				if (index != -1)
					return this[index];
				else
					return null;
			}
		}

		public int IndexOf(MetaFieldTypeView view)
		{
			return this.List.IndexOf(view);
		}

		/// <summary>
		/// The ignore-case compare lets "Text" and "text" match; with duplicate names the lowest
		/// index wins.
		/// </summary>
		public int IndexOf(string name)
		{
			for (int i = 0; i < List.Count; i++)
			{
				if (String.Compare(this[i].Name, name, true) == 0)
					return i;
			}
			return -1;
		}



		public bool Contains(string name)
		{
			return (this.IndexOf(name) != -1);
		}

		public bool Contains(MetaFieldTypeView view)
		{
			return this.List.Contains(view);
		}

		#endregion

	}
}
