using System;
using System.Collections.Generic;
using Mediachase.Velbero.Data.Meta;
using Mediachase.Velbero.Data.Meta.Management;

namespace Mediachase.Velbero.Data.Services
{
	/// <summary>
	/// The place of an object in a tree. The tree fields (ParentId, ScopeObjectId, ScopeIndex,
	/// OutlineLevel, OutlineNumber, HasChildren) are fields of the object's own meta class, so a
	/// node reads and writes them on the inner object and is saved with it.
	/// </summary>
	public class TreeNode
	{
		#region Const
		/// <summary>
		/// ScopeObjectIdField: the copy of the scope field value that the tree queries use.
		/// </summary>
		public const string ScopeObjectIdFieldName = "ScopeObjectId";
		#endregion

		#region Fields
		private MetaObject _innerObject;
		/// <summary>
		/// When true, Save and Delete throw and only InnerSave and InnerDelete write the node: the
		/// tree service that holds it saves it with its container.
		/// </summary>
		private bool _assignedWithService = false;
		#endregion

		#region .ctor
		/// <summary>
		/// Initializes a new instance of the <see cref="TreeNode"/> class.
		/// </summary>
		/// <param name="innerObject">The object placed in the tree.</param>
		public TreeNode(MetaObject innerObject)
		{
			if (innerObject == null)
				throw new ArgumentNullException("innerObject");

			_innerObject = innerObject;
		}
		#endregion

		#region Properties
		/// <summary>
		/// Gets the object placed in the tree.
		/// </summary>
		/// <value>The inner object.</value>
		public MetaObject InnerObject
		{
			get { return _innerObject; }
		}

		/// <summary>
		/// Gets the primary key of the inner object.
		/// </summary>
		/// <value>The object id.</value>
		public int ObjectId
		{
			get { return InnerObject.PrimaryKeyId.Value; }
		}

		/// <summary>
		/// Gets or sets the id of the parent object; null for a root node.
		/// </summary>
		/// <value>The parent id.</value>
		public int? ParentId
		{
			get { return InnerObject.Properties[TreeService.ParentIdFieldName].GetValue<int?>(); }
			set { InnerObject.Properties[TreeService.ParentIdFieldName].Value = value; }
		}

		/// <summary>
		/// Gets or sets the scope object id; null when the tree has no scope field.
		/// </summary>
		/// <value>The scope object id.</value>
		public int? ScopeObjectId
		{
			get { return InnerObject.Properties[ScopeObjectIdFieldName].GetValue<int?>(); }
			set { InnerObject.Properties[ScopeObjectIdFieldName].Value = value; }
		}

		/// <summary>
		/// Gets or sets the position of the node in depth-first order within its scope; null when
		/// the tree does not use the scope index.
		/// </summary>
		/// <value>The scope index.</value>
		public int? ScopeIndex
		{
			get { return InnerObject.Properties[TreeService.ScopeIndexFieldName].GetValue<int?>(); }
			set { InnerObject.Properties[TreeService.ScopeIndexFieldName].Value = value; }
		}

		/// <summary>
		/// Gets or sets the outline level: 1 for a root node; 0 while the object is not in the tree.
		/// </summary>
		/// <value>The outline level.</value>
		public int OutlineLevel
		{
			get { return InnerObject.Properties[TreeService.OutlineLevelFieldName].GetValue<int>(0); }
			set { InnerObject.Properties[TreeService.OutlineLevelFieldName].Value = value; }
		}

