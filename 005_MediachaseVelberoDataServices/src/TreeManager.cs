/*
 * Keeps hierarchies of meta objects in the meta class's own table, where each node row holds a
 * ParentId, an OutlineLevel, an OutlineNumber (the dot-joined chain of object ids from the root)
 * and an optional ScopeIndex, a flat depth-first position counted separately within each scope.
 * The tree settings come from the class attribute "McTreeRelationInfo" and decide whether a scope
 * field partitions the rows and whether ScopeIndex is kept. The insert methods work out the new
 * position first, then shift later ScopeIndex values with direct SQL, save the node and copy
 * context fields from the parent, all in one transaction. The readers combine a scope filter with
 * a shared cached sorting, and the move methods swap two sibling subtrees' index blocks.
 */
using System;
using System.Globalization;
using System.Data;
using System.Collections.Generic;
using Mediachase.Velbero.Data;
using Mediachase.Velbero.Data.Meta;
using Mediachase.Velbero.Data.Meta.Management;
using Mediachase.Velbero.Data.Sql;

namespace Mediachase.Velbero.Data.Services
{
	#region TreeManager

	public static class TreeManager
	{
		#region Managing Meta Info

		/// <summary>
		/// Resolves the class by name from the current data context's meta model and defers to the
		/// MetaClass overload; only a null name is rejected here.
		/// </summary>
		public static TreeServiceMetaClassInfo GetTreeInfo(string metaClassName)
		{
			if (metaClassName == null)
				throw new ArgumentNullException("metaClassName");
			return GetTreeInfo(DataContext.Current.MetaModel.MetaClasses[metaClassName]);
		}

		public static TreeServiceMetaClassInfo GetTreeInfo(MetaClass metaClass)
		{
			if (metaClass == null)
				throw new ArgumentNullException("metaClass");

			// When the attribute is absent a fresh default TreeServiceMetaClassInfo is returned,
			// so callers get an object either way, but edits to that default are not stored until
			// it is passed to SetTreeInfo.
			return metaClass.Attributes.GetValue<TreeServiceMetaClassInfo>("McTreeRelationInfo", new TreeServiceMetaClassInfo());
		}

		public static void SetTreeInfo(string metaClassName, TreeServiceMetaClassInfo treeInfo)
		{
			if (metaClassName == null)
				throw new ArgumentNullException("metaClassName");
			if (treeInfo == null)
				throw new ArgumentNullException("treeInfo");

			SetTreeInfo(DataContext.Current.MetaModel.MetaClasses[metaClassName], treeInfo);
		}

		public static void SetTreeInfo(MetaClass metaClass, TreeServiceMetaClassInfo treeInfo)
		{
			if (metaClass == null)
				throw new ArgumentNullException("metaClass");
			if (treeInfo == null)
				throw new ArgumentNullException("treeInfo");

			// Tree settings are changed through a meta model edit scope rather than by writing the
			// attribute alone, and SaveChanges on that scope is the step that persists the new
			// value.
			using (MetaClassManagerEditScope scope = DataContext.Current.MetaModel.BeginEdit())
			{
				metaClass.Attributes["McTreeRelationInfo"] = treeInfo;
				scope.SaveChanges();
			}
		}

		#endregion

		/// <summary>
		/// Recomputes every node's ScopeIndex in the class from scratch inside one transaction, so
		/// the indexes can be rebuilt after they have drifted from the outline structure.
		/// </summary>
		public static void RebuildScopeIndex(MetaClass treeOwnerMetaClass)
		{
			using (TransactionScope t = DataContext.Current.BeginTransaction())
			{
				TreeServiceMetaClassInfo treeInfo = GetTreeInfo(treeOwnerMetaClass);

				MetaClass treeMetaClass = treeOwnerMetaClass;

				// Sorting by the scope field first groups each scope's rows together; sorting by
				// OutlineNumber next places every node directly before its descendants, because a
				// prefix such as "3" sorts before "3.7". With no ScopeField an empty sorting
				// element stands in for the first key.
				TreeNode[] nodes = TreeNode.List(treeMetaClass, new SortingElement[] { String.IsNullOrEmpty(treeInfo.ScopeField) ? SortingElement.Empty : SortingElement.Ascending(treeInfo.ScopeField), SortingElement.Ascending("OutlineNumber") });
				int scopeIndex = 0;
				int? scopeObjectId = null;
				foreach (TreeNode node in nodes)
				{
					if (treeInfo.UseScopeIndex)
					{
						// The counter restarts at 1 on the first node, which is why scopeIndex ==
						// 0 is checked (scopeObjectId starts null and would otherwise equal a
						// first node with a null scope), and again whenever the scope changes.
						// Example: scopes 5, 5, 9 get indexes 1, 2, 1.
						if ((scopeIndex == 0) || !(scopeObjectId == node.ScopeObjectId))
						{
							scopeObjectId = node.ScopeObjectId;
							scopeIndex = 1;
						}

						node.ScopeIndex = scopeIndex++;
					}
					else
					{
						// With UseScopeIndex off, every node's index is cleared instead of
						// renumbered.
						node.ScopeIndex = null;
					}

					// Each node is saved on its own; the Commit after the loop applies all of them
					// together.
					node.InnerSave();
				}

				t.Commit();
			}
		}

		#region Internal Methods

		/// <summary>
		/// The tree rows live in the owner class itself, so the class is returned unchanged once it
		/// is known to be non-null.
		/// </summary>
		internal static MetaClass GetTreeMetaClass(MetaClass treeOwnerMetaClas)
		{
			if (treeOwnerMetaClas == null)
				throw new ArgumentNullException("treeOwnerMetaClas");

			return treeOwnerMetaClas;
		}
		/// <summary>
		/// Resolves the owner class by name through DataContext.Current.GetMetaClass.
		/// </summary>
		internal static MetaClass GetTreeMetaClass(string treeOwnerMetaClassName)
		{
			if (treeOwnerMetaClassName == null)
				throw new ArgumentNullException("treeOwnerMetaClassName");

			return DataContext.Current.GetMetaClass(treeOwnerMetaClassName);
		}
		/// <summary>
		/// Returns the owner class name unchanged after the null check, matching the other
		/// GetTreeMetaClass overloads.
		/// </summary>
		internal static string GetTreeMetaClassName(string treeOwnerMetaClassName)
		{
			if (treeOwnerMetaClassName == null)
				throw new ArgumentNullException("treeOwnerMetaClassName");

			return treeOwnerMetaClassName;
		}

		/// <summary>
		/// Cached sorting by ScopeIndex, built lazily with a double-checked lock on the TreeManager
		/// type so that concurrent first calls create it only once. Every caller receives the same
		/// instance, so modifying it would change the ordering of all later queries.
		/// </summary>
		static SortingElementCollection _tmpSoringByIndex = null;

		internal static SortingElementCollection CreateSortingByIndex()
		{
			if (_tmpSoringByIndex == null)
			{
				lock (typeof(TreeManager))
				{
					if (_tmpSoringByIndex == null)
						_tmpSoringByIndex = new SortingElementCollection(new SortingElement[] { SortingElement.Ascending("ScopeIndex") });
				}
			}

			return _tmpSoringByIndex;
		}

		/// <summary>
		/// Same lazy caching as the ScopeIndex sorting, ordering by OutlineNumber for trees that do
		/// not keep ScopeIndex.
		/// </summary>
		static SortingElementCollection _tmpSoringByOutlineNumber = null;
		internal static SortingElementCollection CreateSortingByOutlineNumber()
		{
			if (_tmpSoringByOutlineNumber == null)
			{
				lock (typeof(TreeManager))
				{
					if (_tmpSoringByOutlineNumber == null)
						_tmpSoringByOutlineNumber = new SortingElementCollection(new SortingElement[] { SortingElement.Ascending("OutlineNumber") });
				}
			}

			return _tmpSoringByOutlineNumber;
		}

