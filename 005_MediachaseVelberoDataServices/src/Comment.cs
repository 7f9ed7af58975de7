using System;
using System.Collections.Generic;
using Mediachase.Velbero.Data.Meta;
using Mediachase.Velbero.Data.Meta.Management;

namespace Mediachase.Velbero.Data.Services
{
	/// <summary>
	/// Object for work with comments.
	/// </summary>
	public class Comment : MetaObject
	{
		#region GetAssignedMetaClass
		/// <summary>
		/// Method return assigned metaclass for input commentOwner class.
		/// </summary>
		/// <param name="commentOwnerMetaClass">The comment owner meta class.</param>
		/// <returns></returns>
		public static MetaClass GetAssignedMetaClass(MetaClass commentOwnerMetaClass)
		{
			// A class whose name already ends in "_Comment" is taken as the comment class itself,
			// so passing either the owner class or its comment class gives the same result. For
			// owner "Task" the lookup is "Task_Comment", the name the installer creates.
			if (commentOwnerMetaClass.Name.EndsWith("_Comment"))
				return commentOwnerMetaClass;
			else
				return DataContext.Current.GetMetaClass(String.Format("{0}_Comment", commentOwnerMetaClass.Name));
		}
		#endregion

		/// <summary>
		/// Built lazily by ExtendedProperties and kept for the life of the instance, so properties
		/// added to the class later are not picked up by this object.
		/// </summary>
		private MetaObjectProperty[] _exProperies = null;
		/// <summary>
		/// When true, Save and Delete throw and only InnerSave and InnerDelete reach the base
		/// class. The internal setter means only this assembly can set it.
		/// </summary>
		private bool _assignedWithService = false;

		#region .ctor()
		/// <summary>
		/// Initializes a new instance of the <see cref="Comment"/> class.
		/// </summary>
		/// <param name="commentOwnerMetaClass">The comment owner meta class.</param>
		public Comment(MetaClass commentOwnerMetaClass)
			: base(GetAssignedMetaClass(commentOwnerMetaClass))
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Comment"/> class.
		/// </summary>
		/// <param name="commentOwnerMetaClass">The comment owner meta class.</param>
		/// <param name="options">The options.</param>
		public Comment(MetaClass commentOwnerMetaClass, MetaObjectOptions options)
			: base(GetAssignedMetaClass(commentOwnerMetaClass), options)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Comment"/> class.
		/// </summary>
		/// <param name="commentOwnerMetaClass">The comment owner meta class.</param>
		/// <param name="primaryKeyId">The primary key id.</param>
		public Comment(MetaClass commentOwnerMetaClass, int primaryKeyId)
			:
			base(GetAssignedMetaClass(commentOwnerMetaClass), primaryKeyId)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Comment"/> class.
		/// </summary>
		/// <param name="commentOwnerMetaClass">The comment owner meta class.</param>
		/// <param name="primaryKeyId">The primary key id.</param>
		/// <param name="options">The options.</param>
		public Comment(MetaClass commentOwnerMetaClass, int primaryKeyId, MetaObjectOptions options)
			:
			base(GetAssignedMetaClass(commentOwnerMetaClass), primaryKeyId, options)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Comment"/> class.
		/// </summary>
		/// <param name="commentOwnerMetaClass">The comment owner meta class.</param>
		/// <param name="row">The row.</param>
		public Comment(MetaClass commentOwnerMetaClass, Velbero.Data.Sql.CustomTableRow row)
			:
			base(GetAssignedMetaClass(commentOwnerMetaClass), row)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Comment"/> class.
		/// </summary>
		/// <param name="commentOwnerMetaClass">The comment owner meta class.</param>
		/// <param name="row">The row.</param>
		/// <param name="options">The options.</param>
		public Comment(MetaClass commentOwnerMetaClass, Velbero.Data.Sql.CustomTableRow row, MetaObjectOptions options)
			:
			base(GetAssignedMetaClass(commentOwnerMetaClass), row, options)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Comment"/> class.
		/// </summary>
		/// <param name="commentOwnerMetaClass">The comment owner meta class.</param>
		/// <param name="metaType">Type of the meta.</param>
		/// <param name="primaryKeyId">The primary key id.</param>
		/// <param name="options">The options.</param>
		public Comment(MetaClass commentOwnerMetaClass, MetaClass metaType, int primaryKeyId, MetaObjectOptions options)
			:
			base(metaType, primaryKeyId, options)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Comment"/> class.
		/// </summary>
		/// <param name="commentOwnerMetaClass">The comment owner meta class.</param>
		/// <param name="metaType">Type of the meta.</param>
		/// <param name="row">The row.</param>
		/// <param name="options">The options.</param>
		public Comment(MetaClass commentOwnerMetaClass, MetaClass metaType, Velbero.Data.Sql.CustomTableRow row, MetaObjectOptions options)
			:
			base(metaType, row, options)
		{
		}
		#endregion

