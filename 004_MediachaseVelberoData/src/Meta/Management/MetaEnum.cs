using System;
using Mediachase.Velbero.Data.Meta.Management.SqlSerialization;

namespace Mediachase.Velbero.Data.Meta.Management
{
	/// <summary>
	/// Manages enum meta types: meta field types of <see cref="McDataType.Enum"/> registered in the
	/// meta model, whose items are stored as mcmd_MetaEnum rows keyed by the type name.
	/// </summary>
	public static class MetaEnum
	{
		/// <summary>
		/// Creates and registers a new enum meta type. The type row is saved with the meta model.
		/// </summary>
		/// <param name="name">The unique type name.</param>
		/// <param name="friendlyName">The friendly name.</param>
		/// <param name="isMultiValue">if set to <c>true</c> fields of the type hold several items.</param>
		/// <returns>The new meta type.</returns>
		public static MetaFieldType Create(string name, string friendlyName, bool isMultiValue)
		{
			if (name == null)
				throw new ArgumentNullException("name");

			MetaClassManager metaModel = DataContext.Current.MetaModel;
			if (metaModel.RegisteredTypes.Contains(name))
				throw new ArgumentException(String.Format("Meta type '{0}' already exists.", name), "name");

			using (MetaClassManagerEditScope scope = metaModel.BeginEdit())
			{
				MetaFieldType type = new MetaFieldType(name, friendlyName, McDataType.Enum);
				// Only a multivalued enum carries the attribute; fields copy it from the type.
				if (isMultiValue)
					type.Attributes.Add(McDataTypeAttribute.EnumMultivalue, true);

				metaModel.RegisteredTypes.Add(type);

				scope.SaveChanges();
				return type;
			}
		}

		/// <summary>
		/// Removes the enum meta type from the meta model and deletes its stored items.
		/// </summary>
		/// <param name="type">The enum meta type.</param>
		public static void Remove(MetaFieldType type)
		{
			if (type == null)
				throw new ArgumentNullException("type");

			using (MetaClassManagerEditScope scope = DataContext.Current.MetaModel.BeginEdit())
			{
				foreach (mcmd_MetaEnumRow row in mcmd_MetaEnumRow.List(FilterElement.EqualElement("TypeName", type.Name)))
				{
					row.Delete();
				}

				DataContext.Current.MetaModel.RegisteredTypes.Remove(type);

				scope.SaveChanges();
			}
		}

		/// <summary>
		/// Gets the items of the enum meta type, in their stored order.
		/// </summary>
		/// <param name="type">The enum meta type.</param>
		/// <returns></returns>
		public static MetaEnumItem[] GetItems(MetaFieldType type)
		{
			if (type == null)
				throw new ArgumentNullException("type");

			return type.EnumItems;
		}
	}
}