		/// <summary>
		/// Without a ScopeField the filter is FilterElement.Empty and scopeObjectId is ignored.
		/// Otherwise a null id selects rows whose scope field is null, and a value selects rows
		/// equal to it. Example: ScopeField "ProjectId" and id 42 give ProjectId = 42.
		/// </summary>
		internal static FilterElement CreateScopeFilter(MetaClass treeOwnerMetaClass, int? scopeObjectId)
		{
			TreeServiceMetaClassInfo treeInfo = GetTreeInfo(treeOwnerMetaClass);
			if (String.IsNullOrEmpty(treeInfo.ScopeField))
				return FilterElement.Empty;

			FilterElement fe = scopeObjectId != null ? FilterElement.EqualElement(treeInfo.ScopeField, scopeObjectId.Value) : FilterElement.IsNullElement(treeInfo.ScopeField);
			return fe;
		}

		#endregion

		#region public Methods

		/// <summary>
		/// Example: parent "3.7" and object 12 give "3.7.12"; a null or empty parent gives "12",
		/// which is the outline number of a root node.
		/// </summary>
		public static string CreateOutlineNumber(string parentOutlineNumber, int objectId)
		{
			if (String.IsNullOrEmpty(parentOutlineNumber))
				return objectId.ToString();

			return String.Format(CultureInfo.InvariantCulture, "{0}.{1}", parentOutlineNumber, objectId);
		}

		public static int[] GetAssignedMetaObjectIds(string metaClassName)
		{
			if (metaClassName == null)
				throw new ArgumentNullException("metaClassName");

			return GetAssignedMetaObjectIds(DataContext.Current.MetaModel.MetaClasses[metaClassName]);
		}

		/// <summary>
		/// Returns the ids of objects that have an outline number, meaning they have been placed in
		/// a tree, across all scopes. Duplicates are dropped with ids.Contains, so each id appears
		/// once, in the order TreeNode.List returned it.
		/// </summary>
		public static int[] GetAssignedMetaObjectIds(MetaClass metaClass)
		{
			if (metaClass == null)
				throw new ArgumentNullException("metaClass");

			List<int> ids = new List<int>(255);

			MetaClass treeMetaClass = metaClass;

			TreeNode[] nodes = TreeNode.List(treeMetaClass, new FilterElement[] { FilterElement.IsNotNullElement("OutlineNumber") });

			foreach (TreeNode node in nodes)
			{
				int id = node.ObjectId;
				if (!ids.Contains(id))
					ids.Add(id);
			}

			return ids.ToArray();
		}


		/// <summary>
		/// Passes a null scope, which, when a ScopeField is set, limits the result to nodes whose
		/// scope is null.
		/// </summary>
		internal static TreeNode[] SelectChildTreeNodeObjects(MetaClass treeOwnerMetaClass, string outlineNumber)
		{
			return SelectChildTreeNodeObjects(treeOwnerMetaClass, outlineNumber,null);
		}

		/// <summary>
		/// Returns every descendant by outline prefix, ordered by ScopeIndex. The trailing "."
		/// keeps the prefix exact: "3.1." matches "3.1.5" but not "3.10.5".
		/// </summary>
		internal static TreeNode[] SelectChildTreeNodeObjects(MetaClass treeOwnerMetaClass, string outlineNumber, int? scopeObjectId)
		{
			return TreeNode.List(treeOwnerMetaClass, new FilterElementCollection(new FilterElement[] { new FilterElement("OutlineNumber", FilterElementType.StartsWith, outlineNumber + "."), CreateScopeFilter(treeOwnerMetaClass, scopeObjectId) }), CreateSortingByIndex());
		}

		/// <summary>
		/// Fills the tree fields of metaObject and saves them. A null scopeObjectId leaves the
		/// node's ScopeObjectId as it was loaded rather than clearing it. HasChildren always starts
		/// false; AppendNode sets the flag on the parent afterwards.
		/// </summary>
		private static TreeNode InitTreeNodeObject(MetaObject metaObject, int? parentId, int? scopeObjectId, int? scopeIndex, int outlineLevel, string outlineNumber, bool canHasChildern)
		{
			if (metaObject == null)
				throw new ArgumentNullException("metaObject");

			TreeNode node = new TreeNode(metaObject);
			node.ParentId = parentId;

			if (scopeObjectId != null)
				node.ScopeObjectId = scopeObjectId;

			node.ScopeIndex = scopeIndex;
			node.OutlineLevel = outlineLevel;
			node.OutlineNumber = outlineNumber;
			node.HasChildren = false;

			node.InnerSave();				

			return node;
		}

		/// <summary>
		/// A root node has no parent, so AppendNode takes its scope from metaObject's own scope
		/// field.
		/// </summary>
		public static TreeNode AppendRootNode(MetaClass treeOwnerMetaClass, MetaObject metaObject)
		{
			return AppendNode(treeOwnerMetaClass, null,true, metaObject);
		}

		public static TreeNode AppendNode(MetaClass treeOwnerMetaClass, int? parentMetaObjectId, MetaObject metaObject)
		{
			return AppendNode(treeOwnerMetaClass, parentMetaObjectId, true, metaObject);
		}

		/// <summary>
		/// The scope, the parent node and the outline number are worked out before the transaction
		/// opens. The index shift, the node save, the parent flag and the context copy then commit
		/// together.
		/// </summary>
		public static TreeNode AppendNode(MetaClass treeOwnerMetaClass, int? parentMetaObjectId, bool canHasChildren, MetaObject metaObject)
		{
			if (treeOwnerMetaClass == null)
				throw new ArgumentNullException("treeOwnerMetaClass");

			// Инициализировать объект сервиса иерархий. Громоздко, но читабельно
			TreeServiceMetaClassInfo treeInfo = GetTreeInfo(treeOwnerMetaClass);

			// With a parent, the scope is read from the parent object so that the child joins the
			// parent's tree; without one it is read from metaObject itself.
			int? scopeObjectId = null;
			if (parentMetaObjectId != null)
				scopeObjectId = GetScopeObjectId(treeOwnerMetaClass, parentMetaObjectId);
			else
				scopeObjectId = GetScopeObjectId(metaObject);

			TreeNode parent = null;
			if (parentMetaObjectId != null)
			{
				// When the parent object has no node in this scope yet, GetParentTreeMetaObject
				// appends it as a root first, so the child is attached beneath that new root.
				parent = GetParentTreeMetaObject(treeOwnerMetaClass, parentMetaObjectId.Value, scopeObjectId);
			}

			string parentOutlineNumber = parent == null ? String.Empty : parent.OutlineNumber;

			// The new object's id becomes the last outline segment, so metaObject needs a primary
			// key here; PrimaryKeyId.Value throws when it is null.
			string outlineNumber = CreateOutlineNumber(parentOutlineNumber, metaObject.PrimaryKeyId.Value);

			using (TransactionScope p = DataContext.Current.BeginTransaction())
			{
				// Высчитать индекс куда вставить узел
				int? newNodeIndex = null;
				// Under a parent, the new node goes after the parent and all of its existing
				// descendants. Example: parent at ScopeIndex 4 with 2 descendants gives 4 + 2 + 1
				// = 7. As a root it goes last: 10 nodes in the scope give 11. If the parent's
				// ScopeIndex is null, the sum is null and newNodeIndex.Value throws.
				if (treeInfo.UseScopeIndex)
				{
					if (parent != null)
					{
						int childNodeCount = GetAllChildNodeCount(treeOwnerMetaClass, parentMetaObjectId.Value, scopeObjectId);
						newNodeIndex = parent.ScopeIndex + childNodeCount;

						newNodeIndex = newNodeIndex + 1;
					}
					else
					{
						newNodeIndex = GetAllNodeCount(treeOwnerMetaClass, scopeObjectId) + 1;
					}
					// Увеличить индекс всех последующих узлов на 1
					IncreaseScopeIndexFrom(treeOwnerMetaClass, newNodeIndex.Value, 1, scopeObjectId);
				}
				// The level is 1 for a root and the parent's level plus 1 otherwise; the parent id
				// is stored as given.
				TreeNode n = InitTreeNodeObject(metaObject, parentMetaObjectId, scopeObjectId, newNodeIndex, parent == null ? 1 : (parent.OutlineLevel + 1), outlineNumber, canHasChildren);

				//Увеличить количество узлов родителя
				if (parent != null)
				{
					// The parent is saved again so that its HasChildren flag is set;
					// RemoveAssignedNodes checks this flag before it deletes descendants.
					parent.HasChildren = true;
					parent.InnerSave();
				}


				// Copying runs only when there is a parent and the tree has a scope field or
				// context fields. Because the scope field value is copied from the parent, the
				// object's own scope then matches the scope its node was filed under. metaObject
				// is saved only when SetContextMetaFields reports that it wrote values.
				if (parentMetaObjectId != null && (!String.IsNullOrEmpty(treeInfo.ScopeField) || treeInfo.ContextMetaFields.Count > 0))
				{
					MetaObject parentObject = MetaObjectActivator.CreateInstance(treeOwnerMetaClass, parentMetaObjectId.Value);
					if (SetContextMetaFields(treeInfo, parentObject, metaObject))
						metaObject.Save();
				}

				p.Commit();
				return n;
			} 
		}