		/// <summary>
		/// Gets or sets the outline number: the ids from the root down to the node, joined by dots
		/// (see <see cref="TreeManager.CreateOutlineNumber"/>).
		/// </summary>
		/// <value>The outline number.</value>
		public string OutlineNumber
		{
			get { return InnerObject.Properties[TreeService.OutlineNumberFieldName].GetValue<string>(); }
			set { InnerObject.Properties[TreeService.OutlineNumberFieldName].Value = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether the node has child nodes.
		/// </summary>
		/// <value><c>true</c> if the node has children; otherwise, <c>false</c>.</value>
		public bool HasChildren
		{
			get { return InnerObject.Properties[TreeService.HasChildrenFieldName].GetValue<bool>(false); }
			set { InnerObject.Properties[TreeService.HasChildrenFieldName].Value = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether this node is held by a <see cref="TreeService"/>.
		/// </summary>
		/// <value><c>true</c> if assigned with service; otherwise, <c>false</c>.</value>
		public bool AssignedWithService
		{
			get { return _assignedWithService; }
			internal set { _assignedWithService = value; }
		}
		#endregion

		#region Methods
		/// <summary>
		/// Gets the meta class that owns the tree: the class of the inner object.
		/// </summary>
		/// <returns>The tree owner meta class.</returns>
		public MetaClass GetTreeOwnerMetaClass()
		{
			return InnerObject.GetMetaType();
		}
		#endregion

		#region Save & Delete
		/// <summary>
		/// Saves the inner object, whatever holds the node.
		/// </summary>
		internal void InnerSave()
		{
			InnerObject.Save();
		}

		/// <summary>
		/// Saves the node. A node held by a tree service is saved by its container.
		/// </summary>
		public void Save()
		{
			if (AssignedWithService)
				throw new NotSupportedException("You can not save treenode assigned with service. Use container object Save method.");
			InnerSave();
		}

		/// <summary>
		/// Deletes the inner object, whatever holds the node.
		/// </summary>
		internal void InnerDelete()
		{
			InnerObject.Delete();
		}

		/// <summary>
		/// Deletes the node. A node held by a tree service is deleted through its container.
		/// </summary>
		public void Delete()
		{
			if (AssignedWithService)
				throw new NotSupportedException("You can not delete treenode assigned with service. Use container object Save method.");
			InnerDelete();
		}
		#endregion

		#region List
		/// <summary>
		/// Lists the nodes of the tree owner class that match the filters.
		/// </summary>
		/// <param name="treeMetaClass">The tree owner meta class.</param>
		/// <param name="filters">The filters.</param>
		/// <returns>The nodes.</returns>
		public static TreeNode[] List(MetaClass treeMetaClass, params FilterElement[] filters)
		{
			return CreateNodes(MetaObject.List(treeMetaClass, filters));
		}

		/// <summary>
		/// Lists all nodes of the tree owner class in the given order.
		/// </summary>
		/// <param name="treeMetaClass">The tree owner meta class.</param>
		/// <param name="sorting">The sorting.</param>
		/// <returns>The nodes.</returns>
		public static TreeNode[] List(MetaClass treeMetaClass, params SortingElement[] sorting)
		{
			return CreateNodes(MetaObject.List(treeMetaClass, sorting));
		}

		/// <summary>
		/// Lists the nodes of the tree owner class that match the filters, in the given order.
		/// </summary>
		/// <param name="treeMetaClass">The tree owner meta class.</param>
		/// <param name="filters">The filters.</param>
		/// <param name="sorting">The sorting.</param>
		/// <returns>The nodes.</returns>
		public static TreeNode[] List(MetaClass treeMetaClass, FilterElementCollection filters, SortingElementCollection sorting)
		{
			return CreateNodes(MetaObject.List(treeMetaClass, filters, sorting));
		}

		/// <summary>
		/// Counts the nodes of the tree owner class that match the filters.
		/// </summary>
		/// <param name="treeMetaClass">The tree owner meta class.</param>
		/// <param name="filters">The filters.</param>
		/// <returns>The count.</returns>
		public static int GetTotalCount(MetaClass treeMetaClass, params FilterElement[] filters)
		{
			return MetaObject.GetTotalCount(treeMetaClass, filters);
		}

		private static TreeNode[] CreateNodes(MetaObject[] metaObjects)
		{
			List<TreeNode> nodes = new List<TreeNode>(metaObjects.Length);
			foreach (MetaObject metaObject in metaObjects)
				nodes.Add(new TreeNode(metaObject));
			return nodes.ToArray();
		}
		#endregion
	}
}
