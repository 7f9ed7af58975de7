/*
 * Manages per-class security roles stored as metadata: Install creates a "<Owner>_Role" class for
 * role definitions and a "<Owner>_Role_Principal" bridge class that links owner objects, roles and
 * principals. Role definitions are added or removed through InnerRegisterObjectRole and
 * InnerUnregisterObjectRole. Individual links are added, swapped or deleted through the principal
 * methods. Every write runs inside a transaction from DataContext.Current. Each saved or deleted
 * record is bracketed by a static "-ing" event before the change and an "-ed" event after it, so
 * subscribers see the change before and after it happens.
 */
namespace Mediachase.Velbero.Data.Services
{
	using System;
	using System.Collections.Generic;

	using Mediachase.Velbero.Data.Meta;
	using Mediachase.Velbero.Data.Meta.Management;

	public static class RoleManager
	{
		#region Public Fields
		/// <summary>
		/// Appended to an owner class name to form the meta class names, e.g. owner "Task" gives
		/// "Task_Role" and "Task_Role_Principal"; Install, Uninstall and the name helpers must all
		/// build names the same way.
		/// </summary>
		public const string ObjectRolePostfix = "_Role";
		public const string RolePrincipalPostfix = "_Role_Principal";
		/// <summary>
		/// Column names on the bridge class, used to build equality filters when querying or
		/// deleting role-principal links.
		/// </summary>
		public const string ObjectField = "ObjectId";
		public const string PrincipalField = "PrincipalId";
		public const string RoleField = "RoleId";
		public const string RoleNameField = "RoleName";
		#endregion Public Fields

		/// <summary>
		/// Raised only by InnerRegisterObjectRole and InnerUnregisterObjectRole, with the role
		/// record as the event object.
		/// </summary>
		public static event EventHandler<RoleChangedEventArgs> ObjectRoleRegistering;
		public static event EventHandler<RoleChangedEventArgs> ObjectRoleRegistered;
		public static event EventHandler<RoleChangedEventArgs> ObjectRoleUnregistering;
		public static event EventHandler<RoleChangedEventArgs> ObjectRoleUnregistered;

		/// <summary>
		/// Adding events come from AddPrincipalsToObjectRole and UpdatePrincipalInObjectRole;
		/// removing events come from UpdatePrincipalInObjectRole, RemovePrincipalFromObjectRole and
		/// RemoveAllPrincipalsFromObjectRole.
		/// </summary>
		public static event EventHandler<RoleChangedEventArgs> PrincipalToObjectRoleAdding;
		public static event EventHandler<RoleChangedEventArgs> PrincipalToObjectRoleAdded;
		public static event EventHandler<RoleChangedEventArgs> PrincipalFromObjectRoleRemoving;
		public static event EventHandler<RoleChangedEventArgs> PrincipalFromObjectRoleRemoved;

		#region RaiseObjectChangedEvent
		/// <summary>
		/// The meta class is passed as the sender, and the event args carry both the class and the
		/// object. A null delegate means there are no subscribers, and the call is skipped.
		/// </summary>
		private static void RaiseObjectChangedEvent(EventHandler<RoleChangedEventArgs> eventHandler, MetaClass metaClass, MetaObject metaObject)
		{
			if (eventHandler != null)
				eventHandler(metaClass, new RoleChangedEventArgs(metaClass, metaObject));
		}
		#endregion RaiseObjectChangedEvent

		#region Object Role
		#region IsInstalled
		public static bool IsInstalled(MetaClass ownerMetaClass)
		{
			if (ownerMetaClass == null)
				throw new ArgumentNullException("ownerMetaClass");

			// Checks only for the role class, e.g. "Task_Role"; the bridge class is not looked up.
			return DataContext.Current.MetaModel.MetaClasses.Contains(RoleManager.GetObjectRoleClassName(ownerMetaClass.Name));
		}
		#endregion IsInstalled

