/*
 * Role wraps a row of a secured class's role meta class, the class whose name ends in _Role, and
 * exposes its columns as typed properties. The constructors and static list methods accept either
 * the secured class or its role class and resolve the role class through GetAssignedMetaClass,
 * except the two that take the meta type directly. Saving a role also copies its friendly name,
 * AllowEmpty and permitted types onto the secured class field named by RoleName, then refreshes
 * that class's read ACL.
 */
using System;
using System.Collections.Generic;
using Mediachase.Velbero.Data;
using Mediachase.Velbero.Data.Meta;
using Mediachase.Velbero.Data.Meta.Management;
using Mediachase.Velbero.Data.Sql;
using Mediachase.Velbero.Data.Sql.Management;

namespace Mediachase.Velbero.Data.Services
{
	public class Role : AssignedWithServiceMetaObject
	{
		/// <summary>
		/// Returns the argument unchanged when its name already ends in _Role, so passing the role
		/// class itself works; otherwise it asks RoleManager for the role class of the named owner.
		/// A null argument throws ArgumentNullException before the name is read.
		/// </summary>
		public static MetaClass GetAssignedMetaClass(MetaClass securityOwnerMetaClass)
		{
			if (securityOwnerMetaClass == null)
				throw new ArgumentNullException();
			if (securityOwnerMetaClass.Name.EndsWith("_Role"))
				return securityOwnerMetaClass;
			else
				return RoleManager.GetObjectRoleMetaClass(securityOwnerMetaClass.Name);
		}
		/// <summary>
		/// Cache for ExtendedProperties: null until the first read, then built once for this
		/// instance and never rebuilt.
		/// </summary>
		MetaObjectProperty[] _exProperies = null;

		#region Constructors
		public Role(MetaClass securityOwnerMetaClass)
            : base(GetAssignedMetaClass(securityOwnerMetaClass))
		{
		}

		public Role(MetaClass securityOwnerMetaClass, MetaObjectOptions options)
            : base(GetAssignedMetaClass(securityOwnerMetaClass), options)
		{
		}

		public Role(MetaClass securityOwnerMetaClass, int primaryKeyId)
            : base(GetAssignedMetaClass(securityOwnerMetaClass), primaryKeyId)
		{
		}

		public Role(MetaClass securityOwnerMetaClass, int primaryKeyId, MetaObjectOptions options)
            : base(GetAssignedMetaClass(securityOwnerMetaClass), primaryKeyId, options)
		{
		}

		public Role(MetaClass securityOwnerMetaClass, CustomTableRow row)
            : base(GetAssignedMetaClass(securityOwnerMetaClass), row)
		{
		}

		public Role(MetaClass securityOwnerMetaClass, CustomTableRow row, MetaObjectOptions options)
            : base(GetAssignedMetaClass(securityOwnerMetaClass), row, options)
		{
		}

		/// <summary>
		/// These two overloads skip GetAssignedMetaClass: metaType is used as given, and
		/// securityOwnerMetaClass is ignored.
		/// </summary>
		public Role(MetaClass securityOwnerMetaClass, MetaClass metaType, int primaryKeyId, MetaObjectOptions options)
			: base(metaType, primaryKeyId, options)
		{
		}

		public Role(MetaClass securityOwnerMetaClass, MetaClass metaType, CustomTableRow row, MetaObjectOptions options)
			: base(metaType, row, options)
		{
		}
		#endregion

		#region Properties
		/// <summary>
		/// Returns every property except the seventeen fixed role columns named in the switch,
		/// which are the sixteen with typed accessors below plus SecurityRoleId. The array is built
		/// on the first read and cached, so properties added afterwards do not appear.
		/// </summary>
		public MetaObjectProperty[] ExtendedProperties
		{
			get
			{
				if (_exProperies == null)
				{
					List<MetaObjectProperty> arr = new List<MetaObjectProperty>();
					foreach (MetaObjectProperty item in this.Properties)
					{
						switch (item.Name)
						{
							case "Admin":
							case "AllowEmpty":
							case "AllowMultiple":
							case "SecurityRoleId":
							case "ClassName":
							case "Create":
							case "Created":
							case "CreatorId":
							case "Delete":
							case "FriendlyName":
							case "Modified":
							case "ModifierId":
							case "PermittedTypes":
							case "PluralName":
							case "Read":
							case "RoleName":
							case "Write":
								break;
							default:
								arr.Add(item);
								break;
						}
					}
					this._exProperies = arr.ToArray();
				}
				return _exProperies;
			}
		}
		#endregion

		#region Methods
		/// <summary>
		/// Each List and GetTotalCount overload resolves the role class first, so a null owner
		/// class throws before any query runs.
		/// </summary>
		public static Role[] List(MetaClass securityOwnerMetaClass)
		{
			return MetaObject.List<Role>(GetAssignedMetaClass(securityOwnerMetaClass));
		}

		public static Role[] List(MetaClass securityOwnerMetaClass, params FilterElement[] filters)
		{
			return MetaObject.List<Role>(GetAssignedMetaClass(securityOwnerMetaClass), filters);
		}