		/// <summary>
		/// Увеличить отображающийся индекс у всех узлов начиная с индекса <paramref name="index"/>
		/// </summary>
		/// <param name="treeOwnerMetaClass">Meta класс с интерфейсом ITreeServiceMetaClass</param>
		/// <param name="index">Индефис</param>
		/// <param name="deep">На сколько увеличить</param>
		internal static void IncreaseScopeIndexFrom(MetaClass treeOwnerMetaClass, int index, int deep, int? scopeObjectId)
		{
			MetaClass treeMetaClass = GetTreeMetaClass(treeOwnerMetaClass);
			string sql = String.Format("UPDATE [{0}] SET [{1}] = [{1}] + {3} WHERE [{1}] >= {2} AND {4}",
				treeMetaClass.DataSource.PrimaryTable,
				"ScopeIndex",
				index,
				deep,
				scopeObjectId != null ? String.Format("[ScopeObjectId] = {0}", scopeObjectId) : "[ScopeObjectId] IS NULL");

			SqlHelper.ExecuteNonQuery(SqlContext.Current, CommandType.Text, sql);
		}

		/// <summary>
		/// Уменьшить отображающийся индекс у всех узлов начиная с индекса <paramref name="index"/>
		/// </summary>
		/// <param name="treeOwnerMetaClass">Meta класс с интерфейсом ITreeServiceMetaClass</param>
		/// <param name="index">Индефис</param>
		/// <param name="deep">На сколько уменьшить</param>
		internal static void DecreaseScopeIndexFrom(MetaClass treeOwnerMetaClass, int index, int deep, int? scopeObjectId)
		{
			MetaClass treeMetaClass = GetTreeMetaClass(treeOwnerMetaClass);

			// Mirror of IncreaseScopeIndexFrom, closing a gap of deep positions. Example: index 4
			// and deep 4 lower every row at 4 or above by 4, so the row at 8 moves to 4.
			string sql = String.Format("UPDATE [{0}] SET [{1}] = [{1}] - {3} WHERE [{1}] >= {2}AND {4}",
				treeMetaClass.DataSource.PrimaryTable,
				"ScopeIndex",
				index,
				deep,
				scopeObjectId != null ? String.Format("[ScopeObjectId] = {0}", scopeObjectId) : "[ScopeObjectId] IS NULL");

			SqlHelper.ExecuteNonQuery(SqlContext.Current, CommandType.Text, sql);
		}

		private static TreeNode GetParentTreeMetaObject(MetaClass treeOwnerMetaClass, int parentMetaObjectId, int? scopeObjectId)
		{
			TreeNode tmo = null;
			// The parent's node is looked up by primary key within the child's scope.
			TreeNode[] probablyParentTMO = TreeNode.List(treeOwnerMetaClass, new FilterElement[] { FilterElement.EqualElement("PrimaryKeyId", parentMetaObjectId), CreateScopeFilter(treeOwnerMetaClass, scopeObjectId) });

			if (probablyParentTMO.Length == 0)
			{
				// When no node exists, the parent object is appended as a new root node, so a
				// child can be attached to an object that was not yet in the tree.
				MetaObject parentObject = new MetaObject(treeOwnerMetaClass, parentMetaObjectId);
				tmo = AppendNode(treeOwnerMetaClass, null , true, parentObject);
			}
			else
			{
				if (probablyParentTMO.Length > 1)
				{
					// More than one node for one id in a scope is rejected with ArgumentException.
					throw new ArgumentException("The wrong parentMetaObjectId.", "parentMetaObjectId");
				}
				tmo = probablyParentTMO[0];
			}

			return tmo;
		}

		/// <summary>
		/// Resolves the owner class by name and inserts a node that can have children.
		/// </summary>
		public static TreeNode InsertNodeBefore(string treeOwnerMetaClassName, int refObjectId, MetaObject metaObject)
		{
			return InsertNodeBefore(DataContext.Current.GetMetaClass(treeOwnerMetaClassName), refObjectId, metaObject);
		}

		public static TreeNode InsertNodeBefore(string treeOwnerMetaClassName, int refObjectId, bool canHasChildren, MetaObject metaObject)
		{
			return InsertNodeBefore(DataContext.Current.GetMetaClass(treeOwnerMetaClassName), refObjectId, canHasChildren, metaObject);
		}

		public static TreeNode InsertNodeBefore(MetaClass treeOwnerMetaClass, int refObjectId, MetaObject metaObject)
		{
			return InsertNodeBefore(treeOwnerMetaClass, refObjectId,true, metaObject);
		}

		/// <summary>
		/// Places the new node as the sibling immediately before refObjectId, under the same parent
		/// and at the same level. The scope is read from the reference object. Indexing [0] throws
		/// when the reference has no node in that scope.
		/// </summary>
		public static TreeNode InsertNodeBefore(MetaClass treeOwnerMetaClass, int refObjectId, bool canHasChildren, MetaObject metaObject)
		{
			if (treeOwnerMetaClass == null)
				throw new ArgumentNullException("treeOwnerMetaClass");

			TreeServiceMetaClassInfo treeInfo = GetTreeInfo(treeOwnerMetaClass);

			int? scopeObjectId = GetScopeObjectId(treeOwnerMetaClass, refObjectId);

			TreeNode refNode = TreeNode.List(treeOwnerMetaClass, new FilterElement[] { FilterElement.EqualElement("PrimaryKeyId", refObjectId), CreateScopeFilter(treeOwnerMetaClass, scopeObjectId) })[0];
			// The sibling keeps the reference's parent prefix and adds its own id. Example:
			// reference "3.7" gives prefix "3" and then "3.12"; for a root reference "7",
			// LastIndexOf returns -1, Math.Max turns it into 0, and the empty prefix gives "12".
			string outlineNumber = CreateOutlineNumber(refNode.OutlineNumber.Substring(0, Math.Max(0, refNode.OutlineNumber.LastIndexOf('.'))), metaObject.PrimaryKeyId.Value);

			using (TransactionScope p = DataContext.Current.BeginTransaction())
			{
				int? newNodeIndex = null;

				if (treeInfo.UseScopeIndex)
				{
					// The new node takes the reference's own index, and the reference with its
					// subtree and everything after it moves up by one. Example: reference at 5
					// gives the new node 5 and moves the reference to 6.
					newNodeIndex = refNode.ScopeIndex;
					IncreaseScopeIndexFrom(treeOwnerMetaClass, newNodeIndex.Value, 1, scopeObjectId);
				}

				TreeNode n = InitTreeNodeObject(metaObject, refNode.ParentId, scopeObjectId, newNodeIndex, refNode.OutlineLevel, outlineNumber,canHasChildren);

				int? parent = refNode.ParentId;
				// Context fields come from the parent shared with the reference node; a root
				// reference has no parent, so nothing is copied.
				if (parent != null && (!String.IsNullOrEmpty(treeInfo.ScopeField) || treeInfo.ContextMetaFields.Count > 0))
				{
					MetaObject parentObject = MetaObjectActivator.CreateInstance(treeOwnerMetaClass, parent.Value);
					if (SetContextMetaFields(treeInfo, parentObject, metaObject))
						metaObject.Save();
				}

				p.Commit();
				return n;
			} 
		}