		#region Install
		/// <summary>
		/// Creates both meta classes in one edit scope. If any step throws, SaveChanges is never
		/// reached.
		/// </summary>
		public static void Install(MetaClass ownerMetaClass)
		{
			if (ownerMetaClass == null)
				throw new ArgumentNullException("ownerMetaClass");

			MetaClassManager manager = DataContext.Current.MetaModel;
			using (MetaClassManagerEditScope editscope = manager.BeginEdit())
			{
				MetaClass roleMetaClass;
				// Builds the name inline with string.Format instead of GetObjectRoleClassName, so
				// both must keep the same format for IsInstalled and GetObjectRoleMetaClass to
				// find the class.
				roleMetaClass = manager.CreateMetaClass(string.Format("{0}{1}", ownerMetaClass.Name, ObjectRolePostfix), "Mediachase security system class", "Mediachase security system class", string.Format("cls_{0}{1}", ownerMetaClass.Name, ObjectRolePostfix));

				AttributeCollection roleNameAttributes = new AttributeCollection();
				roleNameAttributes.Add("MaxLength", 100);
				roleMetaClass.CreateMetaField(RoleManager.RoleNameField, RoleManager.RoleNameField, "Text", false, "''", roleNameAttributes);
				// RoleName becomes the title field, and it is the field GetObjectRole and
				// InnerUnregisterObjectRole filter on.
				roleMetaClass.TitleFieldName = RoleManager.RoleNameField;

				AttributeCollection friendlyNameAttributes = new AttributeCollection();
				friendlyNameAttributes.Add("MaxLength", 100);
				friendlyNameAttributes.Add("IsUnique", false);
				roleMetaClass.CreateMetaField("FriendlyName", "FriendlyName", "Text", false, "''", friendlyNameAttributes);

				AttributeCollection pluralNameAttributes = new AttributeCollection();
				pluralNameAttributes.Add("MaxLength", 100);
				pluralNameAttributes.Add("IsUnique", false);
				roleMetaClass.CreateMetaField("PluralName", "PluralName", "Text", false, "''", pluralNameAttributes);

				AttributeCollection allowMultipleAttributes = new AttributeCollection();
				allowMultipleAttributes.Add("Label", "Allow Multiple");
				roleMetaClass.CreateMetaField("AllowMultiple", "AllowMultiple", "CheckboxBoolean", false, "1", allowMultipleAttributes);

				AttributeCollection allowEmptyAttributes = new AttributeCollection();
				allowEmptyAttributes.Add("Label", "Allow Empty");
				roleMetaClass.CreateMetaField("AllowEmpty", "AllowEmpty", "CheckboxBoolean", false, "1", allowEmptyAttributes);

				AttributeCollection permittedTypesAttributes = new AttributeCollection();
				permittedTypesAttributes.Add("MultiValue", true);
				permittedTypesAttributes.Add("Editable", false);
				roleMetaClass.CreateMetaField("PermittedTypes", "PermittedTypes", "PrincipalType", false, "10", permittedTypesAttributes);

				AttributeCollection classNameAttributes = new AttributeCollection();
				classNameAttributes.Add("MaxLength", 50);
				classNameAttributes.Add("IsUnique", false);
				// ClassName is read by AddPrincipalsToObjectRole: when it is empty, the
				// AllowMultiple limit is applied.
				roleMetaClass.CreateMetaField("ClassName", "ClassName", "Text", true, string.Empty, classNameAttributes);

				// The bridge class joins the owner class (as "Object") to principals, which gives
				// the ObjectId and PrincipalId columns used in the filters below.
				MetaClass relationClass = manager.CreateBridgeMetaClass(string.Format("{0}{1}", ownerMetaClass.Name, RolePrincipalPostfix), "Mediachase security system class", "Mediachase security system class", string.Format("cls_{0}{1}", ownerMetaClass.Name, RolePrincipalPostfix), ownerMetaClass.Name, "Object", "Object", true, true, "Principal", "Principal", "Principal", true, false);
				// Adds the Role reference, which gives the RoleId column, then exposes the role's
				// ClassName on each link as RoleClassName through that reference.
				MetaField roleField = relationClass.CreateReference(roleMetaClass, "Role", "Role", true, true);
				relationClass.CreateReferencedField(roleField, roleMetaClass.Fields["ClassName"], "RoleClassName", "RoleClassName");

				editscope.SaveChanges();
			}
		}
		#endregion Install

