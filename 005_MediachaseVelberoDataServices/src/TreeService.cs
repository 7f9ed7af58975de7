using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Mediachase.Velbero.Data.Meta;
using Mediachase.Velbero.Data.Meta.Management;
using Mediachase.Velbero.Data.Sql;

namespace Mediachase.Velbero.Data.Services
{
	/// <summary>
	/// Represent service which realize tree (hierarchical) structure using relation between object (parent->child)
	/// </summary>
	public class TreeService : IBusinessObjectService, IDisposable, IChangeTracking
	{
		#region Const
		/// <summary>
		/// Name of service.
		/// </summary>
		public const string ServiceName = "McTreeRelation";
		/// <summary>
		/// OutlineLevelField
		/// </summary>
		public const string OutlineLevelFieldName = "OutlineLevel";
		/// <summary>
		/// OutlineNumberField
		/// </summary>
		public const string OutlineNumberFieldName = "OutlineNumber";
		/// <summary>
		/// HasChildrenField
		/// </summary>
		public const string HasChildrenFieldName = "HasChildren";
		/// <summary>
		/// ParentIdField
		/// </summary>
		public const string ParentIdFieldName = "ParentId";
		/// <summary>
		/// ScopeIndexField
		/// </summary>
		public const string ScopeIndexFieldName = "ScopeIndex";
		#endregion

		#region Fields
		/// <summary>
		/// The service wraps one owner object; child nodes are kept in memory and written only when
		/// the owner is saved.
		/// </summary>
		BusinessObject _owner;
		TreeNode _currentNode = null;
		Collection<TreeNode> _childNodes = new Collection<TreeNode>();
		/// <summary>
		/// Children removed since the last save wait here so Save can delete them, and their
		/// subtrees, before the remaining children are written.
		/// </summary>
		Collection<TreeNode> _delChildNodes = new Collection<TreeNode>();
		/// <summary>
		/// True on the thread while a tree service deletes its owner's subtree.
		/// </summary>
		[ThreadStatic]
		static bool _deletingSubtree;
		#endregion

		#region TreeService
		/// <summary>
		/// Initializes a new instance of the <see cref="TreeService"/> class.
		/// </summary>
		public TreeService()
		{
		}
		#endregion

		#region Public properties
		/// <summary>
		/// Gets the owner.
		/// </summary>
		/// <value>The owner.</value>
		public BusinessObject Owner
		{
			get { return _owner; }
		}

		/// <summary>
		/// Gets the current node.
		/// </summary>
		/// <value>The current node.</value>
		public TreeNode CurrentNode
		{
			get { return _currentNode; }
		}

		/// <summary>
		/// Gets the scope object id.
		/// </summary>
		/// <value>The scope object id.</value>
		public int? ScopeObjectId
		{
			get
			{
				// Tree settings are read per owner meta class on every call, so a scope field
				// added or removed there takes effect right away.
				TreeServiceMetaClassInfo treeInfo = GetTreeInfo();
				if (!String.IsNullOrEmpty(treeInfo.ScopeField))
					return Owner.Properties[treeInfo.ScopeField].GetValue<int?>();
				return null;
			}
		}
		#endregion


		#region IBusinessObjectService Members
		/// <summary>
		/// A new owner (no primary key yet) gets no current node and no children, so AppendChild,
		/// InsertAfter, InsertBefore, RemoveChild and RemoveAll throw NotAssignedWithTreeException
		/// until it is loaded again with a key.
		/// </summary>
		void IBusinessObjectService.Init(BusinessObject owner)
		{
			_owner = owner;

			if (Owner.PrimaryKeyId != null)
			{
				_currentNode = TreeManager.GetAssignedNode(Owner);
				_currentNode.AssignedWithService = true;

				// The collection is marked unchanged after loading, so IsChanged reports only
				// edits made after Init.
				_childNodes.AddRange(TreeManager.GetChildNodes(Owner));
				foreach (TreeNode treeNode in _childNodes)
				{
					treeNode.AssignedWithService = true;
				}
				((IChangeTracking)_childNodes).AcceptChanges();
			}
		}

		void IBusinessObjectService.PreSave()
		{
		}

		void IBusinessObjectService.Save()
		{
			SaveChildNodes();
		}

