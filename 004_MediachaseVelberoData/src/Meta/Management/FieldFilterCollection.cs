using System;
using System.Collections;

namespace Mediachase.Velbero.Data.Meta.Management
{
	/// <summary>
	/// Collection of <see cref="FieldFilter"/>
	/// </summary>
	[Serializable]
	public class FieldFilterCollection : CollectionBase
	{
		#region FieldFilterCollection methods
		/// <summary>
		/// Initializes a new instance of <see cref="FieldFilterCollection"/>
		/// </summary>
		public FieldFilterCollection()
		{ }

		/// <summary>
		/// Adds a filter to the collection at the specified index.
		/// </summary>
		/// <param name="index">The index position of the element to be added or removed.</param>
		/// <param name="filter">The <see cref="FieldFilter"/> to perform the action on.</param>
		public void Insert(int index, FieldFilter filter)
		{
			this.List.Insert(index, filter);
		}

		/// <summary>
		/// Adds a filter to the collection.
		/// </summary>
		/// <param name="filter">The <see cref="FieldFilter"/> to add.</param>
		public int Add(FieldFilter filter)
		{
			return this.List.Add(filter);
		}

		/// <summary>
		/// Removes a filter from the collection.
		/// </summary>
		/// <param name="filter">The <see cref="FieldFilter"/> to remove.</param>
		public void Remove(FieldFilter filter)
		{
			this.List.Remove(filter);
		}
		#endregion

		#region Properties
		/// <summary>
		/// Gets the <see cref="FieldFilter"/> for the given index.
		/// </summary>
		/// <param name="index">Index of filter in the collection.</param>
		/// <value>The filter for the specified <c>index</c>.</value>
		public FieldFilter this[int index]
		{
			get
			{
				return (FieldFilter)List[index];
			}
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// Returns the index of a <see cref="FieldFilter"/> in
		/// the <see cref="FieldFilterCollection"/>.
		/// </summary>
		/// <param name="filter">The <see cref="FieldFilter"/> to locate.</param>
		/// <returns>The index of the <see cref="FieldFilter"/> of <c>-1</c> if it was not found.</returns>
		public int IndexOf(FieldFilter filter)
		{
			return List.IndexOf(filter);
		}

		/// <summary>
		/// Gets a value indicating whether the <see cref="FieldFilterCollection"/>
		/// contains the specified <see cref="FieldFilter"/>.
		/// </summary>
		/// <param name="filter">The <see cref="FieldFilter"/> to check for.</param>
		/// <returns><c>true</c> if the <see cref="FieldFilter"/> was found in
		/// the collection. <c>false</c> if it was not found.</returns>
		public bool Contains(FieldFilter filter)
		{
			return List.Contains(filter);
		}


		/// <summary>
		/// Check if the fieldName is allow by this list.
		/// </summary>
		/// <param name="fieldName">Name of the field.</param>
		/// <returns></returns>
		public bool Allow(string fieldName)
		{
			// The first filter that matches decides the result, so order matters. Insert a
			// narrower filter before a broader one to override it.
			foreach (FieldFilter filter in this)
			{
				if (filter.IsMatch(fieldName))
				{
					if (filter.Type == FieldFilterType.Allow)
						return true;
					else
						return false;
				}
			}

			// Reached when no filter matched. An empty list allows every field, but a non-empty
			// list denies any field it does not match. Example: a list holding one Allow filter
			// for "Title" denies "Owner".
			if (Count == 0)
				return true;
			else
				return false;
		}

		/// <summary>
		/// Check if the fieldName is deny by this list.
		/// </summary>
		/// <param name="fieldName">Name of the field.</param>
		/// <returns></returns>
		public bool Deny(string fieldName)
		{
			// Exact complement of Allow, so an empty list denies nothing and an unmatched field in
			// a non-empty list is denied.
			return !Allow(fieldName);
		}

		#endregion
	}
}
