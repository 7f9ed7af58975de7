using System;
using System.Collections.Generic;

namespace Mediachase.Velbero.Data.Meta.Management
{
	/// <summary>
	/// Views can be looked up by name through a name-to-index dictionary that is built lazily.
	/// Every change made through these methods drops that dictionary.
	/// </summary>
	[Serializable]
	public class MetaViewCollection : System.Collections.CollectionBase
	{
		/// <summary>
		/// Stays null until the first name lookup. Changes made directly through CollectionBase
		/// members such as RemoveAt or Clear also reset it.
		/// </summary>
		private Dictionary<string, int> _PropertyNameIndex = null;

		public MetaViewCollection()
		{
		}

		protected override void OnClearComplete()
		{
			_PropertyNameIndex = null;
		}

		protected override void OnRemoveComplete(int index, object value)
		{
			_PropertyNameIndex = null;
		}

		public void Add(MetaView Item)
		{
			List.Add(Item);
			_PropertyNameIndex = null;
		}

		public void Remove(MetaView Item)
		{
			List.Remove(Item);
			_PropertyNameIndex = null;
		}

		public void Remove(string name)
		{
			int index = IndexOf(name);
			if (index != -1)
			{
				List.RemoveAt(index);
				_PropertyNameIndex = null;
			}
		}

		public MetaView this[int index]
		{
			get { return (MetaView)List[index]; }
		}

		public MetaView this[string name]
		{
			get
			{
				int index = IndexOf(name);
				if (index != -1)
					return this[index];
				return null;
			}
		}

		public int IndexOf(MetaView Item)
		{
			return List.IndexOf(Item);
		}

		public int IndexOf(string name)
		{
			// Check name index
			if (_PropertyNameIndex == null)
			{
				_PropertyNameIndex = new Dictionary<string, int>(Count);

				for (int i = 0; i < Count; i++)
				{
					// Dictionary.Add throws ArgumentException when two views share a name, so
					// names must be unique before any lookup by name.
					_PropertyNameIndex.Add(this[i].Name, i);
				}
			}

			// A null name makes ContainsKey throw ArgumentNullException.
			if (_PropertyNameIndex.ContainsKey(name))
				return _PropertyNameIndex[name];

			return -1;
		}

		public bool Contains(string name)
		{
			return IndexOf(name) != -1;
		}

		public bool Contains(MetaView Item)
		{
			return List.Contains(Item);
		}

		/// <summary>
		/// Gets the fields by meta class.
		/// </summary>
		/// <param name="metaClassName">Name of the meta class.</param>
		public MetaView[] GetByMetaClass(string metaClassName)
		{
			if (metaClassName == null)
				throw new ArgumentNullException("metaClassName");

			// Resolves the class through DataContext.Current, so this needs an active context. An
			// unknown name becomes a lookup result, and a null result throws in the overload
			// below.
			return GetByMetaClass(DataContext.Current.MetaModel.MetaClasses[metaClassName]);
		}

		/// <summary>
		/// Gets the fields by meta class.
		/// </summary>
		/// <param name="metaClass">The meta class.</param>
		public MetaView[] GetByMetaClass(MetaClass metaClass)
		{
			if (metaClass == null)
				throw new ArgumentNullException("metaClass");

			List<MetaView> result = new List<MetaView>();
			foreach (MetaView mt in this)
			{
				// Compares MetaClass objects by reference, not by name.
				if (mt.MetaClass == metaClass)
				{
					result.Add(mt);
				}
			}

			return result.ToArray();
		}
	}
}