		#region ExtendedProperties
		/// <summary>
		/// Gets "extended" properties (all properties of comment class excepting system).
		/// </summary>
		/// <value>The extended properties.</value>
		public MetaObjectProperty[] ExtendedProperties
		{
			get
			{
				// The filter runs only on the first read. Later reads return the same cached
				// array, so callers that change its elements change what every later caller sees.
				if (_exProperies == null)
				{
					List<MetaObjectProperty> list = new List<MetaObjectProperty>();
					foreach (MetaObjectProperty prop in this.Properties)
					{
						switch (prop.Name)
						{
							// These names are the fields the comment class carries apart from the
							// user-added ones. Title, Description and Container are created by the
							// installer. A new built-in field must be added here or it shows up as
							// extended.
							case "Created":
							case "CreatorId":
							case "Description":
							case "Modified":
							case "ModifierId":
							case "CommentId":
							case "Title":
							case "Container":
							case "ContainerId":
								break;
							default:
								// The primary key is a system field too; it is named after the
								// comment class ("Task_CommentId"), not "CommentId".
								if (!prop.GetMetaType().DataSource.InPrimaryKey)
									list.Add(prop);
								break;
						}
					}
					_exProperies = list.ToArray();
				}
				return _exProperies;
			}
		}
		#endregion

		#region List
		/// <summary>
		/// List Comments
		/// </summary>
		/// <param name="commentOwnerMetaClass">The comment owner meta class.</param>
		/// <returns></returns>
		public static Comment[] List(MetaClass commentOwnerMetaClass)
		{
			// Every List overload maps the owner class to its comment class first, so callers can
			// pass the owner class directly.
			return MetaObject.List<Comment>(GetAssignedMetaClass(commentOwnerMetaClass));
		}

		/// <summary>
		/// List Comments
		/// </summary>
		/// <param name="commentOwnerMetaClass">The comment owner meta class.</param>
		/// <param name="filters">The filters.</param>
		/// <returns></returns>
		public static Comment[] List(MetaClass commentOwnerMetaClass, params FilterElement[] filters)
		{
			return MetaObject.List<Comment>(GetAssignedMetaClass(commentOwnerMetaClass), filters);
		}

		/// <summary>
		/// List Comments
		/// </summary>
		/// <param name="commentOwnerMetaClass">The comment owner meta class.</param>
		/// <param name="sorting">The sorting.</param>
		/// <returns></returns>
		public static Comment[] List(MetaClass commentOwnerMetaClass, params SortingElement[] sorting)
		{
			return MetaObject.List<Comment>(GetAssignedMetaClass(commentOwnerMetaClass), sorting);
		}

		/// <summary>
		/// List Comments
		/// </summary>
		/// <param name="commentOwnerMetaClass">The comment owner meta class.</param>
		/// <param name="filters">The filters.</param>
		/// <param name="sorting">The sorting.</param>
		/// <returns></returns>
		public static Comment[] List(MetaClass commentOwnerMetaClass, FilterElementCollection filters, SortingElementCollection sorting)
		{
			return MetaObject.List<Comment>(GetAssignedMetaClass(commentOwnerMetaClass), filters, sorting);
		}

		/// <summary>
		/// List Comments
		/// </summary>
		/// <param name="commentOwnerMetaClass">The comment owner meta class.</param>
		/// <param name="filters">The filters.</param>
		/// <param name="sorting">The sorting.</param>
		/// <param name="start">The start.</param>
		/// <param name="count">The count.</param>
		/// <returns></returns>
		public static Comment[] List(MetaClass commentOwnerMetaClass, FilterElementCollection filters, SortingElementCollection sorting, int start, int count)
		{
			return MetaObject.List<Comment>(GetAssignedMetaClass(commentOwnerMetaClass), filters, sorting, start, count);
		}
		#endregion

		#region GetTotalCount
		/// <summary>
		/// Return count of objects
		/// </summary>
		/// <param name="commentOwnerMetaClass">The comment owner meta class.</param>
		/// <param name="filters">The filters.</param>
		/// <returns></returns>
		public static int GetTotalCount(MetaClass commentOwnerMetaClass, params FilterElement[] filters)
		{
			// Counts rows of the comment class, not of the owner class, under the same filters.
			return MetaObject.GetTotalCount(GetAssignedMetaClass(commentOwnerMetaClass), filters);
		}
		#endregion

