/*
 * Wraps one global access-control entry as a meta object bound to the global ACL meta class of a
 * security owner. All but the two metaType constructors, and every static List and GetTotalCount
 * call, first pass the owner class through GetAssignedMetaClass, so callers may give either the
 * owner class or its ACL class. The typed properties read and write named entries of the inherited
 * Properties collection. ExtendedProperties returns the remaining entries and caches them on first
 * read.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using Mediachase.Velbero.Data;
using Mediachase.Velbero.Data.Meta;
using Mediachase.Velbero.Data.Meta.Management;
using Mediachase.Velbero.Data.Services;
using Mediachase.Velbero.Data.Sql;
using Mediachase.Velbero;

namespace Mediachase.Velbero.Data.Services {
	public class SecurityGlobalAce : AssignedWithServiceMetaObject {
		#region AssignedWithServiceMetaObject

		/// <summary>
		/// Maps an owner class to its ACL class. A null argument throws ArgumentNullException. A
		/// class whose name already ends with "_GlobalACL" is returned unchanged, so
		/// "Task_GlobalACL" maps to itself and is not looked up a second time. Any other class is
		/// resolved by name through Security.GetGlobalAclMetaClass.
		/// </summary>
		public static MetaClass GetAssignedMetaClass(MetaClass securityOwnerMetaClass) {
			if (securityOwnerMetaClass == null)
				throw new ArgumentNullException();

			if (securityOwnerMetaClass.Name.EndsWith("_GlobalACL"))
				return securityOwnerMetaClass;

			return Security.GetGlobalAclMetaClass(securityOwnerMetaClass.Name);
		}

		#endregion

		/// <summary>
		/// Cache for ExtendedProperties, null until its first read. Nothing in this class resets
		/// it, so properties added to the object after that read do not appear in it.
		/// </summary>
		private MetaObjectProperty[] _exProperies = null;
		#region Constructors
		public SecurityGlobalAce(MetaClass securityOwnerMetaClass)
			: base(GetAssignedMetaClass(securityOwnerMetaClass)) { }


		public SecurityGlobalAce(MetaClass securityOwnerMetaClass, MetaObjectOptions options)
			: base(GetAssignedMetaClass(securityOwnerMetaClass), options) { }


		public SecurityGlobalAce(MetaClass securityOwnerMetaClass, int primaryKeyId)
			: base(GetAssignedMetaClass(securityOwnerMetaClass), primaryKeyId) { }


		public SecurityGlobalAce(MetaClass securityOwnerMetaClass, int primaryKeyId, MetaObjectOptions options)
			: base(GetAssignedMetaClass(securityOwnerMetaClass), primaryKeyId, options) { }



		public SecurityGlobalAce(MetaClass securityOwnerMetaClass, CustomTableRow row)
			: base(GetAssignedMetaClass(securityOwnerMetaClass), row) { }



		public SecurityGlobalAce(MetaClass securityOwnerMetaClass, CustomTableRow row, MetaObjectOptions options)
			: base(GetAssignedMetaClass(securityOwnerMetaClass), row, options) { }

		/// <summary>
		/// The owner class is ignored here and metaType goes straight to the base constructor
		/// without resolution, so the caller must pass the ACL class itself.
		/// </summary>
		public SecurityGlobalAce(MetaClass securityOwnerMetaClass, MetaClass metaType, int primaryKeyId, MetaObjectOptions options)
			: base(metaType, primaryKeyId, options) { }

		public SecurityGlobalAce(MetaClass securityOwnerMetaClass, MetaClass metaType, CustomTableRow row, MetaObjectOptions options)
			: base(metaType, row, options) { }

		#endregion

		public MetaObjectProperty[] ExtendedProperties {
			get {
				// The list is built only once per instance and the same array is returned on every
				// later read.
				if (_exProperies == null) {
					List<MetaObjectProperty> colProp = new List<MetaObjectProperty>();
					foreach (MetaObjectProperty metaProperty in this.Properties) {
						// Skips the thirteen standard names, including the key
						// SecurityGlobalAceId, which has no typed accessor. Any other property is
						// kept in the order Properties yields it, so a custom "Department" field
						// would be returned.
						switch (metaProperty.Name) {
							case "Admin":
							case "SecurityGlobalAceId":
							case "Create":
							case "Created":
							case "CreatorId":
							case "Delete":
							case "Modified":
							case "ModifierId":
							case "Principal":
							case "PrincipalId":
							case "Read":
							case "Title":
							case "Write":
								break;
							default:
								colProp.Add(metaProperty);
								break;
						}

					}
					_exProperies = colProp.ToArray();

				}
				return _exProperies;
			}
		}

		#region Sample MetaObject List Static methods
		/// <summary>
		/// Each List overload resolves the owner class first, so it lists entries of the ACL class
		/// and not of the owner class.
		/// </summary>
		public static SecurityGlobalAce[] List(MetaClass securityOwnerMetaClass) {
			return MetaObject.List<SecurityGlobalAce>(GetAssignedMetaClass(securityOwnerMetaClass));
		}

		public static SecurityGlobalAce[] List(MetaClass securityOwnerMetaClass, params FilterElement[] filters) {
			return MetaObject.List<SecurityGlobalAce>(GetAssignedMetaClass(securityOwnerMetaClass), filters);
		}

		public static SecurityGlobalAce[] List(MetaClass securityOwnerMetaClass, params SortingElement[] sorting) {
			return MetaObject.List<SecurityGlobalAce>(GetAssignedMetaClass(securityOwnerMetaClass), sorting);
		}

		public static SecurityGlobalAce[] List(MetaClass securityOwnerMetaClass, FilterElementCollection filters, SortingElementCollection sorting) {
			return MetaObject.List<SecurityGlobalAce>(GetAssignedMetaClass(securityOwnerMetaClass), filters, sorting);
		}

		public static SecurityGlobalAce[] List(MetaClass securityOwnerMetaClass, FilterElementCollection filters, SortingElementCollection sorting, int start, int count) {
			return MetaObject.List<SecurityGlobalAce>(GetAssignedMetaClass(securityOwnerMetaClass), filters, sorting, start, count);
		}
		#endregion

		#region Sample MetaObject Aggregation Methods
		/// <summary>
		/// Counts rows of the resolved ACL class that match the given filters.
		/// </summary>
		public static int GetTotalCount(MetaClass securityOwnerMetaClass, params FilterElement[] filters) {
			return MetaObject.GetTotalCount(GetAssignedMetaClass(securityOwnerMetaClass), filters);
		}
		#endregion




		#region Properties
		/// <summary>
		/// The permission flags and dates unbox the stored value directly, so a null value throws
		/// instead of returning zero.
		/// </summary>
		public Int32 Admin {
			get { return (Int32)this.Properties["Admin"].Value; }
			set { this.Properties["Admin"].Value = value; }
		}

		public Int32 Create {
			get { return (Int32)this.Properties["Create"].Value; }
			set { this.Properties["Create"].Value = value; }
		}

		public DateTime Created {
			get { return (DateTime)this.Properties["Created"].Value; }
			set { this.Properties["Created"].Value = value; }
		}

		public Int32 CreatorId {
			get { return (Int32)this.Properties["CreatorId"].Value; }
			set { this.Properties["CreatorId"].Value = value; }
		}

		public Int32 Delete {
			get { return (Int32)this.Properties["Delete"].Value; }
			set { this.Properties["Delete"].Value = value; }
		}

		public DateTime Modified {
			get { return (DateTime)this.Properties["Modified"].Value; }
			set { this.Properties["Modified"].Value = value; }
		}

		public Int32 ModifierId {
			get { return (Int32)this.Properties["ModifierId"].Value; }
			set { this.Properties["ModifierId"].Value = value; }
		}

		/// <summary>
		/// Read-only, with no setter; only PrincipalId can be assigned to change the principal.
		/// </summary>
		public String Principal {
			get { return (String)this.Properties["Principal"].Value; }
		}

		public Int32 PrincipalId {
			// The stored value is cast to PrimaryKeyId and then converted to Int32, while the
			// setter stores a plain Int32.
			get { return (Int32)(PrimaryKeyId)this.Properties["PrincipalId"].Value; }
			set { this.Properties["PrincipalId"].Value = value; }
		}

		public Int32 Read {
			get { return (Int32)this.Properties["Read"].Value; }
			set { this.Properties["Read"].Value = value; }
		}

		public String Title {
			get { return (String)this.Properties["Title"].Value; }
			set { this.Properties["Title"].Value = value; }
		}

		public Int32 Write {
			get { return (Int32)this.Properties["Write"].Value; }
			set { this.Properties["Write"].Value = value; }
		}

		#endregion
	}
}
