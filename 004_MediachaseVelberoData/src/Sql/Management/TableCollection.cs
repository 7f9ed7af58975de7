using System;
using System.Collections;
using System.Collections.Generic;

namespace Mediachase.Velbero.Data.Sql.Management
{
	[Serializable]
	public class TableCollection : ReadOnlyCollectionBase
	{
		public TableCollection()
		{
		}

		/// <summary>
		/// Name-to-position cache, cleared on each add or remove and rebuilt when next needed;
		/// duplicate table names make the rebuild throw.
		/// </summary>
		private Dictionary<string, int> _PropertyNameIndex = null;

		internal void AddInternal(Table table)
		{
			_PropertyNameIndex = null;
			InnerList.Add(table);
		}

		internal void RemoveInternal(Table table)
		{
			_PropertyNameIndex = null;
			InnerList.Remove(table);
		}

		public Table this[int index]
		{
			get
			{
				return ((Table)(InnerList[index]));
			}
		}

		public Table this[string name]
		{
			get
			{
				int index = IndexOf(name);
				if (index != -1)
					return this[index];
				return null;
			}
		}

		public int IndexOf(Table table)
		{
			return InnerList.IndexOf(table);
		}

		/// <summary>
		/// Names are compared with case; a missing name gives -1.
		/// </summary>
		public int IndexOf(string name)
		{
			if (_PropertyNameIndex == null)
			{
				_PropertyNameIndex = new Dictionary<string, int>(Count);
				for (int i = 0; i < Count; i++)
				{
					_PropertyNameIndex.Add(this[i].Name, i);
				}
			}

			if (_PropertyNameIndex.ContainsKey(name))
				return _PropertyNameIndex[name];
			else
				return -1;
		}

		/// <summary>
		/// Determines whether the collection contains a <see cref="Table"/> with the specified name
		/// </summary>
		/// <param name="name"></param>
		/// <returns>
		///     <see langword="true" /> if the collection contains the table; otherwise, <see langword="false" />.
		/// </returns>
		public bool Contains(string name)
		{
			return (IndexOf(name) != -1);
		}

		/// <summary>
		/// Determines whether the collection contains a <see cref="Table"/> with the specified table
		/// </summary>
		/// <param name="table"></param>
		/// <returns>
		///     <see langword="true" /> if the collection contains the table; otherwise, <see langword="false" />.
		/// </returns>
		public bool Contains(Table table)
		{
			return InnerList.Contains(table);
		}
	}
}
