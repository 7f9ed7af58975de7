/*
 * Keeps CtmXmlElement objects in insertion order on top of CollectionBase and adds lookups by
 * Name. Name lookups scan the list in order and stop at the first match, so with duplicate names
 * only the earliest element is found or removed.
 */
using System;
using System.Collections;

namespace Mediachase.Velbero.Data.Meta
{
	public class CtmXmlElementCollection : CollectionBase
	{
		public CtmXmlElementCollection()
		{
		}

		/// <summary>
		/// Adds element to the list.
		/// </summary>
		/// <param name="ctmXmlElement">Added element</param>
		public void Add(CtmXmlElement ctmXmlElement)
		{
			this.List.Add(ctmXmlElement);
		}

		public void Remove(CtmXmlElement ctmXmlElement)
		{
			this.List.Remove(ctmXmlElement);
		}

		/// <summary>
		/// Removes only the first element whose Name matches; an unknown name leaves the list as it
		/// is instead of throwing.
		/// </summary>
		public void Remove(string name)
		{
			int index = this.IndexOf(name);

			if(index != -1) 
				this.List.RemoveAt(index);
		}

		public CtmXmlElement this[int index]
		{
			get {return (CtmXmlElement)List[index];}
		}

		/// <summary>
		/// Returns null rather than throwing when no element has this name.
		/// </summary>
		public CtmXmlElement this[string name]
		{
			get
			{
				int index = this.IndexOf(name);

				if(index != -1)
					return this[index];
				else
					return null;
			}
		}

		public int IndexOf(CtmXmlElement ctmXmlElement)
		{
			return List.IndexOf(ctmXmlElement);
		}

		public int IndexOf(string name)
		{
			for(int i=0;i < List.Count;i++)
			{
				if (this[i].Name == name)
					return i;
			}

			return -1;
		}
		
		public bool Contains(string name)
		{
			return this.IndexOf(name) == -1 ? false : true;
		}

		public bool Contains(CtmXmlElement ctmXmlElement)
		{
			return List.Contains(ctmXmlElement);
		}
	}

}