		#region Properties
		/// <summary>
		/// Gets or sets the title.
		/// </summary>
		/// <value>The title.</value>
		public string Title
		{
			get
			{
				// A null stored value gives null here. The DateTime and Int32 getters below throw
				// instead, because they unbox without a null check.
				return (string)this.Properties["Title"].Value;
			}
			set
			{
				this.Properties["Title"].Value = value;
			}
		}

		/// <summary>
		/// Gets or sets the created.
		/// </summary>
		/// <value>The created.</value>
		public DateTime Created
		{
			get
			{
				// A direct unbox: a missing or DBNull value throws InvalidCastException or
				// NullReferenceException.
				return (DateTime)(this.Properties["Created"].Value);
			}
			set
			{
				this.Properties["Created"].Value = value;
			}
		}

		/// <summary>
		/// Gets or sets the creator id.
		/// </summary>
		/// <value>The creator id.</value>
		public Int32 CreatorId
		{
			get
			{
				return (Int32)(this.Properties["CreatorId"].Value);
			}
			set
			{
				this.Properties["CreatorId"].Value = value;
			}
		}

		/// <summary>
		/// Gets or sets the description.
		/// </summary>
		/// <value>The description.</value>
		public string Description
		{
			get
			{
				return (string)(this.Properties["Description"].Value);
			}
			set
			{
				this.Properties["Description"].Value = value;
			}
		}

		/// <summary>
		/// Gets or sets the modified.
		/// </summary>
		/// <value>The modified.</value>
		public DateTime Modified
		{
			get
			{
				return (DateTime)(this.Properties["Modified"].Value);
			}
			set
			{
				this.Properties["Modified"].Value = value;
			}
		}

		/// <summary>
		/// Gets or sets the modifier id.
		/// </summary>
		/// <value>The modifier id.</value>
		public Int32 ModifierId
		{
			get
			{
				return (Int32)(this.Properties["ModifierId"].Value);
			}
			set
			{
				this.Properties["ModifierId"].Value = value;
			}
		}

		/// <summary>
		/// Gets the container.
		/// </summary>
		/// <value>The container.</value>
		public string Container
		{
			get
			{
				// Read-only here. The reference is set through ContainerId.
				return (string)(this.Properties["Container"].Value);
			}
		}

		/// <summary>
		/// Gets or sets the container id.
		/// </summary>
		/// <value>The container id.</value>
		public Int32 ContainerId
		{
			get
			{
				return (Int32)(PrimaryKeyId)(this.Properties["ContainerId"].Value);
			}
			set
			{
				this.Properties["ContainerId"].Value = value;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="Comment"/> is assigned with service.
		/// </summary>
		/// <value><c>true</c> if assigned with service; otherwise, <c>false</c>.</value>
		public bool AssignedWithService
		{
			get
			{
				return _assignedWithService;
			}
			internal set
			{
				_assignedWithService = value;
			}
		}
		#endregion

		#region Save & Delete
		/// <summary>
		/// Skips the AssignedWithService check and always saves with forceSave false. It is meant
		/// for the owning container's own save path.
		/// </summary>
		internal void InnerSave()
		{
			base.Save(false);
		}

		/// <summary>
		/// Saves the specified b force save.
		/// This method have no sense for assigned with service comment.
		/// Save CommentHolder object instead.
		/// </summary>
		/// <param name="bForceSave">if set to <c>true</c> [b force save].</param>
		public override void Save(bool bForceSave)
		{
			// A comment owned through the service must be saved through its container, so that the
			// container's save drives it.
			if (AssignedWithService)
				throw new NotSupportedException("You can not save comment assigned with service. Use container object Save method.");
			base.Save(bForceSave);
		}

		/// <summary>
		/// Skips the AssignedWithService check, so the owning container can remove the comment as
		/// part of its own delete.
		/// </summary>
		internal void InnerDelete()
		{
			base.Delete();
		}

		/// <summary>
		/// Deletes this instance.
		/// This method have no sense for assigned with service comment.
		/// Delete assigned object instead.
		/// </summary>
		public override void Delete()
		{
			// The message mentions saving, but this guard blocks Delete.
			if (AssignedWithService)
				throw new NotSupportedException("You can not save comment assigned with service. Use container object Save method.");
			base.Delete();
		}
		#endregion
	}
}
