using System;
using System.Collections.Generic;

namespace Mediachase.Velbero.Data.Meta.Management
{
	/// <summary>
	/// Helpers for the MultiReference data type. A multi-reference meta type lists its
	/// <see cref="MultiReferenceItem"/> objects under the <see cref="MultiReferenceTypeAttribute.Items"/>
	/// attribute. A field of that type owns, for each item, a reference field named
	/// field name + item reference name + "Id" and its title (referenced) field named
	/// field name + item reference name, as <see cref="MultiReferenceMetaFieldInstaller"/> creates them.
	/// </summary>
	public static class MultiReferenceType
	{
		/// <summary>
		/// Gets the multi reference items of the meta type; an empty array when it has none.
		/// </summary>
		/// <param name="type">The multi reference meta type.</param>
		/// <returns></returns>
		public static MultiReferenceItem[] GetMultiReferenceItems(MetaFieldType type)
		{
			if (type == null)
				throw new ArgumentNullException("type");

			return type.Attributes.GetValue<MultiReferenceItem[]>(MultiReferenceTypeAttribute.Items, new MultiReferenceItem[] { });
		}

		/// <summary>
		/// Gets the reference field that holds the item's value for a multi reference field.
		/// </summary>
		/// <param name="owner">The meta class that owns the multi reference field.</param>
		/// <param name="fieldName">Name of the multi reference field.</param>
		/// <param name="item">The item.</param>
		/// <returns></returns>
		public static MetaField GetReference(MetaClass owner, string fieldName, MultiReferenceItem item)
		{
			if (owner == null)
				throw new ArgumentNullException("owner");
			if (item == null)
				throw new ArgumentNullException("item");

			return owner.Fields[MetaClassManager.GetPrimaryKeyName(fieldName + item.ReferenceName)];
		}

		/// <summary>
		/// Gets the reference field that holds the item's value for a multi reference field.
		/// </summary>
		/// <param name="field">The multi reference field.</param>
		/// <param name="item">The item.</param>
		/// <returns></returns>
		public static MetaField GetReference(MetaField field, MultiReferenceItem item)
		{
			if (field == null)
				throw new ArgumentNullException("field");

			return GetReference(field.Owner, field.Name, item);
		}

		/// <summary>
		/// Gets the title (referenced) field that goes with the item's reference field.
		/// </summary>
		/// <param name="field">The multi reference field.</param>
		/// <param name="item">The item.</param>
		/// <returns></returns>
		public static MetaField GetReferenceTitle(MetaField field, MultiReferenceItem item)
		{
			if (field == null)
				throw new ArgumentNullException("field");
			if (item == null)
				throw new ArgumentNullException("item");

			return field.Owner.Fields[field.Name + item.ReferenceName];
		}

		/// <summary>
		/// Gets the meta classes a field of the multi reference meta type can point to.
		/// </summary>
		/// <param name="type">The multi reference meta type.</param>
		/// <returns></returns>
		public static MetaClass[] GetAvailableReferences(MetaFieldType type)
		{
			List<MetaClass> list = new List<MetaClass>();
			foreach (MultiReferenceItem item in GetMultiReferenceItems(type))
			{
				list.Add(DataContext.Current.GetMetaClass(item.MetaClassName));
			}
			return list.ToArray();
		}
	}
}
