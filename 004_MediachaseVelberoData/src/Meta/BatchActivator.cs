using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Mediachase.Velbero.Data.Sql;
using Mediachase.Velbero.Data.Meta.Management;

namespace Mediachase.Velbero.Data.Meta
{
	/// <summary>
	/// Class which actives Meta objects in batch.
	/// </summary>
	public class BatchActivator
	{
		#region Vars
		/// <summary>
		/// Maps each meta class to the primary keys to load for it. A class key is present only
		/// while its list is non-empty after RemoveItem, though AddItem can add duplicate keys to a
		/// list.
		/// </summary>
		private Dictionary<MetaClass, List<int>> _items = new Dictionary<MetaClass, List<int>>();
		private SqlScript _sqlScript = new SqlScript();
		/// <summary>
		/// Starts true so that a new activator counts as unbuilt until Build runs.
		/// </summary>
		private bool _buildRequired = true;
		#endregion
		#region Constructors
		/// <summary>
		/// Initializes a new instance of the <see cref="BatchActivator"/> class.
		/// </summary>
		public BatchActivator()
		{
		}

    /// <summary>
    /// Rejects a null class name or key array. An empty key array adds nothing, so IsEmpty stays
    /// true.
    /// </summary>
    public BatchActivator(string metaClassName, params int[] primaryKeyIds)
    {
      AddItems(metaClassName, primaryKeyIds);
    }

    public BatchActivator(MetaClass metaClass, params int[] primaryKeyIds)
    {
      AddItems(metaClass, primaryKeyIds);
    }
		#endregion
		#region Properties
		/// <summary>
		/// Gets a value indicating whether this instance is empty.
		/// </summary>
		/// <value><c>true</c> if this instance is empty; otherwise, <c>false</c>.</value>
		public bool IsEmpty
		{
			get
			{
				return (_items.Count == 0);
			}
		}

		/// <summary>
		/// Gets the items.
		/// </summary>
		/// <value>The items.</value>
		protected Dictionary<MetaClass, List<int>> Items
		{
			get { return _items; }
		}