		#region Uninstall
		/// <summary>
		/// Deletes the bridge class before the role class, the reverse of creation; the bridge
		/// holds the Role reference to the role class.
		/// </summary>
		public static void Uninstall(MetaClass ownerMetaClass)
		{
			MetaClassManager manager = DataContext.Current.MetaModel;
			using (MetaClassManagerEditScope editscope = DataContext.Current.MetaModel.BeginEdit())
			{
				manager.DeleteMetaClass(string.Format("{0}{1}", ownerMetaClass.Name, RolePrincipalPostfix));
				manager.DeleteMetaClass(string.Format("{0}{1}", ownerMetaClass.Name, ObjectRolePostfix));

				editscope.SaveChanges();
			}
		}
		#endregion Uninstall

		#region GetObjectRoleClassName
		/// <summary>
		/// Pure string concatenation: "Task" gives "Task_Role". It does not check that the class
		/// exists.
		/// </summary>
		internal static string GetObjectRoleClassName(string originalClassName)
		{
			return string.Format("{0}{1}", originalClassName, RoleManager.ObjectRolePostfix);
		}
		#endregion GetObjectRoleClassName

		#region GetObjectRoleMetaClass
		public static MetaClass GetObjectRoleMetaClass(string originalClassName)
		{
			return DataContext.Current.MetaModel.MetaClasses[RoleManager.GetObjectRoleClassName(originalClassName)];
		}
		#endregion GetObjectRoleMetaClass

		#region GetObjectRole
		#region GetObjectRole
		/// <summary>
		/// Builds a Role on the owner class for the given id. The string overload resolves the
		/// class through DataContext.Current.GetMetaClass.
		/// </summary>
		public static Role GetObjectRole(string originalClassName, int id)
		{
			if (originalClassName == null)
				throw new ArgumentNullException("originalClassName");

			return new Role(DataContext.Current.GetMetaClass(originalClassName), id);
		}
		#endregion

		#region GetObjectRole
		public static Role GetObjectRole(MetaClass originalClass, int id)
		{
			if (originalClass == null)
				throw new ArgumentNullException("originalClass");

			return new Role(originalClass, id);
		}
		#endregion

		#region GetObjectRole
		public static Role GetObjectRole(string originalClassName, string roleName)
		{
			if (originalClassName == null)
				throw new ArgumentNullException("originalClassName");

			return GetObjectRole(DataContext.Current.GetMetaClass(originalClassName), roleName);
		}
		#endregion

		#region GetObjectRole
		/// <summary>
		/// Lists roles whose RoleName equals roleName. Role names are not forced unique here, so if
		/// several match, the first returned by Role.List wins; with no match the result is null.
		/// </summary>
		public static Role GetObjectRole(MetaClass originalClass, string roleName)
		{
			if (originalClass == null)
				throw new ArgumentNullException("originalClass");

			FilterElement el = new FilterElement(RoleManager.RoleNameField, FilterElementType.Equal, roleName);
			FilterElement[] filters = new FilterElement[]{el};
			Role[] roles = Role.List(originalClass, filters);

			return roles.Length > 0 ? roles[0] : null;
		}
		#endregion
		#endregion GetObjectRole

		#region GetObjectRoleItems
		/// <summary>
		/// Returns every role defined for the owner class, with no filter applied.
		/// </summary>
		public static Role[] GetObjectRoleItems(string originalClassName)
		{
			if (originalClassName == null)
				throw new ArgumentNullException("originalClassName");

			return Role.List(DataContext.Current.GetMetaClass(originalClassName));
		}

		public static Role[] GetObjectRoleItems(MetaClass originalClass)
		{
			if (originalClass == null)
				throw new ArgumentNullException("originalClass");

			return Role.List(originalClass);
		}
		#endregion GetObjectRoleItems

