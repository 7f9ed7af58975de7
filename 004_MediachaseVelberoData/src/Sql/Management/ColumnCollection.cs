using System;
using System.Collections.Generic;

using System.Xml.Serialization;


namespace Mediachase.Velbero.Data.Sql.Management
{
	[Serializable]
	public class ColumnCollection : System.Collections.ReadOnlyCollectionBase
	{
		#region Fields
		private Dictionary<string, int> _PropertyNameIndex = null;
		#endregion

		public ColumnCollection()
		{
		}

		/// <summary>
		/// Adds the internal.
		/// </summary>
		/// <param name="column">The column.</param>
		internal void AddInternal(Column column)
		{
			// Dropping the index forces a rebuild that includes the new column.
			_PropertyNameIndex = null;
			InnerList.Add(column);
		}

		#region Properties

		public Column this[int index]
		{
			get
			{
				return (Column)InnerList[index];
			}
		}

		/// <summary>
		/// Gets the <see cref="Mediachase.Velbero.Data.Sql.Management.Column"/> with the specified name.
		/// </summary>
		public Column this[string name]
		{
			get
			{
				int index = IndexOf(name);
				if (index != -1)
					return this[index];
				return null;
			}
		}
		#endregion

		/// <summary>
		/// Indexes the of.
		/// </summary>
		/// <param name="column">The column.</param>
		/// <returns></returns>
		public int IndexOf(Column column)
		{
			return InnerList.IndexOf(column);
		}

		/// <summary>
		/// Indexes the of.
		/// </summary>
		/// <param name="name">The column name</param>
		/// <returns></returns>
		public int IndexOf(string name)
		{
			if (_PropertyNameIndex == null)
			{
				// The name index is built lazily on first lookup and cleared by every add or
				// remove; duplicate names make the rebuild throw.
				_PropertyNameIndex = new Dictionary<string, int>(Count);
				for (int i = 0; i < Count; i++)
				{
					_PropertyNameIndex.Add(this[i].Name, i);
				}
			}
			if (_PropertyNameIndex.ContainsKey(name))
				return _PropertyNameIndex[name];
			return -1;
		}

		/// <summary>
		/// Contains the specified name.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <returns></returns>
		public bool Contains(string name)
		{
			return (IndexOf(name) != -1);
		}

		/// <summary>
		/// Contains the specified column.
		/// </summary>
		/// <param name="column">The column.</param>
		/// <returns></returns>
		public bool Contains(Column column)
		{
			return InnerList.Contains(column);
		}

		/// <summary>
		/// Removes the internal.
		/// </summary>
		/// <param name="column">The column.</param>
		internal void RemoveInternal(Column column)
		{
			_PropertyNameIndex = null;
			InnerList.Remove(column);
		}
	}


}