		/// <summary>
		/// Saves the child nodes.
		/// </summary>
		protected virtual void SaveChildNodes()
		{
			// The steps run in a fixed order: subtree scope shifts first, then deletes, then saves
			// of the remaining children.
			TreeServiceMetaClassInfo treeInfo = GetTreeInfo();

			if (treeInfo.UseScopeIndex)
			{
				foreach (TreeNode treeNode in _childNodes)
				{
					// Only a child that has descendants and whose ScopeIndex changed needs its
					// subtree shifted in storage; a leaf's own new index is written by InnerSave
					// below.
					if (treeNode.InnerObject.ObjectState == MetaObjectState.Modified &&
						treeNode.InnerObject.Properties[ScopeIndexFieldName].IsChanged &&
						treeNode.HasChildren								
					)
					{
						// For example, moving from 10 to 7 decreases by 3 starting at 10; moving
						// from 7 to 10 increases by 3 starting at 7.
						int before = (int)treeNode.InnerObject.Properties[ScopeIndexFieldName].OriginalValue;
						int after = (int)treeNode.InnerObject.Properties[ScopeIndexFieldName].Value;
						if (before > after)
							TreeManager.DecreaseScopeIndexFrom(Owner.GetMetaType(), before, before - after, treeNode.ScopeObjectId);
						else 
							TreeManager.IncreaseScopeIndexFrom(Owner.GetMetaType(), before, after - before, treeNode.ScopeObjectId);
					}
				}

			}

			foreach (TreeNode treeNode in _delChildNodes)
			{
				// Descendants are removed by outline number prefix before the node itself, so no
				// descendant is left behind with a missing parent.
				if (treeNode.HasChildren)
					TreeManager.DeleteAllChildNodes(Owner.GetMetaType(), treeNode.OutlineNumber, treeNode.ScopeObjectId);
				treeNode.InnerDelete();
			}

			// The pending list is cleared before the saves run, so a later Save does not delete
			// the same nodes again.
			_delChildNodes.Clear();

			foreach (TreeNode treeNode in _childNodes)
			{
				treeNode.InnerSave();
			}
		}

		void IBusinessObjectService.Delete()
		{
			// Deleting the owner removes its tree assignment through TreeManager rather than
			// through the in-memory child list. Its descendants are deleted through their own
			// objects and come back here; the owner's removal already lowers the later indexes by
			// the whole subtree, so theirs does nothing.
			if (_deletingSubtree)
				return;

			_deletingSubtree = true;
			try
			{
				TreeManager.RemoveAssignedNodes(Owner);
			}
			finally
			{
				_deletingSubtree = false;
			}
		}

		void IBusinessObjectService.Clone(BusinessObject destObject)
		{
		}

		#endregion
		#region IChangeTracking Members

		bool IChangeTracking.IsChanged
		{
			get
			{
				// The collection flag covers adds and removes; the loop below also catches a child
				// that was edited in place and not yet saved.
				if (((IChangeTracking)_childNodes).IsChanged)
					return true;

				foreach (TreeNode treeNode in _childNodes)
				{
					if (treeNode.InnerObject.ObjectState != MetaObjectState.Unchanged)
						return true;
				}

				return false;
			}
		}

		/// <summary>
		/// This resets only the collection flag. The children's own object states stay as they are.
		/// </summary>
		void IChangeTracking.AcceptChanges()
		{
			((IChangeTracking)_childNodes).AcceptChanges();
		}

		#endregion