		#region InnerRegisterObjectRole
		/// <summary>
		/// Creates one role definition record. The four reference arguments must be non-null, while
		/// permittedPrincipalTypes may be null.
		/// </summary>
		internal static Role InnerRegisterObjectRole(MetaClass metaClass, string roleName, string friendlyName, string pluralName, bool allowMultiple, bool allowEmpty, int[] permittedPrincipalTypes)
		{
			if (metaClass == null)
				throw new ArgumentNullException("metaClass");

			if (roleName == null)
				throw new ArgumentNullException("roleName");

			if (friendlyName == null)
				throw new ArgumentNullException("friendlyName");

			if (pluralName == null)
				throw new ArgumentNullException("pluralName");

			// Start transaction
			using (TransactionScope transaction = DataContext.Current.BeginTransaction())
			{
				Role role = new Role(metaClass);
				role.Properties[RoleNameField].Value = roleName;
				role.Properties["FriendlyName"].Value = friendlyName;
				role.Properties["PluralName"].Value = pluralName;
				role.Properties["AllowMultiple"].Value = allowMultiple;
				role.Properties["AllowEmpty"].Value = allowEmpty;
				// A null permitted-types array is stored as an empty array, so the multi-value
				// field always gets an array.
				role.Properties["PermittedTypes"].Value = permittedPrincipalTypes ?? new int[0];
				// Registering fires before Save and Registered after it, both inside the
				// transaction. If a handler or Save throws, Commit is not reached.
				RaiseObjectChangedEvent(RoleManager.ObjectRoleRegistering, metaClass, role);
				role.Save();
				RaiseObjectChangedEvent(RoleManager.ObjectRoleRegistered, metaClass, role);
				transaction.Commit();

				return role;
			}
		}
		#endregion InnerRegisterObjectRole

		#region UnregisterObjectRole
		#region InnerUnregisterObjectRole
		/// <summary>
		/// Deletes every role whose RoleName matches, raising both events for each one. If nothing
		/// matches, the transaction commits with no changes.
		/// </summary>
		internal static void InnerUnregisterObjectRole(MetaClass metaClass, string roleName)
		{
			if (metaClass == null)
				throw new ArgumentNullException("metaClass");

			if (roleName == null)
				throw new ArgumentNullException("roleName");

			// Start transaction
			using (TransactionScope transaction = DataContext.Current.BeginTransaction())
			{
				foreach (MetaObject role in Role.List(metaClass, FilterElement.EqualElement(RoleNameField, roleName)))
				{
					RaiseObjectChangedEvent(RoleManager.ObjectRoleUnregistering, metaClass, role);
					role.Delete();
					RaiseObjectChangedEvent(RoleManager.ObjectRoleUnregistered, metaClass, role);
				}
				transaction.Commit();
			}
		}
		#endregion InnerUnregisterObjectRole
		#endregion UnregisterObjectRole
		#endregion Object Role

		#region Object Role Principal
		#region GetRolePrincipalClassName
		/// <summary>
		/// Unlike GetObjectRoleClassName, this name helper is public; "Task" gives
		/// "Task_Role_Principal".
		/// </summary>
		public static string GetRolePrincipalClassName(string originalClassName)
		{
			return string.Format("{0}{1}", originalClassName, RoleManager.RolePrincipalPostfix);
		}
		#endregion GetRolePrincipalClassName

		#region GetRolePrincipalMetaClass
		public static MetaClass GetRolePrincipalMetaClass(string originalClassName)
		{
			return DataContext.Current.MetaModel.MetaClasses[RoleManager.GetRolePrincipalClassName(originalClassName)];
		}
		#endregion GetRolePrincipalMetaClass

		#region GetRolePrincipalItem
		#region GetRolePrincipalItem
		/// <summary>
		/// Builds a link object by id on the owner class; no filtering is done.
		/// </summary>
		public static RolePrincipal GetRolePrincipalItem(string originalClassName, int id)
		{
			if (originalClassName == null)
				throw new ArgumentNullException("originalClassName");

			return new RolePrincipal(DataContext.Current.GetMetaClass(originalClassName), id);
		}
		#endregion

