/*
 * Holds GroupElement items in a serializable CollectionBase list, with typed add, remove and
 * lookup members that work on that list.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Mediachase.Velbero.Data.Meta.Management
{
	[Serializable]
	[XmlInclude(typeof(GroupElement))]
	public class GroupElementCollection : System.Collections.CollectionBase
	{
		public GroupElementCollection()
		{
		}

		public void Add(GroupElement Item)
		{
			List.Add(Item);
		}

		public void AddRange(GroupElementCollection Items)
		{
			foreach (GroupElement item in Items)
				Add(item);
		}

		public void AddRange(params GroupElement[] Grouping)
		{
			foreach (GroupElement grp in Grouping)
				Add(grp);
		}

		public void Remove(GroupElement Item)
		{
			List.Remove(Item);
		}

		public GroupElement this[int index]
		{
			get { return (GroupElement)List[index]; }
		}

		/// <summary>
		/// Scans in list order and returns the first element whose Name equals the given name, or
		/// null if none does; duplicate names are not prevented, so later ones are reachable only
		/// by index.
		/// </summary>
		public GroupElement this[string Name]
		{
			get
			{
				foreach (GroupElement ge in this)
				{
					if (ge.Name == Name)
						return ge;
				}
				return null;
			}
		}

		public int IndexOf(GroupElement Item)
		{
			return List.IndexOf(Item);
		}

		public bool Contains(GroupElement Item)
		{
			return List.Contains(Item);
		}

		/// <summary>
		/// Gets the by name.
		/// </summary>
		/// <param name="FieldName">Name of the field.</param>
		public GroupElement[] GetByFieldName(string FieldName)
		{
			// Unlike the name indexer, collects every element with a matching FieldName and
			// returns an empty array when none match.
			List<GroupElement> retVal = new List<GroupElement>();
			foreach (GroupElement ge in this)
			{
				if (ge.FieldName == FieldName) retVal.Add(ge);
			}

			return retVal.ToArray();
		}
	}
}