		#region IDispose
		/// <summary>
		/// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
		/// </summary>
		public void Dispose()
		{
			//Calls the inner dispose method.
			Dispose(true);
			//Tells the system that the garbage collector should not call Object.Finalize for this object.
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Releases all references this instance holds to unmanaged objects.
		/// </summary>
		/// <param name="freeManagedResources">
		/// True if the method is called to free all references.
		/// False if the method is called by the object's finalizer.
		/// </param>
		protected virtual void Dispose(bool freeManagedResources)
		{
		}
		#endregion

		#region Public methods
		/// <summary>
		/// Gets the information of tree meta class.
		/// </summary>
		/// <returns></returns>
		public TreeServiceMetaClassInfo GetTreeInfo()
		{
			return TreeManager.GetTreeInfo(Owner.GetMetaType());
		}

		/// <summary>
		/// Gets the child nodes.
		/// </summary>
		/// <returns></returns>
		public TreeNode[] GetChildNodes()
		{
			// The result is a copy, so callers can change the tree while they iterate over it.
			return _childNodes.ToArray();
		}

		/// <summary>
		/// Gets the child node.
		/// </summary>
		/// <param name="objectId">The INNER object id.</param>
		/// <returns></returns>
		public TreeNode GetChildNode(int objectId)
		{
			TreeNode[] childNodes = GetChildNodes();

			foreach (TreeNode item in childNodes)
			{
				// Only direct children held by this service are searched; deeper descendants are
				// not found.
				if (item.ObjectId == objectId)
					return item;
			}

			return null;
		}

		/// <summary>
		/// Gets the child node.
		/// </summary>
		/// <param name="metaObject">The meta object.</param>
		/// <returns></returns>
		public TreeNode GetChildNode(MetaObject metaObject)
		{
			if (metaObject == null)
				throw new ArgumentNullException("metaObject");

			// The object must already have a primary key, or .Value throws
			// InvalidOperationException.
			return GetChildNode(metaObject.PrimaryKeyId.Value);
		}

		/// <summary>
		/// Gets the path from root to current node.
		/// </summary>
		/// <returns></returns>
		public TreeNode[] GetPathToCurrentNode()
		{
			return GetPathToCurrentNode(this.CurrentNode);
		}

		/// <summary>
		/// Gets the path from root to the specified node.
		/// </summary>
		/// <param name="currentNode">The current node.</param>
		/// <returns></returns>
		public TreeNode[] GetPathToCurrentNode(TreeNode currentNode)
		{
			return TreeManager.GetPathToNode(Owner.GetMetaType(), currentNode);
		}

		/// <summary>
		/// Appends a new child node for the current element, after the last child.
		/// </summary>
		/// <param name="newChildObjectId">The new child object id.</param>
		/// <returns></returns>
		public TreeNode AppendChild(int newChildObjectId)
		{
			return AppendChild(newChildObjectId, false);
		}

		/// <summary>
		/// Appends a new child node for the current element, after the last child.
		/// </summary>
		/// <param name="newChild">The new child.</param>
		/// <returns></returns>
		public TreeNode AppendChild(MetaObject newChild)
		{
			return AppendChild(newChild, false);
		}

		/// <summary>
		/// Appends the child.
		/// </summary>
		/// <param name="newChildObjectId">The new child object id.</param>
		/// <param name="isElement">if set to <c>true</c> [is element].</param>
		/// <returns></returns>
		public TreeNode AppendChild(int newChildObjectId, bool isElement)
		{
			MetaObject metaObject = MetaObjectActivator.CreateInstance(Owner.GetMetaType(), newChildObjectId);
			return AppendChild(metaObject, isElement);
		}

		/// <summary>
		/// Appends the child.
		/// </summary>
		/// <param name="newChild">The new child.</param>
		/// <param name="isElement">if set to <c>true</c> [is element].</param>
		/// <returns></returns>
		public TreeNode AppendChild(MetaObject newChild, bool isElement)
		{
			if (newChild == null)
				throw new ArgumentNullException("newChild");

			if (CurrentNode == null)
				throw new NotAssignedWithTreeException();

			TreeServiceMetaClassInfo treeInfo = GetTreeInfo();

			TreeNode newTreeNode = new TreeNode(newChild);

			newTreeNode.ParentId = Owner.PrimaryKeyId.Value;
			newTreeNode.ScopeObjectId = ScopeObjectId;
			newTreeNode.OutlineLevel = CurrentNode.OutlineLevel + 1;
			// The outline number comes from the parent's outline number and the child's primary
			// key, so the child must already have a key.
			newTreeNode.OutlineNumber = TreeManager.CreateOutlineNumber(CurrentNode.OutlineNumber, newChild.PrimaryKeyId.Value);

			if (treeInfo.UseScopeIndex)
			{
				// ScopeIndex orders nodes in document (depth-first) order across the whole scope.
				// The first child comes right after its parent, for example parent 4 gives child
				// 5.
				if (_childNodes.Count == 0)
				{
					newTreeNode.ScopeIndex = CurrentNode.ScopeIndex.Value + 1;            // the position of the new node in the
				}
				// document order among all new and existing descendants of the parent node.
				else if (_childNodes.Count > 0)
				{
					TreeNode lastChild = _childNodes[_childNodes.Count - 1];
					// A new last child goes after the last sibling's whole subtree. For example, a
					// last sibling at 8 with 3 descendants gives 8 + 3 + 1 = 12.
					int countChild = TreeManager.GetAllChildNodeCount(Owner.GetMetaType(), lastChild.ObjectId, ScopeObjectId);
					newTreeNode.ScopeIndex = lastChild.ScopeIndex.Value + countChild + 1;
				}
			}
			else
			{
				newTreeNode.ScopeIndex = null;
			}

			// OnTreeNodeAdding runs before the node joins the list, so context fields are set
			// while the child count has not changed yet.
			OnTreeNodeAdding(newTreeNode);
			_childNodes.Add(newTreeNode);
			OnTreeNodeAdded(newTreeNode);

			return newTreeNode;
		}

		/// <summary>
		/// Inserts the new node after the specified child node.
		/// </summary>
		/// <param name="newChildObjectId">The new child object id.</param>
		/// <param name="refChildObjectId">The ref child object id.</param>
		/// <returns></returns>
		public TreeNode InsertAfter(int newChildObjectId, int refChildObjectId)
		{
			return InsertAfter(newChildObjectId, refChildObjectId, false);
		}

		/// <summary>
		/// Inserts the new node after the specified child node.
		/// </summary>
		/// <param name="newChild">The new child.</param>
		/// <param name="refChild">The ref child.</param>
		/// <returns></returns>
		public TreeNode InsertAfter(MetaObject newChild, MetaObject refChild)
		{
			return InsertAfter(newChild, refChild, false);
		}

		/// <summary>
		/// Inserts the after.
		/// </summary>
		/// <param name="newChildObjectId">The new child object id.</param>
		/// <param name="refChildObjectId">The ref child object id.</param>
		/// <param name="isElement">if set to <c>true</c> [is element].</param>
		/// <returns></returns>
		public TreeNode InsertAfter(int newChildObjectId, int refChildObjectId, bool isElement)
		{
			MetaObject metaObject = MetaObjectActivator.CreateInstance(Owner.GetMetaType(), newChildObjectId);
			MetaObject refMetaObject = MetaObjectActivator.CreateInstance(Owner.GetMetaType(), refChildObjectId);

			return InsertAfter(metaObject, refMetaObject, isElement);
		}

		/// <summary>
		/// Inserts the after.
		/// </summary>
		/// <param name="newChild">The new child.</param>
		/// <param name="refChild">The ref child.</param>
		/// <param name="isElement">if set to <c>true</c> [is element].</param>
		/// <returns></returns>
		public TreeNode InsertAfter(MetaObject newChild, MetaObject refChild, bool isElement)
		{
			if (newChild == null)
				throw new ArgumentNullException("newChild");

			// A null reference child means "append at the end" rather than an error.
			if (refChild == null)
				return AppendChild(newChild, isElement);

			if (CurrentNode == null)
				throw new NotAssignedWithTreeException();

			TreeServiceMetaClassInfo treeInfo = GetTreeInfo();

			TreeNode refTreeNode = GetChildNode(refChild);
			if (refTreeNode == null)
				throw new ArgumentOutOfRangeException("Unknown refChild object.");

			// The list position is taken before the insert; the new node then lands at refIndex +
			// 1.
			int refIndex = _childNodes.IndexOf(refTreeNode);

			TreeNode newTreeNode = new TreeNode(newChild);
			newTreeNode.ParentId = Owner.PrimaryKeyId.Value;
			newTreeNode.ScopeObjectId = ScopeObjectId;
			newTreeNode.OutlineLevel = CurrentNode.OutlineLevel + 1;
			newTreeNode.OutlineNumber = TreeManager.CreateOutlineNumber(CurrentNode.OutlineNumber, newChild.PrimaryKeyId.Value);

			OnTreeNodeAdding(newTreeNode);
			_childNodes.Insert(refIndex + 1, newTreeNode);

			if (treeInfo.UseScopeIndex)
			{
				int childCount = TreeManager.GetAllChildNodeCount(Owner.GetMetaType(), refTreeNode.ObjectId, ScopeObjectId);
				// The new node goes after the reference node's subtree. For example, a reference
				// at 5 with 2 descendants gives 8.
				newTreeNode.ScopeIndex = refTreeNode.ScopeIndex.Value + 1 + childCount;

				// Only the in-memory siblings after the new node are shifted, each by one: the
				// place the new node takes.
				for (int i = refIndex + 2; i < _childNodes.Count; i++)
				{
					_childNodes[i].ScopeIndex = _childNodes[i].ScopeIndex + 1;
				}
			}
			else
			{
				newTreeNode.ScopeIndex = null;
			}

			OnTreeNodeAdded(newTreeNode);
			return newTreeNode;
		}

		/// <summary>
		/// Inserts the new node before the specified child node.
		/// </summary>
		/// <param name="newChildObjectId">The new child object id.</param>
		/// <param name="refChildObjectId">The ref child object id.</param>
		/// <returns></returns>
		public TreeNode InsertBefore(int newChildObjectId, int refChildObjectId)
		{
			return InsertBefore(newChildObjectId, refChildObjectId, false);
		}

		/// <summary>
		/// Inserts the new node before the specified child node.
		/// </summary>
		/// <param name="newChild">The new child.</param>
		/// <param name="refChild">The ref child.</param>
		/// <returns></returns>
		public TreeNode InsertBefore(MetaObject newChild, MetaObject refChild)
		{
			return InsertBefore(newChild, refChild, false);
		}

		/// <summary>
		/// Inserts the new node before the specified child node.
		/// </summary>
		/// <param name="newChildObjectId">The new child object id.</param>
		/// <param name="refChildObjectId">The ref child object id.</param>
		/// <param name="isElement">if set to <c>true</c> [is element].</param>
		/// <returns></returns>
		public TreeNode InsertBefore(int newChildObjectId, int refChildObjectId, bool isElement)
		{
			MetaObject metaObject = MetaObjectActivator.CreateInstance(Owner.GetMetaType(), newChildObjectId);
			MetaObject refMetaObject = MetaObjectActivator.CreateInstance(Owner.GetMetaType(), refChildObjectId);

			return InsertBefore(metaObject, refMetaObject, isElement);
		}

		/// <summary>
		/// Inserts the new node before the specified child node.
		/// </summary>
		/// <param name="newChild">The new child.</param>
		/// <param name="refChild">The ref child.</param>
		/// <param name="isElement">if set to <c>true</c> [is element].</param>
		/// <returns></returns>
		public TreeNode InsertBefore(MetaObject newChild, MetaObject refChild, bool isElement)
		{
			if (newChild == null)
				throw new ArgumentNullException("newChild");

			if (refChild == null)
				return AppendChild(newChild, isElement);

			if (CurrentNode == null)
				throw new NotAssignedWithTreeException();

			TreeServiceMetaClassInfo treeInfo = GetTreeInfo();

			TreeNode refTreeNode = GetChildNode(refChild);
			if (refTreeNode == null)
				throw new ArgumentOutOfRangeException("Unknown refChild object.");

			int refIndex = _childNodes.IndexOf(refTreeNode);

			TreeNode newTreeNode = new TreeNode(newChild);
			newTreeNode.ParentId = Owner.PrimaryKeyId.Value;
			newTreeNode.ScopeObjectId = ScopeObjectId;
			newTreeNode.OutlineLevel = CurrentNode.OutlineLevel + 1;
			newTreeNode.OutlineNumber = TreeManager.CreateOutlineNumber(CurrentNode.OutlineNumber, newChild.PrimaryKeyId.Value);

			OnTreeNodeAdding(newTreeNode);
			_childNodes.Insert(refIndex, newTreeNode);

			if (treeInfo.UseScopeIndex)
			{
				// The new node takes the reference node's index, and the reference and every later
				// sibling move up by one.
				newTreeNode.ScopeIndex = refTreeNode.ScopeIndex.Value;

				// The reference node now sits at refIndex + 1, so the loop shifts the reference
				// and everything after it.
				for (int i = refIndex + 1; i < _childNodes.Count; i++)
				{
					_childNodes[i].ScopeIndex = _childNodes[i].ScopeIndex + 1;
				}
			}
			else
			{
				newTreeNode.ScopeIndex = null;
			}

			OnTreeNodeAdded(newTreeNode);
			return newTreeNode;
		}


		/// <summary>
		/// Called before TreeNode object will be added.
		/// </summary>
		/// <param name="newTreeNode">The new tree node.</param>
		protected virtual void OnTreeNodeAdding(TreeNode newTreeNode)
		{
			SetContextMetaFields(newTreeNode);
		}

		/// <summary>
		/// Sets the context meta fields.
		/// </summary>
		/// <param name="newTreeNode">The tree node.</param>
		protected void SetContextMetaFields(TreeNode newTreeNode)
		{
			if (newTreeNode == null)
				throw new ArgumentNullException("newTreeNode");

			TreeServiceMetaClassInfo treeInfo = GetTreeInfo();

			// The child copies its context fields from the owner, as defined by the tree settings.
			TreeManager.SetContextMetaFields(GetTreeInfo(), Owner, newTreeNode.InnerObject);
		}

		/// <summary>
		/// Called after TreeNode object was added.
		/// </summary>
		/// <param name="treeNode">The tree node.</param>
		protected virtual void OnTreeNodeAdded(TreeNode treeNode)
		{
			// HasChildren is recomputed from the in-memory list after each add or remove, and is
			// stored on save.
			CurrentNode.HasChildren = _childNodes.Count > 0;
		}

		/// <summary>
		/// Removes the specified child.
		/// </summary>
		/// <param name="oldChildObjectId">The old child object id.</param>
		public void RemoveChild(int oldChildObjectId)
		{
			MetaObject metaObject = MetaObjectActivator.CreateInstance(Owner.GetMetaType(), oldChildObjectId);
			RemoveChild(metaObject);
		}

		/// <summary>
		/// Removes the specified old child.
		/// </summary>
		/// <param name="oldChild">The old child.</param>
		public void RemoveChild(MetaObject oldChild)
		{
			if (oldChild == null)
				throw new ArgumentNullException("oldChild");

			if (CurrentNode == null)
				throw new NotAssignedWithTreeException();

			TreeNode treeNode = GetChildNode(oldChild);
			// Removing a node that is not a direct child does nothing and raises no error.
			if (treeNode == null)
				return;
			int index = _childNodes.IndexOf(treeNode);

			OnTreeNodeRemoving(treeNode);
			// The node is queued for deletion here; nothing is deleted in storage until Save.
			_delChildNodes.Add(treeNode);
			_childNodes.Remove(treeNode);

			TreeServiceMetaClassInfo treeInfo = GetTreeInfo();

			if (treeInfo.UseScopeIndex)
			{
				int countChild = 0;
				if (treeNode.HasChildren)
					countChild = TreeManager.GetAllChildNodeCount(Owner.GetMetaType(), oldChild.PrimaryKeyId.Value);

				// After Remove, index points at the first sibling that followed the removed node.
				for (int i = index; i < _childNodes.Count; i++)
				{
					_childNodes[i].ScopeIndex = _childNodes[i].ScopeIndex - countChild - 1;
				}
			}

			OnTreeNodeRemoved(treeNode);
		}

		/// <summary>
		/// Removes all child nodes.
		/// </summary>
		public void RemoveAll()
		{
			if (CurrentNode == null)
				throw new NotAssignedWithTreeException();

			// The children are copied to an array first, because RemoveChild changes _childNodes
			// while the loop runs.
			TreeNode[] treeNodes = _childNodes.ToArray();
			foreach (TreeNode treeNode in treeNodes)
			{
				RemoveChild(treeNode.InnerObject);
			}
		}

		/// <summary>
		/// Called before TreeNode object will be deleted.
		/// </summary>
		/// <param name="treeNode">The tree node.</param>
		protected virtual void OnTreeNodeRemoving(TreeNode treeNode)
		{
		}

		/// <summary>
		/// Called after TreeNode object was deleted.
		/// </summary>
		/// <param name="treeNode">The tree node.</param>
		protected virtual void OnTreeNodeRemoved(TreeNode treeNode)
		{
			CurrentNode.HasChildren = _childNodes.Count > 0;
		}
		#endregion
	}
}