		/// <summary>
		/// Resolves the owner class by name and inserts a node that can have children.
		/// </summary>
		public static TreeNode InsertNodeAfter(string treeOwnerMetaClassName, int refObjectId, MetaObject metaObject)
		{
			return InsertNodeAfter(DataContext.Current.GetMetaClass(treeOwnerMetaClassName), refObjectId, metaObject);
		}

		public static TreeNode InsertNodeAfter(string treeOwnerMetaClassName, int refObjectId, bool canHasChildren, MetaObject metaObject)
		{
			return InsertNodeAfter(DataContext.Current.GetMetaClass(treeOwnerMetaClassName), refObjectId, canHasChildren, metaObject);
		}

		public static TreeNode InsertNodeAfter(MetaClass treeOwnerMetaClass, int refObjectId, MetaObject metaObject)
		{
			return InsertNodeAfter(treeOwnerMetaClass, refObjectId, true, metaObject);
		}

		/// <summary>
		/// Places the new node as the sibling immediately after refObjectId and its whole subtree,
		/// with the same parent, level and scope as the reference.
		/// </summary>
		public static TreeNode InsertNodeAfter(MetaClass treeOwnerMetaClass, int refObjectId, bool canHasChildren, MetaObject metaObject)
		{
			if (treeOwnerMetaClass == null)
				throw new ArgumentNullException("treeOwnerMetaClass");

			TreeServiceMetaClassInfo treeInfo = GetTreeInfo(treeOwnerMetaClass);

			int? scopeObjectId = GetScopeObjectId(treeOwnerMetaClass, refObjectId);

			TreeNode refNode = TreeNode.List(treeOwnerMetaClass, new FilterElement[] { FilterElement.EqualElement("PrimaryKeyId", refObjectId), CreateScopeFilter(treeOwnerMetaClass, scopeObjectId) })[0];
			string outlineNumber = CreateOutlineNumber(refNode.OutlineNumber.Substring(0, Math.Max(0, refNode.OutlineNumber.LastIndexOf('.'))), metaObject.PrimaryKeyId.Value);

			using (TransactionScope p = DataContext.Current.BeginTransaction())
			{
				int? newNodeIndex = null;

				if (treeInfo.UseScopeIndex)
				{
					// The new index skips the reference and all of its descendants. Example:
					// reference at 5 with 3 descendants gives 5 + 1 + 3 = 9, and rows at 9 and
					// above shift up by one to make room.
					int? indexAfterRefNode = refNode.ScopeIndex + 1;

					int refNodeChildNodeCount = GetAllChildNodeCount(treeOwnerMetaClass, refObjectId, scopeObjectId);

					newNodeIndex = indexAfterRefNode + refNodeChildNodeCount;
					IncreaseScopeIndexFrom(treeOwnerMetaClass, newNodeIndex.Value, 1, scopeObjectId);
				}

				TreeNode n = InitTreeNodeObject(metaObject, refNode.ParentId, scopeObjectId, newNodeIndex, refNode.OutlineLevel, outlineNumber,canHasChildren);

				int? parent = refNode.ParentId;
				if (parent != null && (!String.IsNullOrEmpty(treeInfo.ScopeField) || treeInfo.ContextMetaFields.Count > 0))
				{
					MetaObject parentObject = MetaObjectActivator.CreateInstance(treeOwnerMetaClass, parent.Value);
					if (SetContextMetaFields(treeInfo, parentObject, metaObject))
						metaObject.Save();
				}

				p.Commit();
				return n;
			} 
		}

		/// <summary>
		/// Copies the tree's scope field and its context fields from srcObject to destObject
		/// without saving either object. It returns false only when the tree has neither a scope
		/// field nor context fields, and returns true otherwise, even if the copied values were
		/// already equal.
		/// </summary>
		public static bool SetContextMetaFields(TreeServiceMetaClassInfo treeInfo, MetaObject srcObject, MetaObject destObject)
		{
			if (treeInfo == null)
				throw new ArgumentNullException("treeInfo");
			if (srcObject == null)
				throw new ArgumentNullException("srcObject");
			if (destObject == null)
				throw new ArgumentNullException("destObject");

			if (String.IsNullOrEmpty(treeInfo.ScopeField) && treeInfo.ContextMetaFields.Count == 0)
				return false;

			// The scope field is copied without a Contains check, so both objects need that
			// property; context fields that destObject lacks are skipped.
			if (!String.IsNullOrEmpty(treeInfo.ScopeField))
				destObject.Properties[treeInfo.ScopeField].Value = srcObject.Properties[treeInfo.ScopeField].Value;

			foreach (string contextFieldName in treeInfo.ContextMetaFields)
			{
				if (destObject.Properties.Contains(contextFieldName))
					destObject.Properties[contextFieldName].Value = srcObject.Properties[contextFieldName].Value;
			}

			return true;
		}
		/// <summary>
		/// Высчитывает количество всех подчиненных узлов
		/// </summary>
		/// <param name="node"></param>
		/// <returns></returns>
		public static int GetAllChildNodeCount(TreeNode node)
		{
			if (node == null)
				throw new ArgumentNullException("node");

			TreeServiceMetaClassInfo treeClassInfo = GetTreeInfo(node.InnerObject.GetMetaType());

			MetaClass treeOwnerMetaClass = node.InnerObject.GetMetaType();
			MetaClass treeMetaClass = GetTreeMetaClass(treeOwnerMetaClass);

			return MetaObject.GetTotalCount(treeMetaClass, new FilterElement[] { CreateScopeFilter(treeOwnerMetaClass, node.ScopeObjectId), new FilterElement("OutlineNumber", FilterElementType.StartsWith, node.OutlineNumber + "."), new FilterElement("OutlineLevel", FilterElementType.Greater, node.OutlineLevel) });
		}

		public static int GetAllChildNodeCount(MetaObject ownerMetaObject)
		{
			if (ownerMetaObject == null)
				throw new ArgumentNullException("ownerMetaObject");

			TreeServiceMetaClassInfo treeClassInfo = GetTreeInfo(ownerMetaObject.GetMetaType());


			// The count is limited to the scope read from the object's own scope field.
			int? scopeObjectId = GetScopeObjectId(ownerMetaObject);

			return GetAllChildNodeCount(ownerMetaObject.GetMetaType(),  ownerMetaObject.PrimaryKeyId.Value,scopeObjectId);
		}

		public static int GetAllChildNodeCount(string treeOwnerMetaClassName, int objectId)
		{
			if (treeOwnerMetaClassName == null)
				throw new ArgumentNullException("treeOwnerMetaClassName");

			// Counts with a null scope, which with a ScopeField means nodes whose scope is null.
			return GetAllChildNodeCount(DataContext.Current.GetMetaClass(treeOwnerMetaClassName), objectId,null);
		}

		public static int GetAllChildNodeCount(string treeOwnerMetaClassName, int objectId, int? scopeObjectId)
		{
			if (treeOwnerMetaClassName == null)
				throw new ArgumentNullException("treeOwnerMetaClassName");

			return GetAllChildNodeCount(DataContext.Current.GetMetaClass(treeOwnerMetaClassName), objectId, scopeObjectId);
		}

		public static int GetAllChildNodeCount(MetaClass treeOwnerMetaClass, int objectId)
		{
			return GetAllChildNodeCount(treeOwnerMetaClass, objectId,null);
		}