		#region GetRolePrincipalItemByPrincipal
		public static RolePrincipal GetRolePrincipalItemByPrincipal(string originalClassName, int objectId, int roleId, int principalId)
		{
			return GetRolePrincipalItemByPrincipal(DataContext.Current.GetMetaClass(originalClassName), objectId, roleId, principalId);
		}

		/// <summary>
		/// Finds the link for one object, role and principal by combining three equality filters.
		/// It returns the first match, or null if none exists; UpdatePrincipalInObjectRole relies
		/// on that null.
		/// </summary>
		public static RolePrincipal GetRolePrincipalItemByPrincipal(MetaClass originalMetaClass, int objectId, int roleId, int principalId)
		{
			FilterElement elObjectId = FilterElement.EqualElement(RoleManager.ObjectField, objectId);
			FilterElement elPrincipalId = FilterElement.EqualElement(RoleManager.PrincipalField, principalId);
			FilterElement elRoleId = FilterElement.EqualElement(RoleManager.RoleField, roleId);

			RolePrincipal[] items = RolePrincipal.List(originalMetaClass, new FilterElement[] { elObjectId, elPrincipalId, elRoleId });

			return (items.Length > 0) ? items[0] : null;
		}
		#endregion
		#endregion GetRolePrincipalItem

		#region GetRolePrincipalItems
		/// <summary>
		/// A null or empty class name is rejected here before the lookup.
		/// </summary>
		public static RolePrincipal[] GetRolePrincipalItems(string originalClassName, int roleId, int objectId)
		{
			if (String.IsNullOrEmpty(originalClassName))
				throw new ArgumentNullException("originalClassName");

			return GetRolePrincipalItems(DataContext.Current.GetMetaClass(originalClassName), roleId, objectId);
		}
		
		/// <summary>
		/// Returns all links for one object and role, in whatever order RolePrincipal.List gives.
		/// The AllowMultiple and AllowEmpty checks count this result.
		/// </summary>
		public static RolePrincipal[] GetRolePrincipalItems(MetaClass originalMetaClass, int roleId, int objectId)
		{
			if (originalMetaClass == null)
				throw new ArgumentNullException("originalMetaClass");

			FilterElement elObject = FilterElement.EqualElement(RoleManager.ObjectField, objectId);
			FilterElement elRole = FilterElement.EqualElement(RoleManager.RoleField, roleId);

			return RolePrincipal.List(originalMetaClass, new FilterElement[] { elRole, elObject });
		}
		#endregion GetRolePrincipalItems

		#region AddPrincipalToObjectRole
		/// <summary>
		/// Wraps the single id in a list so that single and bulk adds share one path, including its
		/// multiplicity check and events.
		/// </summary>
		public static void AddPrincipalToObjectRole(string originalClassName, int objectId, int roleId, int principalId)
		{
            RoleManager.AddPrincipalsToObjectRole(originalClassName, objectId, roleId, new List<int>(new int[] { principalId }));
		}
		public static void AddPrincipalToObjectRole(MetaClass originalMetaClass, int objectId, int roleId, int principalId)
		{
            List<int> principalIds = new List<int>();
            principalIds.Add(principalId);

            RoleManager.AddPrincipalsToObjectRole(originalMetaClass, objectId, roleId, principalIds);
		}
		#endregion AddPrincipalToObjectRole
		#region AddPrincipalsToObjectRole
		public static void AddPrincipalsToObjectRole(string originalClassName, int objectId, int roleId, List<int> principals)
		{
			if (String.IsNullOrEmpty(originalClassName))
				throw new ArgumentNullException("metaClassName");

			RoleManager.AddPrincipalsToObjectRole(DataContext.Current.MetaModel.MetaClasses[originalClassName], objectId, roleId, principals);
		}

