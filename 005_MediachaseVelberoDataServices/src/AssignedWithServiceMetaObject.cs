using System;
using Mediachase.Velbero.Data.Sql;
using Mediachase.Velbero.Data.Meta;
using Mediachase.Velbero.Data.Meta.Management;

namespace Mediachase.Velbero.Data.Services
{
	/// <summary>
	/// Class for assigned objects.
	/// Object saved or deleted with assigned storage object will not save or delete.
	/// It is storage object resposibility to save it.
	/// </summary>
	public class AssignedWithServiceMetaObject : MetaObject
	{
		/// <summary>
		/// While false, this object saves and deletes like a plain MetaObject. Only code in this
		/// assembly can set it to true.
		/// </summary>
		private bool _assignedWithService = false;

		#region .ctor()
		/// <summary>
		/// Initializes a new instance of the <see cref="AssignedWithServiceMetaObject"/> class.
		/// </summary>
		/// <param name="metaType">Type of the meta.</param>
		public AssignedWithServiceMetaObject(MetaClass metaType)
			:
			base(metaType)
		{

		}

		/// <summary>
		/// Initializes a new instance of the <see cref="AssignedWithServiceMetaObject"/> class.
		/// </summary>
		/// <param name="metaType">Type of the meta.</param>
		/// <param name="options">The options.</param>
		public AssignedWithServiceMetaObject(MetaClass metaType, MetaObjectOptions options)
			:
			base(metaType, options)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="AssignedWithServiceMetaObject"/> class.
		/// </summary>
		/// <param name="metaType">Type of the meta.</param>
		/// <param name="primaryKeyId">The primary key id.</param>
		public AssignedWithServiceMetaObject(MetaClass metaType, int primaryKeyId)
			:
			base(metaType, primaryKeyId)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="AssignedWithServiceMetaObject"/> class.
		/// </summary>
		/// <param name="metaType">Type of the meta.</param>
		/// <param name="primaryKeyId">The primary key id.</param>
		/// <param name="options">The options.</param>
		public AssignedWithServiceMetaObject(MetaClass metaType, int primaryKeyId, MetaObjectOptions options)
			:
			base(metaType, primaryKeyId, options)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="AssignedWithServiceMetaObject"/> class.
		/// </summary>
		/// <param name="metaType">Type of the meta.</param>
		/// <param name="row">The row.</param>
		public AssignedWithServiceMetaObject(MetaClass metaType, CustomTableRow row)
			:
			base(metaType, row)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="AssignedWithServiceMetaObject"/> class.
		/// </summary>
		/// <param name="metaType">Type of the meta.</param>
		/// <param name="row">The row.</param>
		/// <param name="options">The options.</param>
		public AssignedWithServiceMetaObject(MetaClass metaType, CustomTableRow row, MetaObjectOptions options)
			:
			base(metaType, row, options)
		{
		}
		#endregion

		#region Properties
		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="AssignedWithServiceMetaObject"/> is assigned with service.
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
		/// Lets the owning storage object save this object despite the AssignedWithService guard.
		/// It always saves with forceSave false.
		/// </summary>
		internal void InnerSave()
		{
			base.Save(false);
		}

		/// <summary>
		/// Saves the specified b force save.
		/// It is assigned object responsibility to save the treenode.
		/// If <see cref="AssignedWithService"/> property is true,
		/// saving should be called to save assigned object.
		/// </summary>
		/// <param name="forceSave">if set to <c>true</c> [b force save].</param>
		public override void Save(bool forceSave)
		{
            // The message says "treenode", but the guard applies to every object of this class.
            if (AssignedWithService)
                throw new NotSupportedException("You can not save treenode assigned with service. Use container object Save method.");
			base.Save(forceSave);
		}

		/// <summary>
		/// Lets the owning storage object delete this object despite the guard.
		/// </summary>
		internal void InnerDelete()
		{
			base.Delete();
		}

		/// <summary>
		/// Deletes this instance.
		/// It is assigned object responsibility to delete the object.
		/// If <see cref="AssignedWithService"/> property is true,
		/// delete should be called to delete assigned object.
		/// </summary>
		public override void Delete()
		{
            if (AssignedWithService)
                throw new NotSupportedException("You can not delete object assigned with service. Use container object Save method.");
			base.Delete();
		}
		#endregion
	}
}