		public static int GetAllChildNodeCount(MetaClass treeOwnerMetaClass, int objectId, int? scopeObjectId)
		{
			if (treeOwnerMetaClass == null)
				throw new ArgumentNullException("treeOwnerMetaClass");

			MetaClass treeMetaClass = treeOwnerMetaClass;

			return TreeNode.GetTotalCount(treeMetaClass, new FilterElement[] {
				new OrBlockFilterElement(
					new FilterElement("OutlineNumber", FilterElementType.Like, String.Format("%.{0}.%", objectId)),
					new FilterElement("OutlineNumber", FilterElementType.Like, String.Format("{0}.%", objectId)))
				, CreateScopeFilter(treeOwnerMetaClass, scopeObjectId)});
		}

		public static int GetAllNodeCount(string treeOwnerMetaClassName)
		{
			return GetAllNodeCount(treeOwnerMetaClassName, null);
		}

		public static int GetAllNodeCount(MetaClass treeOwnerMetaClass)
		{
			return GetAllNodeCount(treeOwnerMetaClass, null);
		}

		public static int GetAllNodeCount(string treeOwnerMetaClassName, int? scopeObjectId)
		{
			if (treeOwnerMetaClassName == null)
				throw new ArgumentNullException("treeOwnerMetaClassName");

			return GetAllNodeCount(DataContext.Current.GetMetaClass(treeOwnerMetaClassName),scopeObjectId);
		}

		/// <summary>
		/// Counts every node in the scope; AppendNode uses this count to place a new root last.
		/// </summary>
		public static int GetAllNodeCount(MetaClass treeOwnerMetaClass, int? scopeObjectId)
		{
			if (treeOwnerMetaClass == null)
				throw new ArgumentNullException("treeOwnerMetaClass");

			MetaClass treeMetaClass = treeOwnerMetaClass;

			return TreeNode.GetTotalCount(treeMetaClass, new FilterElement[] { CreateScopeFilter(treeOwnerMetaClass, scopeObjectId) });
		}

		public static TreeNode[] GetRootNodes(string treeOwnerMetaClassName)
		{
			if (treeOwnerMetaClassName == null)
				throw new ArgumentNullException("treeOwnerMetaClassName");

			return GetRootNodes(DataContext.Current.MetaModel.MetaClasses[treeOwnerMetaClassName], null);
		}

		public static TreeNode[] GetRootNodes(MetaClass treeOwnerMetaClass)
		{
			if (treeOwnerMetaClass == null)
				throw new ArgumentNullException("treeOwnerMetaClass");
			
			return GetRootNodes(treeOwnerMetaClass, null);
		}

		public static TreeNode[] GetRootNodes(string treeOwnerMetaClassName, int? scopeObjectId)
		{
			if (treeOwnerMetaClassName == null)
				throw new ArgumentNullException("treeOwnerMetaClassName");

			return GetRootNodes(DataContext.Current.MetaModel.MetaClasses[treeOwnerMetaClassName], scopeObjectId);
		}
		/// <summary>
		/// Roots are the nodes with a null ParentId, returned in ScopeIndex order.
		/// </summary>
		public static TreeNode[] GetRootNodes(MetaClass treeOwnerMetaClass, int? scopeObjectId)
		{
			if (treeOwnerMetaClass == null)
				throw new ArgumentNullException("treeOwnerMetaClass");

			MetaClass treeMetaClass = treeOwnerMetaClass;

			TreeNode[] nodes = TreeNode.List(treeMetaClass, new FilterElementCollection(new FilterElement[] { FilterElement.IsNullElement("ParentId"),CreateScopeFilter(treeOwnerMetaClass, scopeObjectId) }), CreateSortingByIndex());

			return nodes;
		}

		public static TreeNode GetAssignedNode(string treeOwnerMetaClassName, int objectId)
		{
			if (treeOwnerMetaClassName == null)
				throw new ArgumentNullException("treeOwnerMetaClassName");

			return GetAssignedNode(DataContext.Current.MetaModel.MetaClasses[treeOwnerMetaClassName], objectId);
		}

		/// <summary>
		/// Wraps the object with this id in a TreeNode directly, without listing the tree rows or
		/// applying any scope filter.
		/// </summary>
		public static TreeNode GetAssignedNode(MetaClass treeOwnerMetaClass, int objectId)
		{
			if (treeOwnerMetaClass == null)
				throw new ArgumentNullException("treeOwnerMetaClass");

			return new TreeNode(new MetaObject(treeOwnerMetaClass, objectId));
		}

		public static TreeNode GetAssignedNode(MetaObject ownerMetaObject)
		{
			if (ownerMetaObject == null)
				throw new ArgumentNullException("ownerMetaObject");

			return new TreeNode(ownerMetaObject);
		}

		public static TreeNode[] GetChildNodes(string treeOwnerMetaClassName, int objectId)
		{
			return GetChildNodes(treeOwnerMetaClassName, objectId,null);
		}

		public static TreeNode[] GetChildNodes(MetaClass treeOwnerMetaClass, int objectId)
		{
			return GetChildNodes(treeOwnerMetaClass, objectId, null);
		}


		public static TreeNode[] GetChildNodes(string treeOwnerMetaClassName, int objectId, int? scopeObjectId)
		{
			if (treeOwnerMetaClassName == null)
				throw new ArgumentNullException("treeOwnerMetaClassName");

			return GetChildNodes(DataContext.Current.GetMetaClass(treeOwnerMetaClassName), objectId, scopeObjectId);
		}

		/// <summary>
		/// Returns only direct children, matched on ParentId, in ScopeIndex order; GetAllChildNodes
		/// returns the whole subtree instead.
		/// </summary>
		public static TreeNode[] GetChildNodes(MetaClass treeOwnerMetaClass, int objectId, int? scopeObjectId)
		{
			if (treeOwnerMetaClass == null)
				throw new ArgumentNullException("treeOwnerMetaClass");

			MetaClass treeMetaClass = treeOwnerMetaClass;

			TreeNode[] nodes = TreeNode.List(treeMetaClass, new FilterElementCollection(new FilterElement[] { FilterElement.EqualElement("ParentId", objectId),CreateScopeFilter(treeOwnerMetaClass, scopeObjectId) }), CreateSortingByIndex());

			return nodes;
		}

		public static TreeNode[] GetChildNodes(MetaObject ownerMetaObject)
		{
			if (ownerMetaObject == null)
				throw new ArgumentNullException("ownerMetaObject");

			TreeServiceMetaClassInfo treeClassInfo = GetTreeInfo(ownerMetaObject.GetMetaType());

			// The children are filtered by the scope read from the object's own scope field.
			int? scopeObjectId = GetScopeObjectId(ownerMetaObject);

			return GetChildNodes(ownerMetaObject.GetMetaType(), ownerMetaObject.PrimaryKeyId.Value, scopeObjectId);
		}

		/// <summary>
		/// Uses the node's own owner class, object id and scope.
		/// </summary>
		public static TreeNode[] GetChildNodes(TreeNode node)
		{
			if (node == null)
				throw new ArgumentNullException("node");

			MetaClass treeOwnerMetaClass = node.GetTreeOwnerMetaClass();

			return GetChildNodes(treeOwnerMetaClass,node.ObjectId,node.ScopeObjectId);
		}

		public static TreeNode[] GetAllNodes(string treeOwnerMetaClassName)
		{
			if (treeOwnerMetaClassName == null)
				throw new ArgumentNullException("treeOwnerMetaClassName");

			return GetAllNodes(DataContext.Current.MetaModel.MetaClasses[treeOwnerMetaClassName]);
		}

		public static TreeNode[] GetAllNodes(MetaClass treeOwnerMetaClass)
		{
			if (treeOwnerMetaClass == null)
				throw new ArgumentNullException("treeOwnerMetaClass");

			return GetAllNodes(treeOwnerMetaClass, null);
		}

		public static TreeNode[] GetAllNodes(string treeOwnerMetaClassName, int? scopeObjectId)
		{
			if (treeOwnerMetaClassName == null)
				throw new ArgumentNullException("treeOwnerMetaClassName");

			return GetAllNodes(DataContext.Current.MetaModel.MetaClasses[treeOwnerMetaClassName],scopeObjectId);
		}