		/// <summary>
		/// Gets or sets the script.
		/// </summary>
		/// <value>The script.</value>
		[XmlIgnore()]
		public SqlScript Script
		{
			get { return _sqlScript; }
			protected set { _sqlScript = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether [build required].
		/// </summary>
		/// <value><c>true</c> if [build required]; otherwise, <c>false</c>.</value>
		[XmlIgnore()]
		public bool BuildRequired
		{
			get { return _buildRequired; }
			protected set { _buildRequired = value; }
		}
		#endregion
		#region Methods
		/// <summary>
		/// Adds the item.
		/// </summary>
		/// <param name="metaClassName">Name of the meta class.</param>
		/// <param name="primaryKeyId">The primary key id.</param>
		public void AddItem(string metaClassName, int primaryKeyId)
		{
			if(metaClassName == null)
				throw new ArgumentNullException ("metaClassName");

			AddItem(DataContext.Current.GetMetaClass(metaClassName), primaryKeyId);
		}

		/// <summary>
		/// Adds the item.
		/// </summary>
		/// <param name="metaClass">The meta class.</param>
		/// <param name="primaryKeyId">The primary key id.</param>
		public void AddItem(MetaClass metaClass, int primaryKeyId)
		{
			if (metaClass == null)
				throw new ArgumentNullException("metaClass");

			// Creates the key list on first use of a class, so every key present in Items maps to
			// a list.
			if (!Items.ContainsKey(metaClass))
				Items.Add(metaClass, new List<int>());

			// Duplicates are not filtered. Adding key 5 twice stores it twice, and it appears
			// twice in the IN filter.
			Items[metaClass].Add(primaryKeyId);

			// Any change to the items makes the last built Script stale until Build runs again.
			BuildRequired = true;
		}

		/// <summary>
		/// Adds the items.
		/// </summary>
		/// <param name="metaClassName">Name of the meta class.</param>
		/// <param name="primaryKeyIds">The primary key ids.</param>
		public void AddItems(string metaClassName, params int[] primaryKeyIds)
		{
			if (metaClassName == null)
				throw new ArgumentNullException("metaClassName");

			if (primaryKeyIds == null)
				throw new ArgumentNullException("primaryKeyIds");

			AddItems(DataContext.Current.GetMetaClass(metaClassName), primaryKeyIds);
		}

		/// <summary>
		/// Adds the items.
		/// </summary>
		/// <param name="metaClass">The meta class.</param>
		/// <param name="primaryKeyIds">The primary key ids.</param>
		public void AddItems(MetaClass metaClass, params int[] primaryKeyIds)
		{
			if (metaClass == null)
				throw new ArgumentNullException("metaClass");

			if (primaryKeyIds == null)
				throw new ArgumentNullException("primaryKeyIds");

			// An empty key array returns before any class entry is created and leaves
			// BuildRequired unchanged.
			if (primaryKeyIds.Length == 0)
				return;

			if (!Items.ContainsKey(metaClass))
				Items.Add(metaClass, new List<int>());

			Items[metaClass].AddRange(primaryKeyIds);

			BuildRequired = true;
		}

		/// <summary>
		/// Removes the item.
		/// </summary>
		/// <param name="metaClassName">Name of the meta class.</param>
		/// <param name="primaryKeyId">The primary key id.</param>
		public void RemoveItem(string metaClassName, int primaryKeyId)
		{
			if(metaClassName == null)
				throw new ArgumentNullException ("metaClassName");

			RemoveItem(DataContext.Current.GetMetaClass(metaClassName), primaryKeyId);
		}

		/// <summary>
		/// Removes the item.
		/// </summary>
		/// <param name="metaClass">The meta class.</param>
		/// <param name="primaryKeyId">The primary key id.</param>
		public void RemoveItem(MetaClass metaClass, int primaryKeyId)
		{
			if (metaClass == null)
				throw new ArgumentNullException("metaClass");

			// List.Remove drops only the first matching key. If key 5 was added twice, one copy
			// remains.
			if (Items.ContainsKey(metaClass))
				Items[metaClass].Remove(primaryKeyId);

			// Drops a class whose list became empty, so Build never emits an IN filter with no
			// values.
			if (Items.ContainsKey(metaClass) && Items[metaClass].Count == 0)
				Items.Remove(metaClass);

			// Set even when nothing was removed, which forces a rebuild after any remove call.
			BuildRequired = true;
		}

		/// <summary>
		/// Removes all items.
		/// </summary>
		public void RemoveAllItems()
		{
			Items.Clear();
			BuildRequired = true;
		}

		/// <summary>
		/// Removes the items.
		/// </summary>
		/// <param name="metaClassName">Name of the meta class.</param>
		public void RemoveItems(string metaClassName)
		{
			if (metaClassName == null)
				throw new ArgumentNullException("metaClassName");

			RemoveItems(DataContext.Current.GetMetaClass(metaClassName));
		}

		/// <summary>
		/// Removes the items.
		/// </summary>
		/// <param name="metaClass">The meta class.</param>
		public void RemoveItems(MetaClass metaClass)
		{
			if (metaClass == null)
				throw new ArgumentNullException("metaClass");

			if (Items.ContainsKey(metaClass))
				Items.Remove(metaClass);

			BuildRequired = true;
		}

		/// <summary>
		/// Builds this instance.
		/// </summary>
		public void Build()
		{
			// Clears the script first, so a rebuild replaces the previous SQL rather than
			// appending to it.
			Script.Clear();

			foreach (MetaClass mc in Items.Keys)
			{
				// Each class is filtered on its own table's primary key column.
				string primaryKeyName = mc.GetTableConfig().Primary.PrimaryKey.Name;

				// Emits one select per meta class into the shared Script, in dictionary key order.
				using (SelectCommandBuilder scb = new SelectCommandBuilder(mc.GetTableConfig(),
					new FilterElementCollection(new FilterElement(primaryKeyName, FilterElementType.In, Items[mc])),
					new SortingElementCollection()))
				{
					// The builder writes into this activator's Script, so all the selects end up
					// in a single script.
					scb.Script = Script;
					scb.Build();
				}
			}

			BuildRequired = false;
		}


		/// <summary>
		/// Returns the classes as a snapshot array, so callers cannot change Items through it.
		/// </summary>
		internal MetaClass[] GetMetaClasses()
		{
			List<MetaClass> mcs = new List<MetaClass>(Items.Keys.Count);
			foreach (MetaClass mc in Items.Keys)
			{
				mcs.Add(mc);
			}

			return mcs.ToArray();
		}
		#endregion
	}
}
