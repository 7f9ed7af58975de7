using System;
using System.Collections;

namespace Mediachase.Velbero.Data.Meta.Management
{
	/// <summary>
	/// Represents attributes that belongs to a data source filtering conditions.
	/// </summary>
	[Serializable]
	public class MetaClassDataSourceConditionCollection : CollectionBase
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="MetaClassDataSourceConditionCollection"/> class.
		/// </summary>
		public MetaClassDataSourceConditionCollection()
		{
		}

		/// <summary>
		/// Inserts the specified index and condition to the collection.
		/// </summary>
		/// <param name="index">The index.</param>
		/// <param name="condition">The condition.</param>
		public void Insert (int index, MetaClassDataSourceCondition condition)
		{
			// The typed wrappers limit the collection to MetaClassDataSourceCondition items. Order
			// matters, since items can be inserted at an index.
			List.Insert(index, condition);
		}

		/// <summary>
		/// Add the specified condition to collection.
		/// </summary>
		/// <param name="condition">The condition.</param>
		/// <returns>Returns added condition index</returns>
		public int Add(MetaClassDataSourceCondition condition) 
		{
			return List.Add(condition);
		} 

		/// <summary>
		/// Add the conditions from specified collection to this collection.
		/// </summary>
		/// <param name="conditions">The conditions.</param>
		public void Add(MetaClassDataSourceConditionCollection conditions)
		{
			// Passing this same collection as the argument throws, because adding during
			// enumeration changes the list being enumerated.
			foreach (MetaClassDataSourceCondition condition in conditions)
				Add(condition);
		}

		/// <summary>
		/// Removes condition from collection.
		/// </summary>
		/// <param name="condition">The condition.</param>
		public void Remove(MetaClassDataSourceCondition condition) 
		{
			// Removes the first matching item. CollectionBase throws if the item is not present.
			List.Remove(condition);
		}		

		/// <summary>
		/// Provides access to condition by index.
		/// </summary>
		public MetaClassDataSourceCondition this[int index]  
		{
			get  
			{
				return ((MetaClassDataSourceCondition) List[index]);
			}
		}

		/// <summary>
		/// Return specified condition index.
		/// </summary>
		/// <param name="condition">The condition.</param>
		/// <returns>Condition index</returns>
		public int IndexOf(MetaClassDataSourceCondition condition)  
		{
			return List.IndexOf(condition);
		}
		
		/// <summary>
		/// Determines whether the collection contains the specified condition.
		/// </summary>
		/// <param name="condition">The condition.</param>
		/// <returns>
		/// 	<c>true</c> if the collection contains the specified condition; otherwise, <c>false</c>.
		/// </returns>
		public bool Contains(MetaClassDataSourceCondition condition)  
		{
			return List.Contains(condition);
		}
	}
}
