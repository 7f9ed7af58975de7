using System;
using System.Globalization;

namespace Mediachase.Velbero.Data.Meta.Management
{
	/// <summary> 
	/// Helper class used to perform actions with elements of aggregation relationship.
	/// </summary>
	public static class AggregationUtil
	{
		/// <summary>
		/// Gets the full name of "IsDefault" metafield that is generated for specified container class of aggregation relationship.
		/// </summary>
		/// <param name="container">The container class.</param>
		/// <returns>Metafield name.</returns>
		public static string GetIsDefaultElementFieldName(MetaClass container)
		{
			if (container == null)
				throw new ArgumentNullException("container");

			// The field name is built from the container class name. For container "Order" the
			// name is "IsDefaultOrderElement".
			return string.Format(CultureInfo.InvariantCulture, "IsDefault{0}Element", container.Name);
		}

		/// <summary>
		/// Gets the name of the container reference metafield in elements of aggregation.
		/// </summary>
		/// <param name="container">The container class.</param>
		/// <returns>Metafield name.</returns>
		public static string GetContainerReferenceFieldName(MetaClass container)
		{
			if (container == null)
				throw new ArgumentNullException("container");

			return container.Name;
		}

		/// <summary>
		/// Gets the name of the container reference id metafield in elements of aggregation.
		/// </summary>
		/// <param name="container">The container class.</param>
		/// <returns>Metafield name.</returns>
		public static string GetContainerReferenceIdFieldName(MetaClass container)
		{
			if (container == null)
				throw new ArgumentNullException("container");

			// For container "Order" the element's reference id field is "OrderId".
			return container.Name + "Id";
		}

		/// <summary>
		/// Gets the meta class that is used to store elements of aggregation.
		/// </summary>
		/// <param name="aggregation">The aggregation relationship.</param>
		/// <returns>Meta class that is used to store elements.</returns>
		/// <exception cref="ArgumentNullException"><c>aggregation</c> is null.</exception>
		public static MetaClass GetElementMetaClass(MetaField aggregation)
		{
			if (aggregation == null)
				throw new ArgumentNullException("aggregation");

			// The element class name is read from the aggregation field's "MetaClassName"
			// attribute.
			return DataContext.Current.GetMetaClass(aggregation.Attributes.GetValue<string>("MetaClassName"));
		}

		/// <summary>
		/// Gets the elements of specified aggregation that have specified container primary key id.
		/// </summary>
		/// <param name="containerMetaClassName">Name of the container meta class.</param>
		/// <param name="aggregationMetaFieldName">Name of the aggregation metafield.</param>
		/// <param name="primaryKeyId">The primary key id.</param>
		/// <returns>Elements of aggregation.</returns>
		public static MetaObject[] GetElements(string containerMetaClassName, string aggregationMetaFieldName, int primaryKeyId)
		{
			MetaClass metaClass = DataContext.Current.GetMetaClass(containerMetaClassName);
			// The aggregation is looked up by field name within the container class.
			return GetElements(metaClass.Fields[aggregationMetaFieldName], primaryKeyId);
		}

		/// <summary>
		/// Gets the elements of specified aggregation that have specified container primary key id.
		/// </summary>
		/// <param name="aggregation">The aggregation metafield.</param>
		/// <param name="primaryKeyId">The primary key id.</param>
		/// <returns>Elements of aggregation.</returns>
		/// <exception cref="ArgumentNullException"><c>aggregation</c> is null.</exception>
		public static MetaObject[] GetElements(MetaField aggregation, int primaryKeyId)
		{
			if (aggregation == null)
				throw new ArgumentNullException("aggregation");

			MetaClass elementMetaClass = GetElementMetaClass(aggregation);
			string containerReferenceIdFieldName = GetContainerReferenceIdFieldName(aggregation.Owner);

			return MetaObject.List(elementMetaClass, FilterElement.EqualElement(containerReferenceIdFieldName, primaryKeyId));
		}

		/// <summary>
		/// Gets the default element of specified aggregation that have specified container primary key id.
		/// </summary>
		/// <param name="containerMetaClassName">Name of the container meta class.</param>
		/// <param name="aggregationMetaFieldName">Name of the aggregation metafield.</param>
		/// <param name="primaryKeyId">The primary key id.</param>
		/// <returns>Instance of <see cref="MetaObject"/> or null.</returns>
		public static MetaObject GetDefaultElement(string containerMetaClassName, string aggregationMetaFieldName, int primaryKeyId)
		{
			MetaClass metaClass = DataContext.Current.GetMetaClass(containerMetaClassName);
			return GetDefaultElement(metaClass.Fields[aggregationMetaFieldName], primaryKeyId);
		}