		/// <summary>
		/// Lists the whole scope sorted by ScopeIndex, whether or not the tree keeps ScopeIndex.
		/// </summary>
		public static TreeNode[] GetAllNodes(MetaClass treeOwnerMetaClass, int? scopeObjectId)
		{
			if (treeOwnerMetaClass == null)
				throw new ArgumentNullException("treeOwnerMetaClass");

			MetaClass treeMetaClass = treeOwnerMetaClass;

			TreeNode[] nodes = TreeNode.List(treeMetaClass, new FilterElementCollection(new FilterElement[] { CreateScopeFilter(treeOwnerMetaClass, scopeObjectId) }),CreateSortingByIndex());

			return nodes;
		}

		/// <summary>
		/// Получает путь к объекту(включая родителей)
		/// </summary>
		/// <param name="pointNode">pointNode</param>
		/// <returns></returns>
		public static TreeNode[] GetPathToNode(string treeOwnerMetaClassName, TreeNode pointNode)
		{
			if (treeOwnerMetaClassName == null)
				throw new ArgumentNullException("treeOwnerMetaClassName");

			return GetPathToNode(DataContext.Current.MetaModel.MetaClasses[treeOwnerMetaClassName], pointNode);
		}

		/// <summary>
		/// Returns the ancestors of pointNode from the root down, excluding pointNode itself.
		/// Example: "3.7.12" splits into 3, 7 and 12; those three nodes load sorted by level, and
		/// the last one is dropped, giving 3 and 7.
		/// </summary>
		public static TreeNode[] GetPathToNode(MetaClass treeOwnerMetaClass, TreeNode pointNode)
		{
			if (treeOwnerMetaClass == null)
				throw new ArgumentNullException("treeOwnerMetaClass");
			if (pointNode == null)
				throw new ArgumentNullException("pointNode");

			string outlineNumber = pointNode.OutlineNumber;
			string[] outlineNumbers = outlineNumber.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);

			// A single segment is a root, which has no ancestors.
			if (outlineNumbers.Length == 1)
				return new TreeNode[0];


			List<TreeNode> nodes = new List<TreeNode>();

			// The outline segments are passed as strings to an In filter on PrimaryKeyId, and
			// sorting by OutlineLevel puts the root first.
			nodes.AddRange(TreeNode.List(treeOwnerMetaClass, new FilterElementCollection(new FilterElement[] { new FilterElement("PrimaryKeyId", FilterElementType.In, outlineNumbers), CreateScopeFilter(treeOwnerMetaClass, pointNode.ScopeObjectId) }), new SortingElementCollection(new SortingElement[] { new SortingElement("OutlineLevel") })));

			// The count check covers the case where no matching rows are found in the scope.
			if (nodes.Count > 0)
				nodes.RemoveAt(nodes.Count - 1); // Убираем папку, относительно которой стоили

			return nodes.ToArray();
		}

		/// <summary>
		/// Удаляет все подчиненные узлы
		/// <b>Важно</b> В транзакции нужно обновить ScopeIndex
		/// </summary>
		/// <param name="outlineNumberPrefics"></param>
		/// <returns></returns>
		public static int DeleteAllChildNodes(MetaClass treeOwnerMetaClass, string outlineNumberPrefics, int? scopeObjectId)
		{
			int count = 0;
			TreeNode[] nodes = SelectChildTreeNodeObjects(treeOwnerMetaClass, outlineNumberPrefics, scopeObjectId);
			foreach (TreeNode node in nodes)
			{
				node.InnerDelete();
				count++;
			}

			return count;
		}

		/// <summary>
		/// Uses the node's own owner class, outline number and scope.
		/// </summary>
		public static void DeleteNode(TreeNode node)
		{
			if (node == null)
				throw new ArgumentNullException("node");

			DeleteNode(node.GetTreeOwnerMetaClass() , node.OutlineNumber,node.ScopeObjectId);
		}

		public static void DeleteNode(MetaClass treeOwnerMetaClass, string outlineNumber)
		{
			DeleteNode(treeOwnerMetaClass, outlineNumber,null);
		}

		public static void DeleteNode(string treeOwnerMetaClassName, string outlineNumber, int? scopeObjectId)
		{
			if (treeOwnerMetaClassName == null)
				throw new ArgumentNullException("treeOwnerMetaClassName");

			DeleteNode(DataContext.Current.GetMetaClass(treeOwnerMetaClassName), outlineNumber, scopeObjectId);
		}

		/// <summary>
		/// Exactly one node in the scope must carry the outline number; zero or several matches
		/// throw ArgumentException before anything is deleted. Commit runs only after InnerDelete
		/// returns.
		/// </summary>
		public static void DeleteNode(MetaClass treeOwnerMetaClass, string outlineNumber, int? scopeObjectId)
		{
			if (treeOwnerMetaClass == null)
				throw new ArgumentNullException("ownerMetaObject");

			if (outlineNumber == null)
				throw new ArgumentNullException("outlineNumber");

			using (TransactionScope scope = DataContext.Current.BeginTransaction())
			{
				MetaClass treeMetaClass = treeOwnerMetaClass;
				TreeNode[] nodes = TreeNode.List(treeMetaClass, new FilterElement[] { FilterElement.EqualElement("OutlineNumber", outlineNumber), CreateScopeFilter(treeOwnerMetaClass, scopeObjectId) });
				if (nodes.Length != 1)
					throw new ArgumentException("Invalid outlineNumber = " + outlineNumber);

				// Отправить объект в мусорку
				// Its tree service deletes the descendants and lowers the later ScopeIndexes once, by
				// the whole subtree (RemoveAssignedNodes).
				nodes[0].InnerDelete();

				scope.Commit();
			}
		}

		/// <summary>
		/// Удаляет подчиненные узлы объекта objectId META класса treeOwnerMetaClassName
		/// </summary>
		/// <param name="treeOwnerMetaClassName">Имя META класса</param>
		public static void RemoveAssignedNodes(string treeOwnerMetaClassName, int objectId)
		{
			if (treeOwnerMetaClassName == null)
				throw new ArgumentNullException("treeOwnerMetaClassName");

			RemoveAssignedNodes(DataContext.Current.MetaModel.MetaClasses[treeOwnerMetaClassName], objectId, null);
		}

		public static void RemoveAssignedNodes(MetaClass treeOwnerMetaClass, int objectId)
		{
			if (treeOwnerMetaClass == null)
				throw new ArgumentNullException("treeOwnerMetaClass");

			RemoveAssignedNodes(treeOwnerMetaClass, objectId, null);
		}

		public static void RemoveAssignedNodes(string treeOwnerMetaClassName, int objectId, int? scopeObjectId)
		{
			if (treeOwnerMetaClassName == null)
				throw new ArgumentNullException("treeOwnerMetaClassName");

			RemoveAssignedNodes(DataContext.Current.GetMetaClass(treeOwnerMetaClassName), objectId, scopeObjectId);
		}

		/// <summary>
		/// For each node of the object in the scope, the descendants are deleted when HasChildren
		/// is set, and then the later indexes are shifted down. The node's own row is not deleted
		/// here.
		/// </summary>
		public static void RemoveAssignedNodes(MetaClass treeOwnerMetaClass, int objectId, int? scopeObjectId)
		{
			if (treeOwnerMetaClass == null)
				throw new ArgumentNullException("treeOwnerMetaClass");

			MetaClass treeMetaClass = treeOwnerMetaClass;
			TreeNode[] nodes = TreeNode.List(treeMetaClass, new FilterElement[] { FilterElement.EqualElement("PrimaryKeyId", objectId), CreateScopeFilter(treeOwnerMetaClass, scopeObjectId) });

			TreeServiceMetaClassInfo treeInfo = GetTreeInfo(treeOwnerMetaClass);

			foreach (TreeNode node in nodes)
			{
				int deletedSubnodesCount = 0;
				if (node.HasChildren)
				{
					deletedSubnodesCount = DeleteAllChildNodes(treeOwnerMetaClass, node.OutlineNumber, scopeObjectId);
				}
				if (treeInfo.UseScopeIndex && node.ScopeIndex != null)
				{
					// The shift covers the node and all of its deleted descendants. Example: node
					// at 4 with 3 descendants at 5 to 7 gives deep 4, so the row at 8 moves to 4.
					DecreaseScopeIndexFrom(treeOwnerMetaClass, node.ScopeIndex.Value, 1 + deletedSubnodesCount, scopeObjectId);
				}
			}
		}
		/// <summary>
		/// Uses the scope read from the object's own scope field.
		/// </summary>
		public static void RemoveAssignedNodes(MetaObject ownerMetaObject)
		{
			if (ownerMetaObject == null)
				throw new ArgumentNullException("ownerMetaObject");

			TreeServiceMetaClassInfo treeClassInfo = GetTreeInfo(ownerMetaObject.GetMetaType());

			int? scopeObjectId = GetScopeObjectId(ownerMetaObject);

			RemoveAssignedNodes(ownerMetaObject.GetMetaType(), ownerMetaObject.PrimaryKeyId.Value, scopeObjectId);
		}

