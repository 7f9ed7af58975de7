using System;
using System.Collections;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace Mediachase.Velbero.Data
{
	/// <summary>
	/// A collection that stores <see cref='Mediachase.Velbero.Data.FilterElement'/> objects.
	/// </summary>
	/// <seealso cref='Mediachase.Velbero.Data.FilterElementCollection'/>
	[Serializable]
	[XmlInclude(typeof(OrBlockFilterElement))]
	[XmlInclude(typeof(IntervalFilterElement))]
	[XmlInclude(typeof(FilterElement))]
	[XmlInclude(typeof(AndBlockFilterElement))]
	public class FilterElementCollection : CollectionBase
	{
		/// <summary>
		/// Initializes a new instance of <see cref="Mediachase.Velbero.Data.FilterElementCollection"/>.
		/// </summary>
		public FilterElementCollection()
		{
		}

		/// <summary>
		/// Initializes a new instance of <see cref='Mediachase.Velbero.Data.FilterElementCollection'/> containing any array of <see cref='Mediachase.Velbero.Data.FilterElement'/> objects.
		/// </summary>
		/// <param name="items">
		/// A array of <see cref='Mediachase.Velbero.Data.FilterElement'/> objects with which to intialize the collection
		/// </param>
		public FilterElementCollection(params FilterElement[] items)
		{
			this.AddRange(items);
		}

		/// <summary>
		/// Adds the specified <see cref='Mediachase.Velbero.Data.FilterElement'/> to the collection.
		/// </summary>
		/// <param name="filter">The <see cref='Mediachase.Velbero.Data.FilterElement'/> to add.</param>
		/// <seealso cref="Mediachase.Velbero.Data.FilterElementCollection.AddRange(FilterElement[])"/>
		public int Add(FilterElement filter)
		{
			return List.Add(filter);
		}

		/// <summary>
		/// Adds the contents of another <see cref='Mediachase.Velbero.Data.FilterElementCollection'/> to the current collection.
		/// </summary>
		/// <param name="filters">The <see cref='Mediachase.Velbero.Data.FilterElementCollection'/> to add.</param>
		public void AddRange(FilterElementCollection filters)
		{
			foreach (FilterElement filter in filters)
			{
				this.Add(filter);
			}
		}

		/// <summary>
		/// Inserts the specified <see cref='Mediachase.Velbero.Data.FilterElement'/> into the collection at the specified index.
		/// </summary>
		/// <param name="Index">Zero-based index where <paramref name="Filter"/> should be inserted.</param>
		/// <param name="Filter">The <see cref="Mediachase.Velbero.Data.FilterElement"/> to insert.</param>
		public void Insert(int Index, FilterElement Filter)
		{
			List.Insert(Index, Filter);
		}
		/// <summary>
		/// Removes the first occurrence of a specific object from the <see cref="Mediachase.Velbero.Data.FilterElement"/>.
		/// </summary>
		/// <param name="filter">The <see cref="Mediachase.Velbero.Data.FilterElement"/> to remove</param>
		/// <exception cref="ArgumentException">The specified Object was not found in the collection.</exception>
		public void Remove(FilterElement filter)
		{
			List.Remove(filter);
		}

		/// <summary>
		/// Removes the<see cref="Mediachase.Velbero.Data.FilterElement"/> with specified uid.
		/// </summary>
		/// <param name="Uid">The uid.</param>
		public void Remove(Guid Uid)
		{
			Remove(Uid, true);
		}

		/// <summary>
		/// Removes the<see cref="Mediachase.Velbero.Data.FilterElement"/> with specified uid.
		/// </summary>
		/// <param name="Uid">The uid.</param>
		/// <param name="Deep">if true it pearforms search in child items as well.</param>
		public void Remove(Guid Uid, bool Deep)
		{
			foreach (FilterElement fltEl in this)
			{
				if (Uid == fltEl.Uid)
				{
					// Returning right after Remove keeps the foreach from continuing over a list
					// that has just changed, which would throw.
					Remove(fltEl);
					return;
				}
				else if (Deep && fltEl.HasChildElements)
					fltEl.ChildElements.Remove(Uid);
			}
		}

		/// <summary>
		/// Gets the <see cref='Mediachase.Velbero.Data.FilterElement'/> at the specified index.
		/// </summary>
		/// <value></value>
		public FilterElement this[int index]
		{
			get
			{
				return ((FilterElement)(List[index]));
			}
		}

		/// <summary>
		/// Gets the index of the specified <see cref='Mediachase.Velbero.Data.FilterElement'/> object.
		/// </summary>
		/// <param name="filter">The <see cref='Mediachase.Velbero.Data.FilterElement'/> object to search for.</param>
		/// <returns>
		/// The 0-based index of the <see cref='Mediachase.Velbero.Data.FilterElement'/> object, or -1 if not found.
		/// </returns>
		public int IndexOf(FilterElement filter)
		{
			return List.IndexOf(filter);
		}

		/// <summary>
		/// Indicates whether the specified <see cref='Mediachase.Velbero.Data.FilterElement'/> object is contained in the collection.
		/// </summary>
		/// <param name="filter">The <see cref='Mediachase.Velbero.Data.FilterElement'/> object to search for.</param>
		/// <returns>
		/// <c>true</c> if filter is contained in the collection, otherwise <c>false</c>.
		/// </returns>
		public bool Contains(FilterElement filter)
		{
			return List.Contains(filter);
		}


		/// <summary>
		/// Adds the contents of another <see cref='Mediachase.Velbero.Data.FilterElementCollection'/> to the current collection.
		/// </summary>
		/// <param name="filters">The <see cref='Mediachase.Velbero.Data.FilterElementCollection'/> to add.</param>
		public void AddRange(params FilterElement[] filters)
		{
			foreach (FilterElement i in filters)
				List.Add(i);
		}


		/// <summary>
		/// Copies objects to array and retutns it.
		/// </summary>
		/// <returns></returns>
		public FilterElement[] ToArray()
		{
			FilterElement[] arr = new FilterElement[Count];
			for (int i = 0; i < Count; i++)
				arr[i] = this[i];
			return arr;
		}

		/// <summary>
		/// Finds the <see cref="Mediachase.Velbero.Data.FilterElement"/> with specified uid.
		/// </summary>
		/// <param name="Uid">The uid.</param>
		/// <returns></returns>
		public FilterElement Find(Guid Uid)
		{
			FilterElement fltEl = null;
			foreach (FilterElement innerFltEl in this)
			{
				fltEl = innerFltEl.Find(Uid);
				if (fltEl != null)
					return fltEl;
			}
			return fltEl;
		}

		/// <summary>
		/// Gets the <see cref="Mediachase.Velbero.Data.FilterElement"/> by source.
		/// </summary>
		/// <param name="source">The source.</param>
		/// <returns></returns>
		public FilterElement GetBySource(string source)
		{
			source = source.ToLowerInvariant();

			FilterElement flt = null;

			foreach (FilterElement f in this)
			{
				if (f.Source.ToLowerInvariant() == source)
				{
					flt = f;
				}
				else if (f.HasChildElements)
				{
					flt = f.ChildElements.GetBySource(source);
				}

				if (flt != null)
				{
					break;
				}
			}

			return flt;
		}

		/// <summary>
		/// Gets the <see cref="Mediachase.Velbero.Data.FilterElement"/> by source.
		/// </summary>
		/// <param name="source">The source.</param>
		/// <returns></returns>
		public FilterElement[] GetListBySource(string source)
		{
			source = source.ToLowerInvariant();

			List<FilterElement> flts = new List<FilterElement>();

			foreach (FilterElement f in this)
			{
				if (f.Source.ToLowerInvariant() == source)
				{
					flts.Add(f);
				}
				else if (f.HasChildElements)
				{
					flts.AddRange(f.ChildElements.GetListBySource(source));
				}
			}

			return flts.ToArray();
		}


		/// <summary>
		/// Clones this instance.
		/// </summary>
		public FilterElementCollection Clone()
		{
			FilterElementCollection col = new FilterElementCollection();
			foreach (FilterElement item in this)
			{
				col.Add(item.Clone());
			}
			return col;
		}
	}
}