		/// <summary>
		/// Gets the default element of specified aggregation that have specified container primary key id.
		/// </summary>
		/// <param name="aggregation">The aggregation metafield.</param>
		/// <param name="primaryKeyId">The primary key id.</param>
		/// <returns>Instance of <see cref="MetaObject"/> or null.</returns>
		/// <exception cref="ArgumentNullException"><c>aggregation</c> is null.</exception>
		public static MetaObject GetDefaultElement(MetaField aggregation, int primaryKeyId)
		{
			if (aggregation == null)
				throw new ArgumentNullException("aggregation");

			MetaClass elementMetaClass = GetElementMetaClass(aggregation);
			string isDefaultFieldName = GetIsDefaultElementFieldName(aggregation.Owner);
			string containerReferenceIdFieldName = GetContainerReferenceIdFieldName(aggregation.Owner);
			// Both filters apply together: the element must belong to this container and be marked
			// as default.
			MetaObject[] list = MetaObject.List(elementMetaClass,
				FilterElement.EqualElement(containerReferenceIdFieldName, primaryKeyId),
				FilterElement.EqualElement(isDefaultFieldName, true));

			// If more than one element is marked default, the first one returned is used. Null
			// means no element is marked default.
			return list.Length > 0 ? list[0] : null;
		}

		/// <summary>
		/// Resets all default elements of specified aggregation that have specified container primary key id.
		/// </summary>
		/// <param name="aggregation">The aggregation metafield.</param>
		/// <param name="primaryKeyId">The primary key id.</param>
		public static void ResetAllDefaultElement(MetaField aggregation, int primaryKeyId)
		{
			// int.MinValue is used as the excluded id, so no element is left out.
			ResetAllDefaultElement(aggregation, primaryKeyId, int.MinValue);
		}

		/// <summary>
		/// Resets all default elements of specified aggregation that have specified container primary key id and not equal to specified element id.
		/// </summary>
		/// <param name="aggregation">The aggregation metafield.</param>
		/// <param name="primaryKeyId">The primary key id.</param>
		/// <param name="excludeElementId">Element id to leave out.</param>
		/// <exception cref="ArgumentNullException"><c>aggregation</c> is null.</exception>
		public static void ResetAllDefaultElement(MetaField aggregation, int primaryKeyId, int excludeElementId)
		{
			if (aggregation == null)
				throw new ArgumentNullException("aggregation");

			// All elements are reset inside one transaction. If any save throws, Commit is never
			// reached and no change is kept.
			using (TransactionScope transaction = DataContext.Current.BeginTransaction())
			{
				string isDefaultFieldName = GetIsDefaultElementFieldName(aggregation.Owner);
				MetaObject[] elements = GetElements(aggregation, primaryKeyId);
				foreach (MetaObject element in elements)
				{
					// This lets a caller clear the other defaults while keeping the one element
					// just made default.
					if (element.PrimaryKeyId.Value != (PrimaryKeyId)excludeElementId)
					{
						element.Properties[isDefaultFieldName].Value = false;
						element.Save();
					}
				}
				transaction.Commit();
			}
		}

		/// <summary>
		/// Deletes all elements of specified aggregation that have specified container primary key id.
		/// </summary>
		/// <param name="aggregation">The aggregation metafield.</param>
		/// <param name="primaryKeyId">The primary key id.</param>
		/// <exception cref="ArgumentNullException"><c>aggregation</c> is null.</exception>
		public static void DeleteAllElements(MetaField aggregation, int primaryKeyId)
		{
			if (aggregation == null)
				throw new ArgumentNullException("aggregation");

			// The deletes run in one transaction, so either all elements are removed or none are.
			using (TransactionScope transaction = DataContext.Current.BeginTransaction())
			{
				MetaObject[] elements = GetElements(aggregation, primaryKeyId);
				foreach (MetaObject element in elements)
				{
					element.Delete();
				}
				transaction.Commit();
			}
		}
	}
}