		public static Role[] List(MetaClass securityOwnerMetaClass, params SortingElement[] sorting)
		{
			return MetaObject.List<Role>(GetAssignedMetaClass(securityOwnerMetaClass), sorting);
		}

		public static Role[] List(MetaClass securityOwnerMetaClass, FilterElementCollection filters, SortingElementCollection sorting)
		{
			return MetaObject.List<Role>(GetAssignedMetaClass(securityOwnerMetaClass), filters, sorting);
		}

		public static Role[] List(MetaClass securityOwnerMetaClass, FilterElementCollection filters, SortingElementCollection sorting, int start, int count)
		{
			return MetaObject.List<Role>(GetAssignedMetaClass(securityOwnerMetaClass), filters, sorting, start, count);
		}

		public static Int32 GetTotalCount(MetaClass securityOwnerMetaClass, params FilterElement[] filters)
		{
			return MetaObject.GetTotalCount(GetAssignedMetaClass(securityOwnerMetaClass), filters);
		}

		/// <summary>
		/// The typed accessors cast the stored value directly, so a null in a value-typed column
		/// such as Admin or Created makes the getter throw instead of returning a default.
		/// </summary>
		public Int32 Admin
		{
			get { return (Int32)Properties["Admin"].Value; }
			set { Properties["Admin"].Value = value; }
		}

		public Boolean AllowEmpty
		{
			get { return (Boolean)Properties["AllowEmpty"].Value; }
			set { Properties["AllowEmpty"].Value = value; }
		}

		public Boolean AllowMultiple
		{
			get { return (Boolean)Properties["AllowMultiple"].Value; }
			set { Properties["AllowMultiple"].Value = value; }
		}

		public String ClassName
		{
			get { return (String)Properties["ClassName"].Value; }
			set { Properties["ClassName"].Value = value; }
		}

		public Int32 Create
		{
			get { return (Int32)Properties["Create"].Value; }
			set { Properties["Create"].Value = value; }
		}

		public DateTime Created
		{
			get { return (DateTime)Properties["Created"].Value; }
			set { Properties["Created"].Value = value; }
		}

		public Int32 CreatorId
		{
			get { return (Int32)Properties["CreatorId"].Value; }
			set { Properties["CreatorId"].Value = value; }
		}

		public Int32 Delete
		{
			get { return (Int32)Properties["Delete"].Value; }
			set { Properties["Delete"].Value = value; }
		}

		public String FriendlyName
		{
			get { return (String)Properties["FriendlyName"].Value; }
			set { Properties["FriendlyName"].Value = value; }
		}

		public DateTime Modified
		{
			get { return (DateTime)Properties["Modified"].Value; }
			set { Properties["Modified"].Value = value; }
		}

		public Int32 ModifierId
		{
			get { return (Int32)Properties["ModifierId"].Value; }
			set { Properties["ModifierId"].Value = value; }
		}

		public Int32[] PermittedTypes
		{
			get { return (Int32[])Properties["PermittedTypes"].Value; }
			set { Properties["PermittedTypes"].Value = value; }
		}

		public String PluralName
		{
			get { return (String)Properties["PluralName"].Value; }
			set { Properties["PluralName"].Value = value; }
		}

		public Int32 Read
		{
			get { return (Int32)Properties["Read"].Value; }
			set { Properties["Read"].Value = value; }
		}

		public String RoleName
		{
			get { return (String)Properties["RoleName"].Value; }
			set { Properties["RoleName"].Value = value; }
		}

		public Int32 Write
		{
			get { return (Int32)Properties["Write"].Value; }
			set { Properties["Write"].Value = value; }
		}

		/// <summary>
		/// After the row is saved, the field named by RoleName on the secured class is updated to
		/// match: its friendly name, nullability and permitted principal types. Roles that have no
		/// matching field only save the row. A secured class with states then recalculates its
		/// read ACL.
		/// </summary>
		public override void Save(bool forceSave)
		{
			base.Save(forceSave);

			// Also save to MetaField if found
            MetaClass securityObjectClass = DataContext.Current.GetMetaClass(this.GetMetaType().Name.Replace("_Role", String.Empty));
            // The field is looked up by RoleName, so only a role whose name equals a field name on
            // the secured class updates a field.
            MetaField mf = securityObjectClass.Fields[RoleName];
			if (mf != null)
			{
				// The field changes go through a separate edit scope committed by SaveChanges,
				// after base.Save has already stored the role row.
				using (MetaClassManagerEditScope scope = DataContext.Current.MetaModel.BeginEdit())
				{
					mf.FriendlyName = this.FriendlyName;
					mf.IsNullable = this.AllowEmpty;
					mf.Attributes["PermittedPrincipalTypes"] = this.PermittedTypes;
					scope.SaveChanges();
				}
			}
			StateMachineManager.RefreshReadAcl(securityObjectClass);
		}
		#endregion
	}
}