		/// <summary>
		/// Adds one link per id in the list, all in one transaction. Duplicate ids in the list each
		/// produce their own link, since nothing here checks for existing entries.
		/// </summary>
		public static void AddPrincipalsToObjectRole(MetaClass originalMetaClass, int objectId, int roleId, List<int> principals)
		{
			if (originalMetaClass == null)
				throw new ArgumentNullException("metaClass");

			Role role = RoleManager.GetObjectRole(originalMetaClass, roleId);
			// The limit applies only when the role's ClassName is empty and AllowMultiple is
			// false.
			if (String.IsNullOrEmpty(role.ClassName) && !role.AllowMultiple)
			{
				// Throws only when exactly one link already exists for this object and role. For
				// example, with one existing link the call throws; with no existing link, every id
				// in the list is added.
				if (RoleManager.GetRolePrincipalItems(originalMetaClass, roleId, objectId).Length == 1)
					throw new InvalidOperationException("The role doesn't support multiple values.");
			}

			// Start transaction
			using (TransactionScope transaction = DataContext.Current.BeginTransaction())
			{
				// Each link gets Adding before its Save and Added after it. A throw part-way
				// leaves Commit unreached for the whole batch.
				foreach (int principalId in principals)
				{
					RolePrincipal rolePrincipal = new RolePrincipal(originalMetaClass);
					rolePrincipal.ObjectId = objectId;
					rolePrincipal.PrincipalId = principalId;
					rolePrincipal.RoleId = roleId;
					RaiseObjectChangedEvent(RoleManager.PrincipalToObjectRoleAdding, originalMetaClass, rolePrincipal);
					rolePrincipal.Save();
					RaiseObjectChangedEvent(RoleManager.PrincipalToObjectRoleAdded, originalMetaClass, rolePrincipal);
				}

				transaction.Commit();
			}
		}
		#endregion AddPrincipalsToObjectRole
		#region UpdatePrincipalInObjectRole
		public static void UpdatePrincipalInObjectRole(string originalClassName, int objectId, int oldPrincipalId, int newPrincipalId, int roleId)
		{
			if (String.IsNullOrEmpty(originalClassName))
				throw new ArgumentNullException("metaClassName");

			RoleManager.UpdatePrincipalInObjectRole(DataContext.Current.MetaModel.MetaClasses[originalClassName], objectId, oldPrincipalId, newPrincipalId, roleId);
		}
		
		/// <summary>
		/// Swaps one principal for another on an object's role. Equal ids return at once, and a new
		/// id that is already linked throws before any change is made. This path does not check
		/// AllowMultiple or AllowEmpty.
		/// </summary>
		public static void UpdatePrincipalInObjectRole(MetaClass originalMetaClass, int objectId, int oldPrincipalId, int newPrincipalId, int roleId)
		{
			if (originalMetaClass == null)
				throw new ArgumentNullException("metaClass");

			// If principal not changed
			if (oldPrincipalId == newPrincipalId)
				return;

			// Principal already exists
			if (RoleManager.GetRolePrincipalItemByPrincipal(originalMetaClass, objectId, roleId, newPrincipalId) != null)
				throw new InvalidOperationException("The principal already exists in role.");

			// Start transaction
			using (TransactionScope transaction = DataContext.Current.BeginTransaction())
			{
				// Remove old principal
				RolePrincipal oldRolePrincipal = RoleManager.GetRolePrincipalItemByPrincipal(originalMetaClass, objectId, roleId, oldPrincipalId);
				// A missing old link is skipped, so the call then acts as a plain add of the new
				// principal.
				if (oldRolePrincipal != null)
				{
					RaiseObjectChangedEvent(RoleManager.PrincipalFromObjectRoleRemoving, originalMetaClass, oldRolePrincipal);
					oldRolePrincipal.Delete();
					RaiseObjectChangedEvent(RoleManager.PrincipalFromObjectRoleRemoved, originalMetaClass, oldRolePrincipal);
				}

				// Add new principal
				RolePrincipal newRolePrincipal = new RolePrincipal(originalMetaClass);
				// The new link is saved after the old one is deleted, within the same transaction.
				// Subscribers therefore see the remove events first, then the add events.
				newRolePrincipal.ObjectId = objectId;
				newRolePrincipal.PrincipalId = newPrincipalId;
				newRolePrincipal.RoleId = roleId;
				RaiseObjectChangedEvent(RoleManager.PrincipalToObjectRoleAdding, originalMetaClass, newRolePrincipal);
				newRolePrincipal.Save();
				RaiseObjectChangedEvent(RoleManager.PrincipalToObjectRoleAdded, originalMetaClass, newRolePrincipal);

				transaction.Commit();
			}
		}
		#endregion UpdatePrincipalInObjectRole