		public static TreeNode GetNodeByOulineNumber(string treeOwnerMetaClassName, string outlineNumber)
		{
			return GetNodeByOulineNumber(treeOwnerMetaClassName, outlineNumber, null);
		}

		public static TreeNode GetNodeByOulineNumber(MetaClass treeOwnerMetaClass, string outlineNumber)
		{
			return GetNodeByOulineNumber(treeOwnerMetaClass, outlineNumber, null);
		}

		public static TreeNode GetNodeByOulineNumber(string treeOwnerMetaClassName, string outlineNumber, int? scopeObjectId)
		{
			return GetNodeByOulineNumber(DataContext.Current.GetMetaClass(treeOwnerMetaClassName), outlineNumber, scopeObjectId);
		}

		/// <summary>
		/// Checks that both arguments are non-null, then delegates the lookup to
		/// GetTreeNodeObjectByOulineNumber.
		/// </summary>
		public static TreeNode GetNodeByOulineNumber(MetaClass treeOwnerMetaClass, string outlineNumber, int? scopeObjectId)
		{
			if (treeOwnerMetaClass == null)
				throw new ArgumentNullException("treeOwnerMetaClass");

			if (outlineNumber == null)
				throw new ArgumentNullException("outlineNumber");

			TreeNode node = GetTreeNodeObjectByOulineNumber(treeOwnerMetaClass, outlineNumber, scopeObjectId);

			return node;
		}

		/// <summary>
		/// Returns the first node in the scope with exactly this outline number, or null when none
		/// matches; unlike DeleteNode, it does not check that the match is unique.
		/// </summary>
		public static TreeNode GetTreeNodeObjectByOulineNumber(MetaClass treeOwnerMetaClass, string outlineNumber, int? scopeObjectId)
		{
			if (treeOwnerMetaClass == null)
				throw new ArgumentNullException("treeOwnerMetaClass");

			if (outlineNumber == null)
				throw new ArgumentNullException("outlineNumber");

			MetaClass treeMetaClass = treeOwnerMetaClass;
			TreeNode[] nodes = TreeNode.List(treeMetaClass, new FilterElement[] { CreateScopeFilter(treeOwnerMetaClass, scopeObjectId), FilterElement.EqualElement("OutlineNumber", outlineNumber) });

			if (nodes.Length > 0)
				return nodes[0];
			else
				return null;
		}

		/// <summary>
		/// Returns the subtree below the node, excluding the node itself. It is sorted by
		/// ScopeIndex when the tree keeps indexes and by OutlineNumber otherwise, which still lists
		/// each node before its descendants.
		/// </summary>
		public static TreeNode[] GetAllChildNodes(TreeNode node)
		{
			if (node == null)
				throw new ArgumentNullException("node");

			TreeServiceMetaClassInfo treeClassInfo = GetTreeInfo(node.GetTreeOwnerMetaClass());

			MetaClass treeOwnerMetaClass = node.GetTreeOwnerMetaClass();
			MetaClass treeMetaClass = treeOwnerMetaClass;
			TreeNode[] nodes = TreeNode.List(treeMetaClass, new FilterElementCollection(new FilterElement[] { CreateScopeFilter(treeOwnerMetaClass, node.ScopeObjectId), new FilterElement("OutlineNumber", FilterElementType.StartsWith, node.OutlineNumber + "."), new FilterElement("OutlineLevel", FilterElementType.Greater, node.OutlineLevel) }), treeClassInfo.UseScopeIndex ? CreateSortingByIndex() : CreateSortingByOutlineNumber());

			return nodes;
		}

		public static TreeNode[] GetAllChildNodes(string treeOwnerMetaClassName, int objectId)
		{
			return GetAllChildNodes(treeOwnerMetaClassName, objectId,null);
		}

		public static TreeNode[] GetAllChildNodes(MetaClass treeOwnerMetaClass, int objectId)
		{
			return GetAllChildNodes(treeOwnerMetaClass, objectId, null);
		}

		public static TreeNode[] GetAllChildNodes(string treeOwnerMetaClassName, int objectId, int? scopeObjectId)
		{
			if (treeOwnerMetaClassName == null)
				throw new ArgumentNullException("treeOwnerMetaClassName");

			return GetAllChildNodes(DataContext.Current.GetMetaClass(treeOwnerMetaClassName), objectId, scopeObjectId);
		}

		/// <summary>
		/// Uses the same id-segment patterns as GetAllChildNodeCount, so this list and that count
		/// cover the same rows.
		/// </summary>
		public static TreeNode[] GetAllChildNodes(MetaClass treeOwnerMetaClass, int objectId, int? scopeObjectId)
		{
			if (treeOwnerMetaClass == null)
				throw new ArgumentNullException("treeOwnerMetaClass");

			TreeServiceMetaClassInfo treeClassInfo = GetTreeInfo(treeOwnerMetaClass);
			MetaClass treeMetaClass = treeOwnerMetaClass;
			TreeNode[] nodes = TreeNode.List(treeMetaClass, new FilterElementCollection(new FilterElement[] {CreateScopeFilter(treeOwnerMetaClass, scopeObjectId) , 
				new OrBlockFilterElement(
					new FilterElement("OutlineNumber", FilterElementType.Like, String.Format("%.{0}.%", objectId)),
					new FilterElement("OutlineNumber", FilterElementType.Like, String.Format("{0}.%", objectId))) }), 
					
					treeClassInfo.UseScopeIndex ? CreateSortingByIndex() : CreateSortingByOutlineNumber());
			
					return nodes;
		}

		public static TreeNode[] GetAllChildNodes(MetaObject ownerMetaObject)
		{
			if (ownerMetaObject == null)
				throw new ArgumentNullException("ownerMetaObject");

			TreeServiceMetaClassInfo treeClassInfo = GetTreeInfo(ownerMetaObject.GetMetaType());

			int? scopeObjectId = GetScopeObjectId(ownerMetaObject);

			return GetAllChildNodes(ownerMetaObject.GetMetaType(), ownerMetaObject.PrimaryKeyId.Value, scopeObjectId);
		}

		/// <summary>
		/// A null id returns null without loading any object; otherwise the object is created
		/// through the activator and its scope field is read.
		/// </summary>
		public static int? GetScopeObjectId(MetaClass treeOwnerMetaClass, int? objectId)
		{
			if (treeOwnerMetaClass == null)
				throw new ArgumentNullException("treeOwnerMetaClass");

			if (objectId != null)
				return GetScopeObjectId(MetaObjectActivator.CreateInstance(treeOwnerMetaClass, objectId.Value));
			return null;
		}

		public static int? GetScopeObjectId(MetaObject ownerMetaObject)
		{
			if (ownerMetaObject == null)
				throw new ArgumentNullException("ownerMetaObject");

			TreeServiceMetaClassInfo treeInfo = GetTreeInfo(ownerMetaObject.GetMetaType());

			// Without a ScopeField the result is null, which CreateScopeFilter ignores anyway.
			int? scopeObjectId = !String.IsNullOrEmpty(treeInfo.ScopeField) ? ownerMetaObject.Properties[treeInfo.ScopeField].GetValue<int?>() : null;

			return scopeObjectId;
		}

