using System;
using System.Collections.Generic;

namespace Mediachase.Velbero.Data.Meta.Management
{
	/// <summary>
	/// Implements a strongly typed collection of the <see cref="MetaField"/> objects of one meta class.
	/// Every field added becomes owned by that class; adding and removing fields marks the
	/// collection changed and resets the class's cached table layout.
	/// </summary>
	[Serializable]
	public class MetaFieldCollection : System.Collections.CollectionBase, IChangeTracking
	{
		private MetaClass _owner = null;
		private bool _isChanged = false;

		/// <summary>
		/// Initializes a new instance of the <see cref="MetaFieldCollection"/> class.
		/// </summary>
		/// <param name="owner">The meta class that owns the fields.</param>
		public MetaFieldCollection(MetaClass owner)
		{
			_owner = owner;
		}

		/// <summary>
		/// Adds the field to the end of the collection.
		/// </summary>
		/// <param name="item">The field.</param>
		public void Add(MetaField item)
		{
			List.Add(item);
		}

		/// <summary>
		/// Removes the field.
		/// </summary>
		/// <param name="item">The field.</param>
		public void Remove(MetaField item)
		{
			List.Remove(item);
		}

		/// <summary>
		/// Gets the <see cref="MetaField"/> at the specified index.
		/// </summary>
		public MetaField this[int index]
		{
			get { return (MetaField)List[index]; }
		}

		/// <summary>
		/// Gets the <see cref="MetaField"/> with the specified name, or null when there is none.
		/// </summary>
		public MetaField this[string name]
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
		/// Returns the index of the first field with the specified name (case-sensitive), or -1.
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
		/// Determines whether the collection contains a field with the specified name.
		/// </summary>
		/// <param name="name">The name.</param>
		public bool Contains(string name)
		{
			return IndexOf(name) != -1;
		}

		/// <summary>
		/// Gets the fields whose meta type (for a referenced field, the type it resolves to) has the specified data type.
		/// </summary>
		/// <param name="dataType">The data type.</param>
		public MetaField[] GetByDataType(McDataType dataType)
		{
			List<MetaField> list = new List<MetaField>();
			foreach (MetaField field in this)
			{
				if (field.GetMetaType().McDataType == dataType)
					list.Add(field);
			}
			return list.ToArray();
		}

		/// <summary>
		/// Gets the fields whose original meta type has the specified data type.
		/// </summary>
		/// <param name="dataType">The data type.</param>
		public MetaField[] GetByOriginalDataType(McDataType dataType)
		{
			List<MetaField> list = new List<MetaField>();
			foreach (MetaField field in this)
			{
				if (field.GetOriginalMetaType().McDataType == dataType)
					list.Add(field);
			}
			return list.ToArray();
		}

		#region CollectionBase overrides
		protected override void OnInsertComplete(int index, object value)
		{
			((MetaField)value).Owner = _owner;
			_owner.ResetTableConfig();
			_isChanged = true;
		}

		protected override void OnRemoveComplete(int index, object value)
		{
			_owner.ResetTableConfig();
			_isChanged = true;
		}

		protected override void OnClearComplete()
		{
			_isChanged = true;
		}
		#endregion

		#region IChangeTracking Members

		bool IChangeTracking.IsChanged
		{
			get { return _isChanged; }
		}

		void IChangeTracking.AcceptChanges()
		{
			_isChanged = false;
		}

		#endregion
	}
}