		#region RemovePrincipalFromObjectRole
		public static void RemovePrincipalFromObjectRole(string originalClassName, int objectId, int roleId, int principalId)
		{
			if (String.IsNullOrEmpty(originalClassName))
				throw new ArgumentNullException("metaClassName");

			RoleManager.RemovePrincipalFromObjectRole(DataContext.Current.MetaModel.MetaClasses[originalClassName], objectId, roleId, principalId);
		}
		
		/// <summary>
		/// Deletes the links that match object, principal and role. A role that does not allow
		/// empty values is checked first.
		/// </summary>
		public static void RemovePrincipalFromObjectRole(MetaClass originalMetaClass, int objectId, int roleId, int principalId)
		{
			if (originalMetaClass == null)
				throw new ArgumentNullException("metaClass");

			Role role = RoleManager.GetObjectRole(originalMetaClass, roleId);
			// When AllowEmpty is false, the check throws if exactly one link exists for this
			// object and role. For example, one remaining link blocks removal, while two links
			// allow one to be removed.
			if (!role.AllowEmpty)
			{
				if (RoleManager.GetRolePrincipalItems(originalMetaClass, roleId, objectId).Length == 1)
					throw new InvalidOperationException("The role doesn't support empty values.");
			}

			// Start transaction
			using (TransactionScope transaction = DataContext.Current.BeginTransaction())
			{
				// Remove principal
				foreach (MetaObject rolePrincipal in RolePrincipal.List(originalMetaClass, new FilterElement[] {
                    FilterElement.EqualElement(RoleManager.ObjectField, objectId),
                    FilterElement.EqualElement(RoleManager.PrincipalField, principalId),
                    FilterElement.EqualElement(RoleManager.RoleField, roleId)}))
				{
					// Every matching link is deleted with its own pair of events. If none match,
					// the transaction still commits with nothing changed.
					RaiseObjectChangedEvent(RoleManager.PrincipalFromObjectRoleRemoving, originalMetaClass, rolePrincipal);
					rolePrincipal.Delete();
					RaiseObjectChangedEvent(RoleManager.PrincipalFromObjectRoleRemoved, originalMetaClass, rolePrincipal);
				}

				transaction.Commit();
			}
		}
		#endregion RemovePrincipalFromObjectRole

		#region RemoveAllPrincipalsFromObjectRole
		/// <summary>
		/// Removes every link for the object and role without checking AllowEmpty, so it can leave
		/// a role with no principals.
		/// </summary>
		public static void RemoveAllPrincipalsFromObjectRole(MetaClass originalMetaClass, int objectId, int roleId)
		{
			if (originalMetaClass == null)
				throw new ArgumentNullException("metaClass");

			// Start transaction
			using (TransactionScope transaction = DataContext.Current.BeginTransaction())
			{
				// Remove principal
				foreach (MetaObject rolePrincipal in RolePrincipal.List(originalMetaClass, new FilterElement[] { FilterElement.EqualElement(RoleManager.ObjectField, objectId), FilterElement.EqualElement(RoleManager.RoleField, roleId) }))
				{
					// Each deletion is wrapped in Removing and Removed events, in the same order
					// as in RemovePrincipalFromObjectRole.
					RaiseObjectChangedEvent(RoleManager.PrincipalFromObjectRoleRemoving, originalMetaClass, rolePrincipal);
					rolePrincipal.Delete();
					RaiseObjectChangedEvent(RoleManager.PrincipalFromObjectRoleRemoved, originalMetaClass, rolePrincipal);
				}

				transaction.Commit();
			}
		}
		#endregion RemoveAllPrincipalsFromObjectRole
		#endregion Object Role Principal
	}

}