		/// <summary>
		/// Смещает узел на одну позицию вниз
		/// </summary>
		/// <param name="treeOwnerMetaClass"></param>
		/// <param name="primaryKeyId"></param>
		/// <returns></returns>
		public static bool IncreaseScopeIndex(MetaClass treeOwnerMetaClass, int primaryKeyId)
		{
			if (treeOwnerMetaClass == null)
				throw new ArgumentNullException("treeOwnerMetaClass");

			MetaObject obj = new MetaObject(treeOwnerMetaClass, primaryKeyId);
			TreeServiceMetaClassInfo treeInfo = GetTreeInfo(treeOwnerMetaClass);

			if (!treeInfo.UseScopeIndex)
				throw new NotSupportedException("Set TreeInfo.UseScopeIndex is equal True to use the IncreaseScopeIndex method");

			using (TransactionScope t = DataContext.Current.BeginTransaction())
			{
				TreeNode node = new TreeNode(obj);
				if (node.ScopeIndex == null)
					throw new NotSupportedException("ScopeIndex is equal Null.");

				// Получить следующий idx
				MetaClass treeMetaClass = treeOwnerMetaClass;
				// The next sibling is a node at the same level with the same parent (a null parent
				// for roots), a greater index and the same scope. The ascending sort makes
				// nodes[0] the nearest one.
				TreeNode[] nodes = TreeNode.List(treeMetaClass, new FilterElementCollection(new FilterElement[] { FilterElement.EqualElement("OutlineLevel", node.OutlineLevel), node.ParentId == null ? FilterElement.IsNullElement("ParentId") : FilterElement.EqualElement("ParentId", node.ParentId), new FilterElement("ScopeIndex", FilterElementType.Greater, node.ScopeIndex.Value), CreateScopeFilter(treeOwnerMetaClass, node.ScopeObjectId) }), CreateSortingByIndex());

				// Nothing has been written yet, so leaving the transaction without Commit changes
				// nothing.
				if (nodes.Length == 0)
					return false;

				TreeNode nextNode = nodes[0];

				// получить количество дочерних в текущем и в следующем
				int childCount = GetAllChildNodeCount(treeOwnerMetaClass, primaryKeyId, node.ScopeObjectId);
				int nextChildCount = GetAllChildNodeCount(treeOwnerMetaClass, nextNode.ObjectId, node.ScopeObjectId);

				// Изменить текущий и следующий + дочерние
				SqlScript script = new SqlScript();

				string tableName = treeOwnerMetaClass.DataSource.PrimaryTable;


				// Текущий
				script.AppendFormat("UPDATE [{1}] {0}", Environment.NewLine, tableName);
				script.AppendFormat("SET ScopeIndex = ScopeIndex + @NextChildCount + 1{0}", Environment.NewLine);
				script.AppendLine("WHERE");
				// Each UPDATE matches the node itself and every row whose outline starts with its
				// number plus a dot, which is the whole subtree.
				script.AppendLine("OutlineNumber LIKE (@CurrOutlineNumber + N'.%')  OR OutlineNumber = @CurrOutlineNumber");
				script.AppendLine();

				// Следующий
				script.AppendFormat("UPDATE [{1}] {0}", Environment.NewLine, tableName);
				script.AppendLine("SET ScopeIndex = ScopeIndex - @CurrChildCount - 1");
				script.AppendLine("WHERE ");
				script.AppendLine("OutlineNumber LIKE (@NextOutlineNumber + N'.%') OR OutlineNumber = @NextOutlineNumber");

				// Outline numbers and counts go in as parameters; only the table name is formatted
				// into the text.
				script.AddParameter("@CurrOutlineNumber", SqlDbType.NVarChar, 255, node.OutlineNumber);
				script.AddParameter("@CurrChildCount", childCount);
				script.AddParameter("@NextOutlineNumber", SqlDbType.NVarChar, 255, nextNode.OutlineNumber);
				script.AddParameter("@NextChildCount", nextChildCount);

				script.Execute();

				t.Commit();
				return true;
			} 
		}

		/// <summary>
		/// Смещает узел на одну позицию вверх
		/// </summary>
		/// <param name="treeOwnerMetaClass"></param>
		/// <param name="primaryKeyId"></param>
		/// <returns></returns>
		public static bool DecreaseScopeIndex(MetaClass treeOwnerMetaClass, int primaryKeyId)
		{
			if (treeOwnerMetaClass == null)
				throw new ArgumentNullException("treeOwnerMetaClass");

			MetaObject obj = new MetaObject(treeOwnerMetaClass, primaryKeyId);
			TreeServiceMetaClassInfo treeInfo = GetTreeInfo(treeOwnerMetaClass);

			if (!treeInfo.UseScopeIndex)
				throw new NotSupportedException("Set TreeInfo.UseScopeIndex is equal True to use the IncreaseScopeIndex method");

			using (TransactionScope t = DataContext.Current.BeginTransaction())
			{
				TreeNode node = new TreeNode(obj);
				if (node.ScopeIndex == null)
					throw new NotSupportedException("ScopeIndex is equal Null.");

				// Получить предыдущий idx
				MetaClass treeMetaClass = treeOwnerMetaClass;
				// Same sibling filter as in IncreaseScopeIndex, but selecting smaller indexes.
				TreeNode[] nodes = TreeNode.List(treeMetaClass, new FilterElementCollection(new FilterElement[] { FilterElement.EqualElement("OutlineLevel", node.OutlineLevel), node.ParentId == null ? FilterElement.IsNullElement("ParentId") : FilterElement.EqualElement("ParentId", node.ParentId), new FilterElement("ScopeIndex", FilterElementType.Less, node.ScopeIndex.Value), CreateScopeFilter(treeOwnerMetaClass, node.ScopeObjectId) }), CreateSortingByIndex());

				if (nodes.Length == 0)
					return false;

				// With the ascending sort, the last entry is the sibling closest above the node.
				TreeNode prevNode = nodes[nodes.Length - 1];

				// получить количество дочерних в текущем и в предыдущем
				int childCount = GetAllChildNodeCount(treeOwnerMetaClass, primaryKeyId, node.ScopeObjectId);
				int prevChildCount = GetAllChildNodeCount(treeOwnerMetaClass, prevNode.ObjectId, node.ScopeObjectId);

				// Изменить текущий и предыдущий + дочерние
				SqlScript script = new SqlScript();

				string tableName = treeOwnerMetaClass.DataSource.PrimaryTable;

				// Текущий
				script.AppendFormat("UPDATE [{1}] {0}", Environment.NewLine, tableName);
				script.AppendFormat("SET ScopeIndex = ScopeIndex - @PrevChildCount - 1{0}", Environment.NewLine);
				script.AppendLine("WHERE");
				script.AppendLine("OutlineNumber LIKE (@CurrOutlineNumber + N'.%')  OR OutlineNumber = @CurrOutlineNumber");
				script.AppendLine();


				// Предыдущий
				script.AppendFormat("UPDATE [{1}] {0}", Environment.NewLine, tableName);
				script.AppendLine("SET ScopeIndex = ScopeIndex + @CurrChildCount + 1");
				script.AppendLine("WHERE ");
				script.AppendLine("OutlineNumber LIKE (@PrevOutlineNumber + N'.%') OR OutlineNumber = @PrevOutlineNumber");


				script.AddParameter("@CurrOutlineNumber", SqlDbType.NVarChar, 255, node.OutlineNumber);
				script.AddParameter("@CurrChildCount", childCount);
				script.AddParameter("@PrevOutlineNumber", SqlDbType.NVarChar, 255, prevNode.OutlineNumber);
				script.AddParameter("@PrevChildCount", prevChildCount);

				// Both updates run as one script inside the transaction, so the two blocks change
				// together or not at all.
				script.Execute();
				t.Commit();
				return true;
			} 
		}

		#endregion
	}

	#endregion
}
