using System;
using System.Data;
using System.Collections.Generic;
using System.Text;
using System.Data.SqlClient;
using Mediachase.Velbero.Data.Sql;
using Mediachase.Velbero.Data.Sql.Management;
using Mediachase.Velbero.Data.Meta;
using Mediachase.Velbero.Data.Meta.Management;
using System.Collections.ObjectModel;

namespace Mediachase.Velbero.Data.Services
{
	/// <summary>
	/// Provides access to the security service's configuration and methods.
	/// </summary>
	public static class Security
	{
		#region Public Consts
		/// <summary>
		/// String value for the rigth type to be used in the <see cref="SkipSecurityCheck"/> method.
		/// </summary>
		public const string RightCreate = "Create";

		/// <summary>
		/// String value for the rigth type to be used in the <see cref="SkipSecurityCheck"/> method.
		/// </summary>
		public const string RightRead = "Read";

		/// <summary>
		/// String value for the rigth type to be used in the <see cref="SkipSecurityCheck"/> method.
		/// </summary>
		public const string RightWrite = "Write";

		/// <summary>
		/// String value for the rigth type to be used in the <see cref="SkipSecurityCheck"/> method.
		/// </summary>
		public const string RightDelete = "Delete";

		/// <summary>
		/// String value for the rigth type to be used in the <see cref="SkipSecurityCheck"/> method.
		/// </summary>
		public const string RightAdmin = "Admin";

		/// <summary>
		/// Name of the principal's field.
		/// </summary>
		public const string PrincipalField = "PrincipalId";

		/// <summary>
		/// Name of the object's field.
		/// </summary>
		public const string ObjectField = "ObjectId";

		/// <summary>
		/// Name of the container's name field.
		/// </summary>
		public const string ContainerNameField = "ContainerName";

		/// <summary>
		/// Name of the container object's field.
		/// </summary>
		public const string ContainerObjectField = "ContainerObjectId";

		/// <summary>
		/// Name of the field that stores the permitted types of the referenced object.
		/// </summary>
		public const string PermittedTypesField = "PermittedTypes";

		/// <summary>
		/// Posfix for the class that will be used to store Global ACL of the class.
		/// </summary>
		public const string GlobalACLPostfix = "_GlobalACL";

		/// <summary>
		/// Postfix for the class that will be used to store Object Roles of the class.
		/// </summary>
		public const string ObjectRolePostfix = "_Role";

		/// <summary>
		/// Postfix for the class that will be used to store Rights Table of the class.
		/// </summary>
		public const string RightsPostfix = "_Rights";

		/// <summary>
		/// Postfix for the class that will be used to store Object Roles of the class.
		/// </summary>
		public const string ExceptionACLPostfix = "_ExceptionACL";

		/// <summary>
		/// Name of the base rights table.
		/// </summary>
		public const string BaseRightsTableName = "mcweb_BaseRights";
		#endregion

		/// <summary>
		/// Id of the system user.
		/// </summary>
		public static readonly int SystemUser;

		/// <summary>
		/// One lock guards the add and remove accessors of all events. Raising reads a field once,
		/// so a handler removed concurrently may still get one last call.
		/// </summary>
		private static Object lockObject = new Object();

		#region EventHandlers
		private static EventHandler<SecurityRightChangedEventArgs> _RightRegistering;

		/// <summary>
		/// Occurs when [right registering].
		/// </summary>
		public static event EventHandler<SecurityRightChangedEventArgs> RightRegistering
		{
			add
			{
				lock (lockObject)
				{
					_RightRegistering += value;
				}
			}
			remove
			{
				lock (lockObject)
				{
					_RightRegistering -= value;
				}
			}
		}

		private static EventHandler<SecurityRightChangedEventArgs> _RightRegistered;
		/// <summary>
		/// Occurs when [right registered].
		/// </summary>
		public static event EventHandler<SecurityRightChangedEventArgs> RightRegistered
		{
			add
			{
				lock (lockObject)
				{
					_RightRegistered += value;
				}
			}
			remove
			{
				lock (lockObject)
				{
					_RightRegistered -= value;
				}
			}
		}

		private static EventHandler<SecurityRightChangedEventArgs> _RightUnregistering;
		/// <summary>
		/// Occurs when [right unregistering].
		/// </summary>
		public static event EventHandler<SecurityRightChangedEventArgs> RightUnregistering
		{
			add
			{
				lock (lockObject)
				{
					_RightUnregistering += value;
				}
			}
			remove
			{
				lock (lockObject)
				{
					_RightUnregistering -= value;
				}
			}
		}

		private static EventHandler<SecurityRightChangedEventArgs> _RightUnregistered;
		/// <summary>
		/// Occurs when [right unregistered].
		/// </summary>
		public static event EventHandler<SecurityRightChangedEventArgs> RightUnregistered
		{
			add
			{
				lock (lockObject)
				{
					_RightUnregistered += value;
				}
			}
			remove
			{
				lock (lockObject)
				{
					_RightUnregistered -= value;
				}
			}
		}

		private static EventHandler<SecurityQueryConditionCreatingEventArgs> _CreatingQueryCondition;
		/// <summary>
		/// Occurs when [creating query condition].
		/// </summary>
		internal static event EventHandler<SecurityQueryConditionCreatingEventArgs> CreatingQueryCondition
		{
			add
			{
				lock (lockObject)
				{
					_CreatingQueryCondition += value;
				}
			}
			remove
			{
				lock (lockObject)
				{
					_CreatingQueryCondition -= value;
				}
			}
		}

		// SecurityQueryCreatingEventArgs
		private static EventHandler<SecurityQueryCreatingEventArgs> _CreatingGetAllowedRightsQuery;
		/// <summary>
		/// Occurs when [creating get allowed rights query].
		/// </summary>
		internal static event EventHandler<SecurityQueryCreatingEventArgs> CreatingGetAllowedRightsQuery
		{
			add
			{
				lock (lockObject)
				{
					_CreatingGetAllowedRightsQuery += value;
				}
			}
			remove
			{
				lock (lockObject)
				{
					_CreatingGetAllowedRightsQuery -= value;
				}
			}
		}

		// SecurityQueryCreatingEventArgs
		private static EventHandler<SecurityQueryCreatingEventArgs> _CreatingFullAclSqlViewQuery;

		/// <summary>
		/// Occurs when [creating full acl SQL view query].
		/// </summary>
		internal static event EventHandler<SecurityQueryCreatingEventArgs> CreatingFullAclSqlViewQuery
		{
			add
			{
				lock (lockObject)
				{
					_CreatingFullAclSqlViewQuery += value;
				}
			}
			remove
			{
				lock (lockObject)
				{
					_CreatingFullAclSqlViewQuery -= value;
				}
			}
		}
		#endregion

		#region RaiseEvent
		/// <summary>
		/// Raises the right changed event.
		/// </summary>
		/// <param name="eventHandler">The event handler.</param>
		/// <param name="metaClass">The meta class.</param>
		/// <param name="rightName">Name of the right.</param>
		/// <param name="friendlyName">Name of the friendly.</param>
		private static void RaiseRightChangedEvent(EventHandler<SecurityRightChangedEventArgs> eventHandler, MetaClass metaClass, string rightName, string friendlyName)
		{
			// The meta class is passed as the sender.
			if (eventHandler != null)
				eventHandler(metaClass, new SecurityRightChangedEventArgs(metaClass, rightName, friendlyName));
		}
		#endregion

		#region PrincipalGroupsResolving
		private static PrincipalGroupsResolving _principalGroupsResolving;

		/// <summary>
		/// Gets or sets the method to be invoken on principal groups resolving.
		/// </summary>
		/// <value>The principal groups resolving.</value>
		public static PrincipalGroupsResolving PrincipalGroupsResolving
		{
			get { return _principalGroupsResolving; }
			set { _principalGroupsResolving = value; }
		}
		#endregion

		/// <summary>
		/// The static constructor hooks the query builder and the role manager the first time
		/// Security is touched: at the latest when the service registry registers the security
		/// service. The query builder loads the registry before the first query of a class with
		/// installed services; role mirroring needs it loaded before the first role change.
		/// </summary>
		static Security()
		{
			// SystemUser is taken once from DataContext and never changes afterwards.
			SystemUser = (int)DataContext.SystemUser;
			SelectCommandBuilder.WritingQuery += new EventHandler(SqlSelectSpBuilder_WritingQuery);

            RoleManager.ObjectRoleRegistered += new EventHandler<RoleChangedEventArgs>(Security_ObjectRoleRegistered);
            RoleManager.ObjectRoleUnregistering += new EventHandler<RoleChangedEventArgs>(Security_ObjectRoleUnregistering);
            RoleManager.PrincipalToObjectRoleAdded += new EventHandler<RoleChangedEventArgs>(Security_PrincipalToObjectRoleAdded);
            RoleManager.PrincipalFromObjectRoleRemoving += new EventHandler<RoleChangedEventArgs>(Security_PrincipalFromObjectRoleRemoving);
        }

        /// <summary>
        /// Scans every meta class for reference fields pointing at metaClass that have role copies
        /// enabled. The handlers below use this to mirror role changes onto those copies.
        /// </summary>
        internal static MetaField[] GetReferencesWithAddedObjectRoles(MetaClass metaClass)
        {
            List<MetaField> fields = new List<MetaField>();
            foreach (MetaClass mc in DataContext.Current.MetaModel.MetaClasses)
            {
                foreach (MetaField mf in mc.GetReferences(metaClass.Name))
                {
                    if (AreObjectRolesAddedFromRefernce(mf))
                    {
                        fields.Add(mf);
                    }
                }
            }
            return fields.ToArray();
        }

        private static void Security_PrincipalFromObjectRoleRemoving(object sender, RoleChangedEventArgs e)
        {
            MetaField[] mfs = GetReferencesWithAddedObjectRoles(e.MetaClass);
            int principalId = (int)(PrimaryKeyId)e.Object.Properties[PrincipalField].Value;

            foreach (MetaField mf in mfs)
            {
                // Role copies on the referring class are identified by ClassName
                // "<ReferencedClass>::<Field>" plus the same RoleName as the changed role.
                string className = string.Format("{0}::{1}", e.MetaClass.Name, mf.Name);
                Role adminRole = new Role(e.MetaClass, (int)(PrimaryKeyId)e.Object.Properties["RoleId"].Value);
                Role[] roles = Role.List(mf.Owner,
                                         FilterElement.EqualElement("RoleName", adminRole.Properties["RoleName"].Value),
                                         FilterElement.EqualElement("ClassName", className));
                // When no copy with that name exists, nothing is mirrored.
                if (roles.Length > 0)
                {
                    int roleId = roles[0].PrimaryKeyId.Value;

                    // Every object that references the changed object receives the same principal
                    // change in its copied role.
                    MetaObject[] mos = MetaObject.List(mf.Owner,
                                                     FilterElement.EqualElement(mf.Name, (int)(PrimaryKeyId)e.Object.Properties[ObjectField].Value));

                    foreach (MetaObject mo in mos)
                    {
                        RoleManager.RemovePrincipalFromObjectRole(mf.Owner, mo.PrimaryKeyId.Value, roleId, principalId);
                    }
                }
            }
        }

        private static void Security_PrincipalToObjectRoleAdded(object sender, RoleChangedEventArgs e)
        {
            MetaField[] mfs = GetReferencesWithAddedObjectRoles(e.MetaClass);
            int principalId = (int)(PrimaryKeyId)e.Object.Properties[PrincipalField].Value;

            foreach (MetaField mf in mfs)
            {
                string className = string.Format("{0}::{1}", e.MetaClass.Name, mf.Name);
                Role adminRole = new Role(e.MetaClass, (int)(PrimaryKeyId)e.Object.Properties["RoleId"].Value);
                Role[] roles = Role.List(mf.Owner,
                                         FilterElement.EqualElement("RoleName", adminRole.Properties["RoleName"].Value),
                                         FilterElement.EqualElement("ClassName", className));
                if (roles.Length > 0)
                {
                    int roleId = roles[0].PrimaryKeyId.Value;

                    MetaObject[] mos = MetaObject.List(mf.Owner,
                                                     FilterElement.EqualElement(mf.Name, (int)(PrimaryKeyId)e.Object.Properties[ObjectField].Value));

                    foreach (MetaObject mo in mos)
                    {
                        RoleManager.AddPrincipalToObjectRole(mf.Owner, mo.PrimaryKeyId.Value, roleId, principalId);
                    }
                }
            }
        }

        private static void Security_ObjectRoleUnregistering(object sender, RoleChangedEventArgs e)
        {
            MetaField[] mfs = GetReferencesWithAddedObjectRoles(e.MetaClass);
            MetaClass metaClass = e.MetaClass;
            MetaObject obj = e.Object;

            // The copies of the role on every referring class are deleted in one transaction
            // before the original role goes away.
            using (TransactionScope scope = DataContext.Current.BeginTransaction())
            {
                foreach (MetaField mf in mfs)
                {
                    string className = string.Format("{0}::{1}", metaClass.Name, mf.Name);
                    Role[] roles = Role.List(mf.Owner, FilterElement.EqualElement("RoleName", obj.Properties["RoleName"].Value),
                                             FilterElement.EqualElement("ClassName", className));
                    foreach (Role role in roles)
                    {
                        role.Delete();
                    }
                }

                scope.Commit();
            }
        }

        private static void Security_ObjectRoleRegistered(object sender, RoleChangedEventArgs e)
        {
            MetaField[] mfs = GetReferencesWithAddedObjectRoles(e.MetaClass);
            MetaClass metaClass = e.MetaClass;
            MetaObject obj = e.Object;

            // A newly registered role is copied to every referring class with role copies enabled,
            // so later principal assignments have a copy to mirror into.
            using (TransactionScope scope = DataContext.Current.BeginTransaction())
            {
                foreach (MetaField mf in mfs)
                {
                    string className = string.Format("{0}::{1}", metaClass.Name, mf.Name);

                    Role role = new Role(mf.Owner);
                    role.ClassName = className;
                    role.RoleName = obj.Properties["RoleName"].GetValue<string>();
                    role.FriendlyName = obj.Properties["FriendlyName"].GetValue<string>();
                    role.PluralName = obj.Properties["PluralName"].GetValue<string>();
                    role.AllowEmpty = obj.Properties["AllowEmpty"].GetValue<bool>();
                    role.AllowMultiple = obj.Properties["AllowMultiple"].GetValue<bool>();
                    role.PermittedTypes = obj.Properties[PermittedTypesField].GetValue<int[]>();
                    role.Save();
                }

                scope.Commit();
            }
        }

        /// <devdoc>
        /// This handler analyzes changes inside SelectCommandBuilder and adds security check query instance if
        /// the root MetaClass supports "Security" Business Services.
        /// </devdoc>
        private static void SqlSelectSpBuilder_WritingQuery(object sender, EventArgs e)
        {
            SelectCommandBuilder builder = (SelectCommandBuilder)sender;
            if (builder.TableConfig == null)
                return;

            DataContext ctx = DataContext.Current;
            // The system user, or code with no DataContext, never gets the read filter.
            if (ctx == null || CurrentUserId == SystemUser)
                return;

            // get root meta class to check whether it supports security mechanism
            MetaClass rootMetaClass = builder.TableConfig.Owner as MetaClass;

            // The filter applies only to classes where the "McSecurity" service is installed, and
            // only outside a SkipSecurityCheckScope.
            if (rootMetaClass != null && BusinessObjectServiceManager.IsServiceInstalled(rootMetaClass, "McSecurity") && !SkipSecurityCheckScope.IsActive)
            {
                // Build security sql query
                int currentPrincipalId = CurrentUserId;

                string currentPrincipalGroups = GetPrincipalGroups(currentPrincipalId);
                builder.Script.Parameters.Add("@PrincipalGroups", currentPrincipalGroups);

                // The comma list travels as the @PrincipalGroups parameter and is expanded once
                // into a table variable by the SQL function Split. The condition can then select
                // from @PrincipalGroupsTable instead of repeating the list. This prefix must run
                // before the filtered SELECT, so it goes into Prefixes rather than Filters.
                builder.Prefixes.Add("DECLARE @PrincipalGroupsTable TABLE (PrincipalId int)\r\nINSERT INTO @PrincipalGroupsTable (PrincipalId) SELECT Item FROM Split(@PrincipalGroups)\r\n\r\n");
                string securityCondition = null;

                // Raise event that lets to customize query condition
                if (_CreatingQueryCondition != null)
                {
                    SecurityQueryConditionCreatingEventArgs args = new SecurityQueryConditionCreatingEventArgs(rootMetaClass, "SELECT PrincipalId FROM @PrincipalGroupsTable");
                    _CreatingQueryCondition(rootMetaClass, args);
                    securityCondition = args.Condition;
                }

                // If the query is not overrided by EventHandler then build default query instance
                if (securityCondition == null)
                    securityCondition = CreateDefaultSecurityQuery(rootMetaClass, "SELECT PrincipalId FROM @PrincipalGroupsTable");

                // Add the previously created query into FilterElement collection of select meta object query.
                FilterElementCollection tmpColl = builder.Filters;
                FilterElement reCr = new FilterElement(String.Empty, FilterElementType.Custom, securityCondition.ToString());

                // The security condition is placed first and the caller's filters are wrapped in
                // one AND block. This keeps OR conditions among the existing filters from escaping
                // the security check. With no existing filters, the condition is simply added.
                if (builder.Filters.Count > 0)
                {
                    builder.Filters = new FilterElementCollection(reCr, new AndBlockFilterElement(tmpColl.ToArray()));
                }
                else
                    builder.Filters.Add(reCr);
            }
        }

        /// <summary>
        /// Gets the principal groups to be handled by query.
        /// </summary>
        /// <returns></returns>
        public static string GetPrincipalGroups(int principalId)
        {
            // The result is cached in DataContext.Current.Attributes per principal id, so the
            // resolver runs at most once per principal for the life of that context. Later group
            // changes are not seen through the same context.
            string key = String.Format("McSecurity::GetPrincipalGroups::{0}", principalId);
            // Serach for already cached data
            if (DataContext.Current.Attributes.ContainsKey(key))
                return DataContext.Current.Attributes.GetValue<string>(key);

            string retVal = String.Empty;

            if (PrincipalGroupsResolving != null)
            {
                // Example: principal 5 with groups [12, 40] produces "5, 12, 40". The principal
                // itself always comes first. An empty group array produces just "5". The string is
                // also inlined into SQL IN lists and fed to Split, so it must stay a
                // comma-separated list of integers.
                int[] principalGroups = PrincipalGroupsResolving(principalId);
                StringBuilder sb = new StringBuilder(255);
                sb.Append(principalId);

                foreach (int principalGroup in principalGroups)
                    sb.AppendFormat(", {0}", principalGroup);

                retVal = sb.ToString();
            }

            // With no resolver set, only the principal's own id is used.
            if (String.IsNullOrEmpty(retVal))
                retVal = principalId.ToString();

            // Cache data
            DataContext.Current.Attributes.Set(key, retVal);

            return retVal;
        }

        /// <summary>
        /// Gets the principal groups to use in Like command
        /// </summary>
        /// <returns></returns>
        public static string GetPrincipalGroupsLikeStyled(int principalId)
        {
            // Example: principal 5 with groups [12, 40] produces ".5.12.40.". Every id is
            // surrounded by dots so a LIKE pattern such as '%.12.%' matches whole ids only. With
            // no resolver the literal text "NULL" is cached and returned.
            string key = String.Format("McSecurity::GetPrincipalGroupsLikeStyled::{0}", principalId);
            // Serach for already cached data
            if (DataContext.Current.Attributes.ContainsKey(key))
                return DataContext.Current.Attributes.GetValue<string>(key);

            string retVal = String.Empty;

            if (PrincipalGroupsResolving != null)
            {
                int[] principalGroups = PrincipalGroupsResolving(principalId);
                StringBuilder sb = new StringBuilder(255);
                sb.Append('.'); 
                sb.Append(principalId); 
                sb.Append('.');

                foreach (int principalGroup in principalGroups)
                {
                    sb.Append(principalGroup.ToString());
                    sb.Append('.');
                }

                retVal = sb.ToString();
            }

            if (String.IsNullOrEmpty(retVal))
                retVal = "NULL";

            // Cache data
            DataContext.Current.Attributes.Set(key, retVal);

            return retVal;
        }

        #region SkipSecurityCheckScope
        /// <summary>
        /// Builds default security sql query instance.
        /// </summary>
        /// <param name="metaClass"></param>
        /// <param name="sbCurrentPrincipalAllGroup"></param>
        /// <returns></returns>
        private static string CreateDefaultSecurityQuery(MetaClass metaClass, string sbCurrentPrincipalAllGroup)
        {
            // Build default security sql code
            StringBuilder securityCondition = new StringBuilder();
            securityCondition.AppendFormat("({0}", Environment.NewLine);

            // Builds the read filter appended to every secured select. A row passes when the
            // object ACL or the global ACL grants Read (2) to any of the principal's groups. It is
            // then removed again if the global ACL or the object ACL forbids Read (3) for any
            // group, so a forbid always overrides an allow. The row alias t01 and the "<Class>Id"
            // key column are assumed to be what SelectCommandBuilder emits.
            securityCondition.AppendFormat("t01.{1}Id IN{0}", Environment.NewLine, metaClass.Name); // class's primary id field
            securityCondition.AppendFormat("	({0}", Environment.NewLine);
            securityCondition.AppendFormat("	SELECT ObjectId{0}", Environment.NewLine);
            securityCondition.AppendFormat("	FROM cls_{1}_ACL{0}", Environment.NewLine, metaClass.Name);
            securityCondition.AppendFormat("	WHERE [Read] = 2 AND PrincipalId IN {0}", Environment.NewLine);
            securityCondition.AppendFormat("	({1}){0}", Environment.NewLine, sbCurrentPrincipalAllGroup);
            securityCondition.AppendFormat("	){0}", Environment.NewLine);

            securityCondition.AppendFormat("OR {0}", Environment.NewLine);
            // The global check is an EXISTS with no link to the row, so a global allow opens every
            // record of the class to that principal.
            securityCondition.AppendFormat("	EXISTS (SELECT * FROM cls_{1}_GlobalACL WHERE [Read] = 2 AND PrincipalId IN ", Environment.NewLine, metaClass.Name);
            securityCondition.AppendFormat("	({1})){0}", Environment.NewLine, sbCurrentPrincipalAllGroup);

            securityCondition.AppendFormat("){0}", Environment.NewLine);

            // A global forbid hides every record of the class, even records with an explicit
            // per-object allow.
            securityCondition.AppendFormat("AND NOT EXISTS (SELECT * FROM cls_{1}_GlobalACL WHERE [Read] = 3 AND PrincipalId IN ", Environment.NewLine, metaClass.Name);
            securityCondition.AppendFormat("({1})){0}", Environment.NewLine, sbCurrentPrincipalAllGroup);

            securityCondition.AppendFormat("AND t01.{1}Id NOT IN{0}", Environment.NewLine, metaClass.Name); // class's primary id field
            securityCondition.AppendFormat("({0}", Environment.NewLine);
            securityCondition.AppendFormat("	SELECT ObjectId{0}", Environment.NewLine);
            securityCondition.AppendFormat("	FROM cls_{1}_ACL A{0}", Environment.NewLine, metaClass.Name);
            securityCondition.AppendFormat("	WHERE [Read] = 3 AND PrincipalId IN{0}", Environment.NewLine);
            securityCondition.AppendFormat("	({1}){0}", Environment.NewLine, sbCurrentPrincipalAllGroup);
            securityCondition.AppendFormat(")");

            return securityCondition.ToString();
        }

		/// <summary>
		/// Initializes this instance.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		public static void Init()
		{
			// Init runs under a type-wide lock and subscribes only once, so repeated calls do not
			// attach the deletion handler twice.
			if(isInit == true)
				return;

			MetaClassManager.MetaFieldDeleting += new EventHandler<MetaFieldEventArgs>(MetaClassManager_MetaFieldDeleting);

			isInit = true;
		}

		private static bool isInit = false;

		private static void MetaClassManager_MetaFieldDeleting(object sender, MetaFieldEventArgs e)
		{
			MetaClass mc = e.MetaClass;
			MetaField mf = e.MetaField;

            if (mf.GetMetaType().McDataType == McDataType.Reference)
            {
                // Before a secured reference field is deleted, its role copies and marker are
                // removed, but only when copies were enabled and both classes have the security
                // service.
                if (mf.Attributes.ContainsKey("McSecurity") && BusinessObjectServiceManager.IsServiceInstalled(mc, "McSecurity") && BusinessObjectServiceManager.IsServiceInstalled(mf.Attributes.GetValue<string>("MetaClassName"), "McSecurity"))
                {
                    RemoveObjectRolesFromReference(mf);
                }
            }
		}
		#endregion

		#region PublicProperty
		/// <summary>
		/// Gets or sets the current user id.
		/// </summary>
		/// <value>The current user id.</value>
		public static int CurrentUserId
		{
			get { return (int)DataContext.Current.CurrentUserId; }
			set { DataContext.Current.CurrentUserId = value; }
		}
		#endregion

		#region Global ACL Managing
		private static string GetGlobalAclClassName(string originalClassName)
		{
			// Example: class "Task" gives the meta class name "Task_GlobalACL".
			return String.Format("{0}{1}", originalClassName, GlobalACLPostfix);
		}

		/// <summary>
		/// Gets the global ACL meta class.
		/// </summary>
		/// <param name="originalClass">The original class.</param>
		/// <returns></returns>
		public static MetaClass GetGlobalAclMetaClass(MetaClass originalClass)
		{
			if (originalClass == null)
				throw new ArgumentNullException("originalClass");

			return DataContext.Current.GetMetaClass(GetGlobalAclClassName(originalClass.Name));
		}

		/// <summary>
		/// Gets the global ACL meta class.
		/// </summary>
		/// <param name="originalClassName">Name of the original class.</param>
		/// <returns></returns>
		public static MetaClass GetGlobalAclMetaClass(string originalClassName)
		{
			if (originalClassName == null)
				throw new ArgumentNullException("originalClassName");

			return DataContext.Current.GetMetaClass(GetGlobalAclClassName(originalClassName));
		}

		/// <summary>
		/// Gets the global ace.
		/// </summary>
		/// <param name="originalClass">The original class.</param>
		/// <param name="id">The id.</param>
		/// <returns></returns>
		public static SecurityGlobalAce GetGlobalAce(MetaClass originalClass, int id)
		{
			if (originalClass == null)
				throw new ArgumentNullException("originalClass");

			return new SecurityGlobalAce(originalClass, id);
		}

		/// <summary>
		/// Gets the global ace.
		/// </summary>
		/// <param name="originalClassName">Name of the original class.</param>
		/// <param name="id">The id.</param>
		/// <returns></returns>
		public static SecurityGlobalAce GetGlobalAce(string originalClassName, int id)
		{
			if (originalClassName == null)
				throw new ArgumentNullException("originalClassName");

			return new SecurityGlobalAce(DataContext.Current.GetMetaClass(originalClassName), id);
		}

		/// <summary>
		/// Gets the global ace.
		/// </summary>
		/// <param name="originalClassName">Name of the original class.</param>
		/// <param name="principalId">The principal id.</param>
		/// <returns></returns>
		public static SecurityGlobalAce GetGlobalAceByPrincipal(string originalClassName, int principalId)
		{
			if (originalClassName == null)
				throw new ArgumentNullException("originalClassName");

			return GetGlobalAceByPrincipal(DataContext.Current.GetMetaClass(originalClassName), principalId);
		}

		/// <summary>
		/// Gets the global ace.
		/// </summary>
		/// <param name="originalClass">The original class.</param>
		/// <param name="principalId">The principal id.</param>
		/// <returns></returns>
		public static SecurityGlobalAce GetGlobalAceByPrincipal(MetaClass originalClass, int principalId)
		{
			if (originalClass == null)
				throw new ArgumentNullException("originalClass");

			FilterElement fe = new FilterElement(PrincipalField, FilterElementType.Equal, principalId);
			SecurityGlobalAce[] aces = SecurityGlobalAce.List(originalClass, fe);
			// Only the first matching entry is returned, and the order among several entries for
			// one principal is not specified.
			return aces.Length > 0 ? aces[0] : null;
		}

		/// <summary>
		/// Gets the global acl.
		/// </summary>
		/// <param name="originalClassName">Name of the original class.</param>
		/// <returns></returns>
		public static SecurityGlobalAce[] GetGlobalAcl(string originalClassName)
		{
			if (originalClassName == null)
				throw new ArgumentNullException("originalClassName");

			return SecurityGlobalAce.List(DataContext.Current.GetMetaClass(originalClassName));
		}

		/// <summary>
		/// Gets the global acl.
		/// </summary>
		/// <param name="originalClass">The original class.</param>
		/// <returns></returns>
		public static SecurityGlobalAce[] GetGlobalAcl(MetaClass originalClass)
		{
			if (originalClass == null)
				throw new ArgumentNullException("originalClass");

			return SecurityGlobalAce.List(originalClass);
		}
		#endregion

		#region Exception ACL Managing
		private static string GetExceptionAclClassName(string originalClassName)
		{
			return String.Format("{0}{1}", originalClassName, ExceptionACLPostfix);
		}

		/// <summary>
		/// Gets the Exception ACL meta class.
		/// </summary>
		/// <param name="originalClassName">Name of the original class.</param>
		/// <returns></returns>
		public static MetaClass GetExceptionAclMetaClass(string originalClassName)
		{
			if (originalClassName == null)
				throw new ArgumentNullException("originalClassName");

			return DataContext.Current.GetMetaClass(GetExceptionAclClassName(originalClassName));
		}

		/// <summary>
		/// Gets the exception ace.
		/// </summary>
		/// <param name="originalClassName">Name of the original class.</param>
		/// <param name="id">The id.</param>
		/// <returns></returns>
		public static SecurityExceptionAce GetExceptionAce(string originalClassName, int id)
		{
			if (originalClassName == null)
				throw new ArgumentNullException("originalClassName");

			return new SecurityExceptionAce(DataContext.Current.GetMetaClass(originalClassName), id);
		}

		/// <summary>
		/// Gets the exception ace.
		/// </summary>
		/// <param name="originalClass">The original class.</param>
		/// <param name="id">The id.</param>
		/// <returns></returns>
		public static SecurityExceptionAce GetExceptionAce(MetaClass originalClass, int id)
		{
			if (originalClass == null)
				throw new ArgumentNullException("originalClass");

			return new SecurityExceptionAce(originalClass, id);
		}

		/// <summary>
		/// Gets the exception ace.
		/// </summary>
		/// <param name="originalClassName">Name of the original class.</param>
		/// <param name="objectId">The object id.</param>
		/// <param name="principalId">The principal id.</param>
		/// <returns></returns>
		public static SecurityExceptionAce GetExceptionAceByPrincipal(string originalClassName, int objectId, int principalId)
		{
			if (originalClassName == null)
				throw new ArgumentNullException("originalClassName");

			return GetExceptionAceByPrincipal(DataContext.Current.GetMetaClass(originalClassName), objectId, principalId);
		}

		/// <summary>
		/// Gets the exception ace.
		/// </summary>
		/// <param name="originalClass">The original class.</param>
		/// <param name="objectId">The object id.</param>
		/// <param name="principalId">The principal id.</param>
		/// <returns></returns>
		public static SecurityExceptionAce GetExceptionAceByPrincipal(MetaClass originalClass, int objectId, int principalId)
		{
			if (originalClass == null)
				throw new ArgumentNullException("originalClass");

			SecurityExceptionAce[] aces = SecurityExceptionAce.List(originalClass,
				FilterElement.EqualElement(ObjectField, objectId),
				FilterElement.EqualElement(PrincipalField, principalId),
				FilterElement.IsNullElement(ContainerNameField));

			// Template-derived rows are excluded, so this finds only the directly assigned entry
			// for the object.
			return aces.Length > 0 ? aces[0] : null;
		}

		/// <summary>
		/// Gets the exception ace.
		/// </summary>
		/// <param name="originalClassName">Name of the original class.</param>
		/// <param name="objectId">The object id.</param>
		/// <param name="includeTemplatedItems">if set to <c>true</c> [include templated items].</param>
		/// <returns></returns>
		public static SecurityExceptionAce[] GetExceptionAcl(string originalClassName, int objectId, bool includeTemplatedItems)
		{
			if (originalClassName == null)
				throw new ArgumentNullException("originalClassName");

			return GetExceptionAcl(DataContext.Current.GetMetaClass(originalClassName), objectId, includeTemplatedItems);
		}

		/// <summary>
		/// Gets the exception acl.
		/// </summary>
		/// <param name="originalClass">The original class.</param>
		/// <param name="objectId">The object id.</param>
		/// <param name="includeTemplatedItems">if set to <c>true</c> [include templated items].</param>
		/// <returns></returns>
		public static SecurityExceptionAce[] GetExceptionAcl(MetaClass originalClass, int objectId, bool includeTemplatedItems)
		{
			if (originalClass == null)
				throw new ArgumentNullException("originalClass");

			List<FilterElement> fes = new List<FilterElement>();
			fes.Add(FilterElement.EqualElement(ObjectField, objectId));

			// Without templated items, only rows that are not bound to a container are returned.
			if (!includeTemplatedItems)
				fes.Add(FilterElement.IsNullElement(ContainerNameField));

			return SecurityExceptionAce.List(originalClass, fes.ToArray());
		}

		/// <summary>
		/// Gets the exception acl.
		/// </summary>
		/// <param name="originalClassName">Name of the original class.</param>
		/// <param name="containerName">Name of the container.</param>
		/// <param name="containerObjectId">The container object id.</param>
		/// <param name="includeTemplates">if set to <c>true</c> [include templates].</param>
		/// <param name="includeTemplatedItems">if set to <c>true</c> [include templated items].</param>
		/// <returns></returns>
		public static SecurityExceptionAce[] GetExceptionAcl(string originalClassName, string containerName, int containerObjectId, bool includeTemplates, bool includeTemplatedItems)
		{
			if (originalClassName == null)
				throw new ArgumentNullException("originalClassName");

			return GetExceptionAcl(DataContext.Current.GetMetaClass(originalClassName), containerName, containerObjectId, includeTemplates, includeTemplatedItems);
		}

		/// <summary>
		/// Gets the exception acl.
		/// </summary>
		/// <param name="originalClass">The original class.</param>
		/// <param name="containerName">Name of the container.</param>
		/// <param name="containerObjectId">The container object id.</param>
		/// <param name="includeTemplates">if set to <c>true</c> [include templates].</param>
		/// <param name="includeTemplatedItems">if set to <c>true</c> [include templated items].</param>
		/// <returns></returns>
		public static SecurityExceptionAce[] GetExceptionAcl(MetaClass originalClass, string containerName, int containerObjectId, bool includeTemplates, bool includeTemplatedItems)
		{
			if (originalClass == null)
				throw new ArgumentNullException("originalClass");

			List<FilterElement> fes = new List<FilterElement>();
			fes.Add(FilterElement.EqualElement(ContainerNameField, containerName));
			fes.Add(FilterElement.EqualElement(ContainerObjectField, containerObjectId));

			// When includeTemplates and includeTemplatedItems are both false, the IS NOT NULL and
			// IS NULL filters exclude each other and the result is always empty.
			if (!includeTemplates)
				fes.Add(FilterElement.IsNotNullElement(ObjectField));

			if (!includeTemplatedItems)
				fes.Add(FilterElement.IsNullElement(ObjectField));

			return SecurityExceptionAce.List(originalClass, fes.ToArray());
		}

		/// <summary>
		/// Gets the exception acl.
		/// </summary>
		/// <param name="originalClassName">Name of the original class.</param>
		/// <param name="containerName">Name of the container.</param>
		/// <param name="containerObjectId">The container object id.</param>
		/// <param name="principalId">The principal id.</param>
		/// <param name="includeTemplates">if set to <c>true</c> [include templates].</param>
		/// <param name="includeTemplatedItems">if set to <c>true</c> [include templated items].</param>
		/// <returns></returns>
		public static SecurityExceptionAce[] GetExceptionAcl(string originalClassName, string containerName, int containerObjectId, int principalId, bool includeTemplates, bool includeTemplatedItems)
		{
			if (originalClassName == null)
				throw new ArgumentNullException("originalClassName");

			return GetExceptionAcl(DataContext.Current.GetMetaClass(originalClassName), containerName, containerObjectId, principalId, includeTemplates, includeTemplatedItems);
		}

		/// <summary>
		/// Gets the exception acl.
		/// </summary>
		/// <param name="originalClass">The original class.</param>
		/// <param name="containerName">Name of the container.</param>
		/// <param name="containerObjectId">The container object id.</param>
		/// <param name="principalId">The principal id.</param>
		/// <param name="includeTemplates">if set to <c>true</c> [include templates].</param>
		/// <param name="includeTemplatedItems">if set to <c>true</c> [include templated items].</param>
		/// <returns></returns>
		public static SecurityExceptionAce[] GetExceptionAcl(MetaClass originalClass, string containerName, int containerObjectId, int principalId, bool includeTemplates, bool includeTemplatedItems)
		{
			if (originalClass == null)
				throw new ArgumentNullException("exceptionAcl");

			List<FilterElement> fes = new List<FilterElement>();
			fes.Add(FilterElement.EqualElement(ContainerNameField, containerName));
			fes.Add(FilterElement.EqualElement(ContainerObjectField, containerObjectId));
			fes.Add(FilterElement.EqualElement(PrincipalField, principalId));

			if (!includeTemplates)
				fes.Add(FilterElement.IsNotNullElement(ObjectField));

			if (!includeTemplatedItems)
				fes.Add(FilterElement.IsNullElement(ObjectField));

			return SecurityExceptionAce.List(originalClass, fes.ToArray());
		}

		/// <summary>
		/// Adds the exception ACL template.
		/// </summary>
		/// <param name="originalClassName">Name of the original class.</param>
		/// <param name="principalId">The principal id.</param>
		/// <param name="containerName">Name of the container.</param>
		/// <param name="containerId">The container id.</param>
		/// <param name="rights">The rights.</param>
		/// <param name="rightValues">The right values.</param>
		public static void AddExceptionAclTemplate(string originalClassName, int principalId, string containerName, int containerId, System.Collections.Generic.List<string> rights, System.Collections.Generic.List<int> rightValues)
		{
			MetaClass eMetaClass = GetExceptionAclMetaClass(originalClassName);

			using (TransactionScope scope = DataContext.Current.BeginTransaction())
			{
				// The first row saved is the template: it has no ObjectId, and RebuildExceptionAcl
				// later copies it to objects that join the container.
				MetaObject mo = new MetaObject(eMetaClass);
				MetaObjectPropertyCollection properties = mo.Properties;

				properties[PrincipalField].Value = principalId;
				properties[ContainerNameField].Value = containerName;
				properties[ContainerObjectField].Value = containerId;
				// rights and rightValues are parallel lists, so rightValues must have at least as
				// many items as rights.
				for (int i = 0; i < rights.Count; i++)
				{
					string rightName = rights[i];
					properties[rightName].Value = rightValues[i];
				}

				mo.Save();

				// create exception records for each added object
				string gContainerName = containerName.Split(new string[] { "::" }, StringSplitOptions.RemoveEmptyEntries)[1];
				MetaClass gMetaClass = DataContext.Current.GetMetaClass(originalClassName);
				MetaObject[] cMos = MetaObject.List(gMetaClass, FilterElement.EqualElement(gContainerName, containerId));

				// Each object already in the container gets its own copy of the template rights.
				// Only these per-object rows take effect in the ACL views.
				foreach (MetaObject cMo in cMos)
				{
					mo = new MetaObject(eMetaClass);
					properties = mo.Properties;

					properties[ObjectField].Value = cMo.PrimaryKeyId.Value;
					properties[PrincipalField].Value = principalId;
					properties[ContainerNameField].Value = containerName;
					properties[ContainerObjectField].Value = containerId;
					for (int i = 0; i < rights.Count; i++)
					{
						string rightName = rights[i];
						properties[rightName].Value = rightValues[i];
					}

					mo.Save();
				}

				StateMachineManager.RefreshReadAcl(gMetaClass);
				scope.Commit();
			}
		}

		/// <summary>
		/// Updates the exception ACL template.
		/// </summary>
		/// <param name="originalClassName">Name of the original class.</param>
		/// <param name="principalId">The principal id.</param>
		/// <param name="containerName">Name of the container.</param>
		/// <param name="containerId">The container id.</param>
		/// <param name="rights">The rights.</param>
		/// <param name="rightValues">The right values.</param>
		public static void UpdateExceptionAclTemplate(string originalClassName, int principalId, string containerName, int containerId, System.Collections.Generic.List<string> rights, System.Collections.Generic.List<int> rightValues)
		{
			MetaClass eMetaClass = GetExceptionAclMetaClass(originalClassName);

			using (TransactionScope scope = DataContext.Current.BeginTransaction())
			{
				// Passing true for both flags updates the template row and every per-object copy
				// together, keeping them equal.
				SecurityExceptionAce[] aces = GetExceptionAcl(originalClassName, containerName, containerId, principalId, true, true);

				foreach (SecurityExceptionAce ace in aces)
				{
					MetaObjectPropertyCollection properties = ace.Properties;

					for (int i = 0; i < rights.Count; i++)
					{
						string rightName = rights[i];
						properties[rightName].Value = rightValues[i];
					}

					ace.Save();
				}
				StateMachineManager.RefreshReadAcl(DataContext.Current.GetMetaClass(originalClassName));
				scope.Commit();
			}
		}

		/// <summary>
		/// Deletes the exception ACL template.
		/// </summary>
		/// <param name="originalClassName">Name of the original class.</param>
		/// <param name="containerName">Name of the container.</param>
		/// <param name="containerObjectId">The container object id.</param>
		/// <param name="principalId">The principal id.</param>
		public static void DeleteExceptionAclTemplate(string originalClassName, string containerName, int containerObjectId, int principalId)
		{

			// This deletes the template row and every per-object copy for that container and
			// principal. A null containerName is sent as an empty string, which matches only rows
			// stored with an empty name.
			StringBuilder sbQuery = new StringBuilder();
			sbQuery.AppendFormat("DELETE FROM cls_{0}{1}\r\n", originalClassName, Security.ExceptionACLPostfix);
			sbQuery.AppendFormat("WHERE ContainerName = @ContainerName AND ContainerObjectId = {0} AND PrincipalId = {1}\r\n",
			   containerObjectId,
			   principalId);
			SqlHelper.ExecuteScript(SqlContext.Current, sbQuery.ToString(),
				new SqlParameter[] { new SqlParameter("@ContainerName", containerName ?? String.Empty) });
			StateMachineManager.RefreshReadAcl(DataContext.Current.GetMetaClass(originalClassName));
		}
		#endregion

		#region Rights Class manipulation
		internal static string GetRightsTableName(string originalClassName)
		{
			// Example: class "Task" gives the table "cls_Task_Rights".
			return String.Format("{0}{1}{2}", "cls_", originalClassName, RightsPostfix);
		}
		#endregion

		#region Rights Managing
		/// <summary>
		/// Gets the meta class rights.
		/// </summary>
		/// <param name="className">Name of the class.</param>
		/// <returns></returns>
		public static SecurityRight[] GetMetaClassRights(string className)
		{
			if (className == null)
				throw new ArgumentNullException("className");

			return GetMetaClassRights(DataContext.Current.GetMetaClass(className));
		}

		/// <summary>
		/// Gets the meta class rights.
		/// </summary>
		/// <param name="securityOwnerMetaClass">The security owner meta class.</param>
		/// <returns></returns>
		public static SecurityRight[] GetMetaClassRights(MetaClass securityOwnerMetaClass)
		{
			if (securityOwnerMetaClass == null)
				throw new ArgumentNullException("securityOwnerMetaClass");

			return SecurityRight.List(securityOwnerMetaClass);
		}

		/// <summary>
		/// Gets the registered rights.
		/// </summary>
		/// <param name="metaClassName">Name of the meta class.</param>
		/// <returns></returns>
		public static string[] GetRegisteredRights(string metaClassName)
		{
			if (metaClassName == null)
				throw new ArgumentNullException("metaClassName");

			return GetRegisteredRights(DataContext.Current.MetaModel.MetaClasses[metaClassName]);
		}

		/// <summary>
		/// Gets the registered rights.
		/// </summary>
		/// <param name="metaClass">The meta class.</param>
		/// <returns></returns>
		public static string[] GetRegisteredRights(MetaClass metaClass)
		{
			if (metaClass == null)
				throw new ArgumentNullException("metaClass");

			// The cache key is per meta class. The list is read from cls_<Class>_Rights only on a
			// cache miss.
			string key = metaClass.ToString() + "_RegisteredRights";
			string[] values = DataContext.Current.Cache[key] as string[];

			if (values != null)
				return values;

			List<string> entries = new List<string>();
			Table t = SqlContext.Current.Database.Tables[String.Format("cls_{0}{1}", metaClass.Name, RightsPostfix)];
			foreach (CustomTableRow row in CustomTableRow.List(t))
			{
				entries.Add((string)row["RightName"]);
			}

			values = entries.ToArray();
			DataContext.Current.Cache.Insert(key, values);

			return values;
		}

		/// <summary>
		/// Gets the right item.
		/// </summary>
		/// <param name="className">Name of the class.</param>
		/// <param name="id">The id.</param>
		/// <returns></returns>
		public static CustomTableRow GetRightItem(string className, int id)
		{
			Table t = SqlContext.Current.Database.Tables[GetRightsTableName(className)];

			CustomTableRow[] rows = CustomTableRow.List(t, FilterElement.EqualElement("RightId", id));
			return rows.Length > 0 ? rows[0] : null;
		}

		/// <summary>
		/// Registers the right.
		/// </summary>
		/// <param name="metaClassName">Name of the meta class.</param>
		/// <param name="rightName">Name of the right.</param>
		/// <param name="friendlyName">Name of the friendly.</param>
		public static void RegisterRight(string metaClassName, string rightName, string friendlyName)
		{
			if (metaClassName == null)
				throw new ArgumentNullException("metaClassName");

			InternalRegisterRight(DataContext.Current.MetaModel.MetaClasses[metaClassName], rightName, friendlyName, null, true);
		}

		/// <summary>
		/// Registers the right.
		/// </summary>
		/// <param name="metaClass">The meta class.</param>
		/// <param name="rightName">Name of the right.</param>
		/// <param name="friendlyName">Name of the friendly.</param>
		public static void RegisterRight(MetaClass metaClass, string rightName, string friendlyName)
		{
			InternalRegisterRight(metaClass, rightName, friendlyName, null, true);
		}

		/// <summary>
		/// The steps run in this order: duplicate check, then the row in cls_&lt;Class&gt;_Rights,
		/// then one field per right in the global, role and exception ACL classes (default "1" =
		/// None), and finally the views. The views enumerate the right columns, so they must be
		/// regenerated after the fields exist. Everything after the duplicate check happens inside
		/// a meta-model edit scope that is saved only at the end.
		/// </summary>
		internal static void InternalRegisterRight(MetaClass metaClass, string rightName, string rightFriendlyName, Guid? baseRightUid, bool generateView)
		{
			if (metaClass == null)
				throw new ArgumentNullException("metaClass");

			if (rightName == null)
				throw new ArgumentNullException("rightName");

			// An empty friendly name falls back to the right name.
			if (String.IsNullOrEmpty(rightFriendlyName))
				rightFriendlyName = rightName;

			// validate
			Table t = SqlContext.Current.Database.Tables[string.Format("cls_{0}{1}", metaClass.Name, RightsPostfix)];
			// A right name may be registered only once per class. A duplicate throws before any
			// change is made.
			if (CustomTableRow.GetTotalCount(t, FilterElement.EqualElement("RightName", rightName)) > 0)
				throw new ArgumentException(String.Format("The right named '{0}' already added.", rightName), "rightName");

			MetaClassManager mcm = DataContext.Current.MetaModel;

			using (MetaClassManagerEditScope editScope = DataContext.Current.MetaModel.BeginEdit())
			{
				RaiseRightChangedEvent(_RightRegistering, metaClass, rightName, rightFriendlyName);

				CustomTableRow row = new CustomTableRow(t);
				row["RightName"] = rightName;
				row["FriendlyName"] = rightFriendlyName;
				if (baseRightUid.HasValue)
					row["BaseRightUid"] = baseRightUid.Value;
				row.Update();
				DataContext.Current.Cache.Remove(metaClass.ToString() + "_RegisteredRights");

				// create secure tables
				MetaClass mc_global = mcm.MetaClasses[String.Format("{0}{1}", metaClass.Name, GlobalACLPostfix)];
				// The field name equals the right name. The views and the rights queries refer to
				// it as a bracketed column [RightName], so the name must be a valid column name.
				mc_global.CreateMetaField(rightName, rightFriendlyName, "RightValue", false, "1", null);

				MetaClass mc_role = mcm.MetaClasses[String.Format("{0}{1}", metaClass.Name, ObjectRolePostfix)];
				mc_role.CreateMetaField(rightName, rightFriendlyName, "RightValue", false, "1", null);

				MetaClass mc_employee = mcm.MetaClasses[String.Format("{0}{1}", metaClass.Name, ExceptionACLPostfix)];
				mc_employee.CreateMetaField(rightName, rightFriendlyName, "RightValue", false, "1", null);

				RaiseRightChangedEvent(_RightRegistered, metaClass, rightName, rightFriendlyName);

				// Callers that register several rights in a row may pass false and build the views
				// once afterwards.
				if (generateView)
				{
					CreateAclSqlView(metaClass);
					CreateFullAclSqlView(metaClass);
				}

				editScope.SaveChanges();
			}
		}

		/// <summary>
		/// Unregisters the right.
		/// </summary>
		/// <param name="metaClassName">Name of the meta class.</param>
		/// <param name="rightName">Name of the right.</param>
		public static void UnregisterRight(string metaClassName, string rightName)
		{
			if (metaClassName == null)
				throw new ArgumentNullException("metaClassName");

			UnregisterRight(DataContext.Current.MetaModel.MetaClasses[metaClassName], rightName);
		}

		/// <summary>
		/// Unregisters the right.
		/// </summary>
		/// <param name="metaClass">The meta class.</param>
		/// <param name="rightName">Name of the right.</param>
		public static void UnregisterRight(MetaClass metaClass, string rightName)
		{
			if (metaClass == null)
				throw new ArgumentNullException("metaClass");

			if (rightName == null)
				throw new ArgumentNullException("rightName");

			MetaClassManager mcm = DataContext.Current.MetaModel;

			Table t = SqlContext.Current.Database.Tables[string.Format("cls_{0}{1}", metaClass.Name, RightsPostfix)];
			CustomTableRow[] rows = CustomTableRow.List(t, FilterElement.EqualElement("RightName", rightName));

			// An unknown right name is ignored without raising any event.
			if (rows.Length == 0)
				return;

			using (MetaClassManagerEditScope editScope = DataContext.Current.MetaModel.BeginEdit())
			{
				RaiseRightChangedEvent(_RightUnregistering, metaClass, rightName, String.Empty);

				foreach (CustomTableRow row in rows)
				{
					row.Delete();
				}
				DataContext.Current.Cache.Remove(metaClass.ToString() + "_RegisteredRights");

				// delete fields from secure tables
				MetaClass mc_global = mcm.MetaClasses[String.Format("{0}{1}", metaClass.Name, GlobalACLPostfix)];
				mc_global.DeleteMetaField(rightName);

				MetaClass mc_role = mcm.MetaClasses[String.Format("{0}{1}", metaClass.Name, ObjectRolePostfix)];
				mc_role.DeleteMetaField(rightName);

				MetaClass mc_employee = mcm.MetaClasses[String.Format("{0}{1}", metaClass.Name, ExceptionACLPostfix)];
				mc_employee.DeleteMetaField(rightName);

				RaiseRightChangedEvent(_RightUnregistered, metaClass, rightName, String.Empty);

				// The views are rebuilt after the columns are dropped. Otherwise the existing
				// views would still reference the removed columns.
				CreateAclSqlView(metaClass);
				CreateFullAclSqlView(metaClass);

				editScope.SaveChanges();
			}
		}

		/// <summary>
		/// Creates the ACL SQL view.
		/// </summary>
		/// <param name="metaClass">The meta class.</param>
		private static void CreateAclSqlView(MetaClass metaClass)
		{
			SqlHelper.ExecuteScript(SqlContext.Current, GetAclSqlViewScript(metaClass));
		}

		/// <summary>
		/// Gets the script of the ACL SQL view.
		/// </summary>
		/// <param name="metaClass">The meta class.</param>
		private static string GetAclSqlViewScript(MetaClass metaClass)
		{
			// The script is a sequence of batches separated by GO. SQL Server requires CREATE VIEW
			// to be the first statement of its batch, so the drop, the SET options and the CREATE
			// must stay in separate batches. SqlHelper.ExecuteScript is expected to split on GO.
			StringBuilder sb = new StringBuilder(1024);
			sb.AppendFormat("if exists (select * from dbo.sysobjects where id = object_id(N'[dbo].[cls_{0}_ACL]') and ", metaClass.Name);
			sb.AppendFormat("OBJECTPROPERTY(id, N'IsView') = 1){0}", Environment.NewLine);
			sb.AppendFormat("drop view [dbo].[cls_{1}_ACL]{0}", Environment.NewLine, metaClass.Name);
			sb.AppendFormat("GO{0}", Environment.NewLine);
			sb.AppendFormat("{0}", Environment.NewLine);
			sb.AppendFormat("SET QUOTED_IDENTIFIER ON {0}", Environment.NewLine);
			sb.AppendFormat("GO{0}", Environment.NewLine);
			sb.AppendFormat("SET ANSI_NULLS ON {0}", Environment.NewLine);
			sb.AppendFormat("GO{0}", Environment.NewLine);
			sb.AppendFormat("{0}", Environment.NewLine);

			// The view is the union of role-based entries (a role's rights for each principal
			// assigned to it on an object) and the exception rows of objects. Template rows (ObjectId
			// NULL) are left out, as in the full ACL view: the read filter's NOT IN would never be
			// true with a NULL among its ObjectIds.
			sb.AppendFormat("CREATE VIEW dbo.cls_{1}_ACL{0}", Environment.NewLine, metaClass.Name);
			sb.AppendFormat("AS{0}", Environment.NewLine);
			sb.AppendFormat("-- Autogenerated View by Mediachase Security Module{0}", Environment.NewLine);
			sb.AppendFormat("SELECT P.PrincipalId, P.ObjectId{0}", Environment.NewLine);

			string rightName;
			foreach (string right in GetRegisteredRights(metaClass))
			{
				rightName = right;
				sb.AppendFormat(", R.[{0}]", rightName);
			}
			sb.AppendLine();

			sb.AppendFormat("FROM cls_{1}_Role R, cls_{1}_Role_Principal P{0}", Environment.NewLine, metaClass.Name);
			sb.AppendFormat("WHERE R.{1}_RoleId = P.RoleId{0}", Environment.NewLine, metaClass.Name);
			sb.AppendFormat("UNION ALL{0}", Environment.NewLine);

			sb.AppendFormat("SELECT     PrincipalId, ObjectId{0}", Environment.NewLine);

			// The rights list is enumerated a second time here, so both branches of the UNION ALL
			// get the same columns in the same order.
			foreach (string right in GetRegisteredRights(metaClass))
			{
				rightName = right;
				sb.AppendFormat(", [{0}]", rightName);
			}
			sb.AppendLine();

			sb.AppendFormat("FROM cls_{1}{2}{0}", Environment.NewLine, metaClass.Name, ExceptionACLPostfix);
			sb.AppendFormat("WHERE ObjectId IS NOT NULL{0}", Environment.NewLine);
			sb.AppendFormat("{0}", Environment.NewLine);
			sb.AppendFormat("GO{0}", Environment.NewLine);
			sb.AppendFormat("SET QUOTED_IDENTIFIER OFF {0}", Environment.NewLine);
			sb.AppendFormat("GO{0}", Environment.NewLine);
			sb.AppendFormat("SET ANSI_NULLS ON {0}", Environment.NewLine);
			sb.AppendFormat("GO{0}", Environment.NewLine);

			return sb.ToString();
		}

        internal static void CreateFullAclSqlView(MetaClass metaClass)
        {
            string[] rights = GetRegisteredRights(metaClass);

            string sql = null;

            // A subscriber may supply the complete view script. An empty or null Query falls back
            // to the default script below.
            if (_CreatingFullAclSqlViewQuery != null)
            {
                SecurityQueryCreatingEventArgs args = new SecurityQueryCreatingEventArgs(metaClass, String.Empty, rights, null);
                _CreatingFullAclSqlViewQuery(null, args);
                sql = args.Query;
            }

            if (String.IsNullOrEmpty(sql))
            {
                StringBuilder sb = new StringBuilder(1024);
                sb.AppendFormat("if exists (select * from dbo.sysobjects where id = object_id(N'[dbo].[cls_{0}_ACL_Full]') and ", metaClass.Name);
                sb.AppendFormat("OBJECTPROPERTY(id, N'IsView') = 1){0}", Environment.NewLine);
                sb.AppendFormat("drop view [dbo].[cls_{1}_ACL_Full]{0}", Environment.NewLine, metaClass.Name);
                sb.AppendFormat("GO{0}", Environment.NewLine);
                sb.AppendFormat("{0}", Environment.NewLine);
                sb.AppendFormat("SET QUOTED_IDENTIFIER ON {0}", Environment.NewLine);
                sb.AppendFormat("GO{0}", Environment.NewLine);
                sb.AppendFormat("SET ANSI_NULLS ON {0}", Environment.NewLine);
                sb.AppendFormat("GO{0}", Environment.NewLine);
                sb.AppendFormat("{0}", Environment.NewLine);

                sb.AppendFormat("CREATE VIEW dbo.cls_{1}_ACL_Full{0}", Environment.NewLine, metaClass.Name);
                sb.AppendFormat("AS{0}", Environment.NewLine);
                sb.AppendFormat("-- Autogenerated View by Mediachase Security Module{0}", Environment.NewLine);

                // General PEAC
                sb.AppendFormat("SELECT G.PrincipalId, O.{1}Id AS ObjectId{0}", Environment.NewLine, metaClass.Name);

                string rightName;
                foreach (string right in rights)
                {
                    rightName = right;
                    sb.AppendFormat(", [{0}]", rightName);
                }
                sb.AppendLine();

                sb.AppendFormat("FROM cls_{1}_GlobalACL G, cls_{1} O{0}", Environment.NewLine, metaClass.Name);
                sb.AppendFormat("UNION ALL{0}", Environment.NewLine);

                // All ROLE ACEs
                sb.AppendFormat("SELECT P.PrincipalId, P.ObjectId{0}", Environment.NewLine);

                foreach (string right in rights)
                {
                    rightName = right;
                    sb.AppendFormat(", R.[{0}]", rightName);
                }
                sb.AppendLine();

                sb.AppendFormat("FROM cls_{1}_Role R, cls_{1}_Role_Principal P{0}", Environment.NewLine, metaClass.Name);
                sb.AppendFormat("WHERE R.{1}_RoleId = P.RoleId{0}", Environment.NewLine, metaClass.Name);
                sb.AppendFormat("UNION ALL{0}", Environment.NewLine);

                // All non-NULL ACEs
                sb.AppendFormat("SELECT PrincipalId, ObjectId");

                foreach (string right in rights)
                {
                    rightName = right;
                    sb.AppendFormat(", [{0}]", rightName);
                }
                sb.AppendLine();

                sb.AppendFormat("FROM cls_{1}_ExceptionACL{0}", Environment.NewLine, metaClass.Name);
                // Template rows (ObjectId NULL) are left out here. They apply to objects only
                // through the per-object copies made from them.
                sb.AppendFormat("WHERE ObjectId IS NOT NULL{0}", Environment.NewLine);

                sb.AppendFormat("GO{0}", Environment.NewLine);
                sb.AppendFormat("SET QUOTED_IDENTIFIER OFF {0}", Environment.NewLine);
                sb.AppendFormat("GO{0}", Environment.NewLine);
                sb.AppendFormat("SET ANSI_NULLS ON {0}", Environment.NewLine);
                sb.AppendFormat("GO{0}", Environment.NewLine);

                sql = sb.ToString();
            }

            SqlHelper.ExecuteScript(SqlContext.Current, sql);
        }

        /// <summary>
        /// Determines whether [is installed] [the specified meta class name].
        /// </summary>
        /// <param name="metaClassName">Name of the meta class.</param>
        /// <returns>
        /// 	<c>true</c> if [is installed] [the specified meta class name]; otherwise, <c>false</c>.
        /// </returns>
        /// <exception cref="ArgumentNullException"/>
        public static bool IsInstalled(string metaClassName)
        {
            if (metaClassName == null)
                throw new ArgumentNullException("metaClassName");

            return IsInstalled(DataContext.Current.MetaModel.MetaClasses[metaClassName]);
        }

        /// <summary>
        /// Determines whether [is installed] [the specified meta class].
        /// </summary>
        /// <param name="metaClass">The meta class.</param>
        /// <returns>
        /// 	<c>true</c> if [is installed] [the specified meta class]; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsInstalled(MetaClass metaClass)
        {
            return BusinessObjectServiceManager.IsServiceInstalled(metaClass, "McSecurity");
        }
        #endregion

        #region Object Roles
        public static void AddObjectRolesFromReference(string metaClass, string referenceMetaFieldName)
        {
            if (metaClass == null)
                throw new ArgumentNullException("metaClass");

            if (referenceMetaFieldName == null)
                throw new ArgumentNullException("referenceMetaFieldName");
            
            AddObjectRolesFromReference(DataContext.Current.MetaModel.MetaClasses[metaClass].Fields[referenceMetaFieldName]);
        }

        public static void AddObjectRolesFromReference(MetaField reference)
        {
            if (reference == null)
                throw new ArgumentNullException("reference");

            if (reference.GetMetaType().McDataType != McDataType.Reference)
                throw new ArgumentException("The meta field should be Reference", "reference");

            if (!BusinessObjectServiceManager.IsServiceInstalled(reference.Owner, "McSecurity"))
                throw new ArgumentException(String.Format("The security service is not installed into '{0}' class.", reference.Owner.Name), "reference");

            if (!BusinessObjectServiceManager.IsServiceInstalled(DataContext.Current.MetaModel.MetaClasses[reference.Attributes.GetValue<string>("MetaClassName")], "McSecurity"))
                throw new ArgumentException(String.Format("The security service is not installed into '{0}' class.", reference.Attributes.GetValue<string>("MetaClassName")), "reference");

            // Adding the same reference twice throws rather than creating a second set of role
            // copies.
            if (AreObjectRolesAddedFromRefernce(reference))
                throw new ArgumentException(String.Format("The object roles is already added from reference named '{0}'.", reference.Name));

            using(MetaClassManagerEditScope scope = DataContext.Current.MetaModel.BeginEdit())
            {
                string mcName = reference.Attributes.GetValue<string>("MetaClassName");
                string className = String.Format("{0}::{1}", mcName, reference.Name);

                Dictionary<string, int> classRoles = new Dictionary<string,int>();

                // First we need to add object roles into refenreced meta class
                Role[] objectRoles = RoleManager.GetObjectRoleItems(mcName);
                foreach (Role objectRole in objectRoles)
                {
                    if (!String.IsNullOrEmpty(objectRole.ClassName))
                        continue;

                    Role role = new Role(reference.Owner);
                    
                    role.ClassName = className;
                    role.RoleName = objectRole.RoleName;
                    role.FriendlyName = objectRole.FriendlyName;
                    role.PluralName = objectRole.PluralName;
                    role.AllowEmpty = objectRole.AllowEmpty;
                    role.AllowMultiple = objectRole.AllowMultiple;
                    role.PermittedTypes = objectRole.PermittedTypes;

                    role.Save();

                    // Roles are keyed by RoleName. Two copied roles with the same name would throw
                    // here.
                    classRoles.Add((string)role.Properties["RoleName"].Value, role.PrimaryKeyId.Value);
                }

                // Second: add already existing principals into added roles
                MetaObject[] mos = MetaObject.List(reference.Owner, new FilterElement(reference.Name, FilterElementType.IsNotNull, String.Empty));
                // Each existing object gets the same principals in the copied roles that its
                // referenced object has in the original roles. A principal whose role is not among
                // the copied ones makes the dictionary lookup throw.
                foreach(MetaObject mo in mos)
                {
                    int refObjectId = (int)(PrimaryKeyId)mo.Properties[reference.Name].Value;
                    RolePrincipal[] rolePrincipals = RolePrincipal.List(DataContext.Current.MetaModel.MetaClasses[mcName], FilterElement.EqualElement(ObjectField, refObjectId));
                    foreach (RolePrincipal rolePrincipal in rolePrincipals)
                    {
                        string roleName = rolePrincipal.Role;
                        int newRoleId = classRoles[roleName];

                        RolePrincipal newRolePrincipal = new RolePrincipal(reference.Owner);
                        newRolePrincipal.ObjectId = mo.PrimaryKeyId.Value;
                        newRolePrincipal.PrincipalId = rolePrincipal.PrincipalId;
                        newRolePrincipal.RoleId = newRoleId;
                        newRolePrincipal.Save();
                    }
                }

                // Finally modify MetaField attribute
                reference.Attributes.Add("McSecurity", string.Empty);
                
                scope.SaveChanges();
            }
        }

        public static void RemoveObjectRolesFromReference(string metaClass, string referenceMetaFieldName)
        {
            if (metaClass == null)
                throw new ArgumentNullException("metaClass");

            if (referenceMetaFieldName == null)
                throw new ArgumentNullException("referenceMetaFieldName");

            RemoveObjectRolesFromReference(DataContext.Current.MetaModel.MetaClasses[metaClass].Fields[referenceMetaFieldName]);
        }

        public static void RemoveObjectRolesFromReference(MetaField reference)
        {
            if (reference == null)
                throw new ArgumentNullException("reference");

            if (reference.GetMetaType().McDataType != McDataType.Reference)
                throw new ArgumentException("The meta field should be Reference", "reference");

            if (!BusinessObjectServiceManager.IsServiceInstalled(reference.Owner, "McSecurity"))
                throw new ArgumentException(String.Format("The security service is not installed into '{0}' class.", reference.Owner.Name), "reference");

            if (!BusinessObjectServiceManager.IsServiceInstalled(DataContext.Current.MetaModel.MetaClasses[reference.Attributes.GetValue<string>("MetaClassName")], "McSecurity"))
                throw new ArgumentException(String.Format("The security service is not installed into '{0}' class.", reference.Attributes.GetValue<string>("MetaClassName")), "reference");

            // A reference without copied roles is left as it is.
            if (!AreObjectRolesAddedFromRefernce(reference))
                return;

            using (MetaClassManagerEditScope scope = DataContext.Current.MetaModel.BeginEdit())
            {
                string mcName = reference.Attributes.GetValue<string>("MetaClassName");
                string className = String.Format("{0}::{1}", mcName, reference.Name);

                // First: Delete object roles from refenreced meta class
                Role[] objectRoles = Role.List(reference.Owner, FilterElement.EqualElement("ClassName", className));
                foreach (Role objectRole in objectRoles)
                {
                    objectRole.Delete();
                }

                // Second: Modify MetaField attribute
                reference.Attributes.Remove("McSecurity");

                scope.SaveChanges();
            }
        }

        public static bool AreObjectRolesAddedFromRefernce(string metaClass, string referenceMetaFieldName)
        {
            if (metaClass == null)
                throw new ArgumentNullException("metaClass");

            if (referenceMetaFieldName == null)
                throw new ArgumentNullException("referenceMetaFieldName");

            return AreObjectRolesAddedFromRefernce(DataContext.Current.MetaModel.MetaClasses[metaClass].Fields[referenceMetaFieldName]);
        }

        public static bool AreObjectRolesAddedFromRefernce(MetaField reference)
        {
            if (reference == null)
                throw new ArgumentNullException("reference");

            if (reference.GetMetaType().McDataType != McDataType.Reference)
                throw new ArgumentException("The meta field should be Reference", "reference");

            // A missing security service on either side reports false rather than throwing.
            if (!BusinessObjectServiceManager.IsServiceInstalled(reference.Owner, "McSecurity"))
                return false;

            if (!BusinessObjectServiceManager.IsServiceInstalled(DataContext.Current.MetaModel.MetaClasses[reference.Attributes.GetValue<string>("MetaClassName")], "McSecurity"))
                return false;

            return reference.Attributes.ContainsKey("McSecurity");
        }

        internal static Dictionary<int, int> GetReferencedRoleMapping(MetaField reference)
        {
            if (reference == null)
                throw new ArgumentNullException("reference");

            if (reference.GetMetaType().McDataType != McDataType.Reference)
                throw new ArgumentException("The meta field should be Reference", "reference");

            if (!BusinessObjectServiceManager.IsServiceInstalled(reference.Owner, "McSecurity"))
                throw new ArgumentException(String.Format("The security service is not installed into '{0}' class.", reference.Owner.Name), "reference");

            if (!BusinessObjectServiceManager.IsServiceInstalled(DataContext.Current.MetaModel.MetaClasses[reference.Attributes.GetValue<string>("MetaClassName")], "McSecurity"))
                throw new ArgumentException(String.Format("The security service is not installed into '{0}' class.", ((string)reference.Attributes["MetaClassName"])), "reference");

            string mcName = reference.Attributes.GetValue<string>("MetaClassName");
            string className = String.Format("{0}::{1}", mcName, reference.Name);

            // 1. Get both collections of roles
            Role[] referencedRoles = RoleManager.GetObjectRoleItems(mcName);
            Role[] refererRoles = RoleManager.GetObjectRoleItems(reference.Owner.Name);

            // Translate referenced ids to referer's
            Dictionary<int, int> rolesTranslated = new Dictionary<int,int>();
            
            // Maps each referenced role id to the id of its copy on the referring class, matched
            // by RoleName among the roles with this reference's ClassName. Roles without a copy
            // are left out. Example: referenced role 4 "Manager" with a copy 17 yields the entry 4
            // -> 17.
            foreach(Role roleRef in referencedRoles)
            {
                int roleRefId = roleRef.PrimaryKeyId.Value;
                int roleRerId = 0;

                foreach(Role roleRer in refererRoles)
                {
                    if (roleRer.ClassName == className && roleRer.RoleName == roleRef.RoleName)
                    {
                        roleRerId = roleRer.PrimaryKeyId.Value;
                        break;
                    }
                }

                if (roleRerId > 0)
                    rolesTranslated.Add(roleRefId, roleRerId);
            }

            return rolesTranslated;
        }

        public static void RebuildExceptionAcl(int metaObjectId, MetaField reference, int? oldObjectId, int? newObjectId)
        {
            if (reference == null)
                throw new ArgumentNullException("field");

            if (!BusinessObjectServiceManager.IsServiceInstalled(reference.Owner, "McSecurity"))
                throw new ArgumentException(String.Format("The security service is not installed into '{0}' class.", reference.Owner.Name), "field");

            string mcName = reference.Attributes.GetValue<string>("MetaClassName");
            string className = String.Format("{0}::{1}", mcName, reference.Name);

            // The delete and the insert run in one transaction, so moving between containers never
            // leaves the object with both or neither set of inherited rows.
            using (TransactionScope scope = DataContext.Current.BeginTransaction())
            {
                StringBuilder sbQuery;

                // Leaving the old container removes the exception rows this object inherited from
                // that container's template.
                if (oldObjectId.HasValue)
                {
                    sbQuery = new StringBuilder();
                    sbQuery.AppendFormat("DELETE FROM cls_{0}{1}\r\n", reference.Owner.Name, Security.ExceptionACLPostfix);
                    sbQuery.AppendFormat("WHERE ContainerName = @ContainerName AND ContainerObjectId = {0} AND ObjectId = {1}\r\n",
                       oldObjectId.Value,
                       metaObjectId);
                    SqlHelper.ExecuteScript(SqlContext.Current, sbQuery.ToString(),
                        new SqlParameter[] { new SqlParameter("@ContainerName", className) });
                }

                // Joining the new container copies every template row of the container (ObjectId
                // NULL) to this object, column for column. The rights column list must match the
                // registered right fields of the owner class.
                if (newObjectId.HasValue)
                {
                    // get all exception acl for the referenced item
                    string rights = string.Empty;
                    foreach (string rightName in GetRegisteredRights(reference.Owner))
                    {
                        rights += ", [";
                        rights += rightName;
                        rights += "]";
                    }

                    sbQuery = new StringBuilder();
                    sbQuery.AppendFormat("INSERT INTO cls_{0}{1}\r\n", reference.Owner.Name, Security.ExceptionACLPostfix);
                    sbQuery.AppendFormat("(ObjectId, PrincipalId, ContainerName, ContainerObjectId{0})\r\n", rights);

                    sbQuery.AppendFormat("SELECT {0}, PrincipalId, ContainerName, ContainerObjectId{1}\r\n",
                       metaObjectId,
                       rights);
                    sbQuery.AppendFormat("FROM cls_{0}{1}\r\n", reference.Owner.Name, Security.ExceptionACLPostfix);
                    sbQuery.AppendFormat("WHERE ContainerName = @ContainerName AND ContainerObjectId = {0} AND ObjectId IS NULL\r\n",
                       newObjectId.Value);
                    SqlHelper.ExecuteScript(SqlContext.Current, sbQuery.ToString(),
                        new SqlParameter[] { new SqlParameter("@ContainerName", className) });
                }

                StateMachineManager.RefreshReadAcl(reference.Owner);
                scope.Commit();
            }
        }
        #endregion

        #region SkipSecurityCheck
        /// <summary>
		/// Disables securables security check wihin this block.
        /// Example: using (Security.SkipSecurityCheck()) List&lt T: BusinessObject &gt() {}
		/// </summary>
		/// <returns></returns>
		public static SkipSecurityCheckScope SkipSecurityCheck()
		{
			// Read filtering stays off for as long as the returned scope is active. It should be
			// disposed, for example with a using block.
			return new SkipSecurityCheckScope();
		}
		#endregion

		#region Allowed Rights Managing
		/// <summary>
		/// Gets the allowed rights of the metaobject for the current user.
		/// </summary>
		/// <param name="metaClassName">Name of the meta class.</param>
		/// <param name="objectId">The object id.</param>
		/// <returns></returns>
		public static string[] GetAllowedRights(string metaClassName, int objectId)
		{
			if (metaClassName == null)
				throw new ArgumentNullException("metaClassName");

			return GetAllowedRights(MetaObjectActivator.CreateInstance(DataContext.Current.GetMetaClass(metaClassName), objectId), CurrentUserId);
		}

		/// <summary>
		/// Gets the allowed rights of the metaobject for the principal.
		/// </summary>
		/// <param name="metaClassName">Name of the meta class.</param>
		/// <param name="objectId">The object id.</param>
		/// <param name="userId">The user id.</param>
		/// <returns></returns>
		public static string[] GetAllowedRights(string metaClassName, int objectId, int userId)
		{
			if (metaClassName == null)
				throw new ArgumentNullException("metaClassName");

			return GetAllowedRights(MetaObjectActivator.CreateInstance(DataContext.Current.MetaModel.MetaClasses[metaClassName], objectId), userId);
		}

		/// <summary>
		/// Gets the allowed rights of the metaobject for the current user.
		/// </summary>
		/// <param name="metaObject">The meta object.</param>
		/// <returns></returns>
		public static string[] GetAllowedRights(MetaObject metaObject)
		{
			if (metaObject == null)
				throw new ArgumentNullException("metaObject");

			// An unsaved object has no key to look up in the ACL tables.
			if (metaObject.PrimaryKeyId == null)
				throw new ArgumentNullException("metaObject.PrimaryKeyId");

			return GetAllowedRights(metaObject, CurrentUserId);
		}

		/// <summary>
		/// Gets the allowed rights of the metaobject for the principal.
		/// </summary>
		/// <param name="metaObject">The meta object.</param>
		/// <param name="userId">The user id.</param>
		/// <returns></returns>
		public static string[] GetAllowedRights(MetaObject metaObject, int userId)
		{
			if (metaObject == null)
				throw new ArgumentNullException("metaObject");

			// The result is cached per object and user in DataContext.Current.Cache. Rights
			// changed later in the same cache lifetime are not reflected until the entry is gone.
			string key = metaObject.ToString() + "_" + userId.ToString() + "_AllowedRights";
			string[] values = DataContext.Current.Cache[key] as string[];

			if (values != null)
				return values;

			List<string> entries = new List<string>();
			string currentPrincipalGroups = GetPrincipalGroups(userId);

			string[] rightNames = GetRegisteredRights(metaObject.GetMetaType());

            string sql = null;

            // A subscriber may supply the whole query. It must return one row with a column named
            // after every registered right, holding the numeric Rights values.
            if (_CreatingGetAllowedRightsQuery != null)
            {
                SecurityQueryCreatingEventArgs args = new SecurityQueryCreatingEventArgs(metaObject.GetMetaType(), currentPrincipalGroups, rightNames, metaObject);
                _CreatingGetAllowedRightsQuery(metaObject.GetMetaType(), args);
                sql = args.Query;
            }

            if (sql == null)
                sql = CreateDefaultGetUserRightsQuery(metaObject, currentPrincipalGroups, rightNames);

			using (IDataReader reader = SqlHelper.ExecuteReader(SqlContext.Current, CommandType.Text, sql.ToString()))
			{
				if (reader.Read())
				{
					string rightName;
					foreach (string right in rightNames)
					{
						rightName = right;
						{
							// NULL and any value other than Allow count as not granted. Only the
							// first row of the result is read.
							if (reader[rightName] != DBNull.Value && (int)reader[rightName] == (int)Rights.Allow)
							{
								entries.Add(rightName);
							}
						}
					}
				}
			}

			values = entries.ToArray();
			DataContext.Current.Cache.Insert(key, values);

			return values;
		}

		/// <summary>
		/// Builds a single-row query with one MAX column per right. It covers the class-wide global
		/// entries of every principal group plus the per-object ACL rows for this one object.
		/// Because Forbid (3) is larger than Allow (2), which is larger than None (1), MAX makes a
		/// forbid from any source win. Example: global Read = 2 for group 12 and object Read = 3
		/// for user 5 give MAX = 3, so Read is not reported as allowed.
		/// </summary>
		private static string CreateDefaultGetUserRightsQuery(MetaObject metaObject, string currentPrincipalGroups, string[] rights)
		{
			// Build Query
			StringBuilder sbQuery = new StringBuilder(1024);
			sbQuery.AppendFormat("SELECT{0}", Environment.NewLine);

			bool first = true;
			foreach (string right in rights)
			{
				if (!first)
					sbQuery.Append(", ");
				else
					first = false;

				// When rights is empty, the SELECT list comes out empty.
				sbQuery.AppendFormat("MAX([{0}]) AS [{0}]", right);
			}

			sbQuery.Append(Environment.NewLine);
			sbQuery.AppendFormat("FROM{0}", Environment.NewLine);
			sbQuery.AppendFormat("({0}", Environment.NewLine);

			// Global rows carry NULL as ObjectId so their column list lines up with the per-object
			// branch for UNION ALL. The column order must match the per-object branch.
			sbQuery.AppendFormat("    SELECT PrincipalId, NULL AS ObjectId{0}", Environment.NewLine);
			foreach (string right in rights)
				sbQuery.AppendFormat(", [{0}]", right);
			sbQuery.Append(Environment.NewLine);
			sbQuery.AppendFormat("    FROM cls_{1}_GlobalACL{0}", Environment.NewLine, metaObject.GetMetaType().Name);
			// currentPrincipalGroups is inlined as a comma list such as "5, 12, 40", which becomes
			// "PrincipalId IN (5, 12, 40)".
			sbQuery.AppendFormat("    WHERE PrincipalId IN ({1}){0}", Environment.NewLine, currentPrincipalGroups);

			sbQuery.AppendFormat("    UNION ALL{0}", Environment.NewLine);

			sbQuery.AppendFormat("    SELECT PrincipalId, ObjectId{0}", Environment.NewLine);
			foreach (string right in rights)
				sbQuery.AppendFormat(", [{0}]", right);
			sbQuery.Append(Environment.NewLine);
			sbQuery.AppendFormat("     FROM cls_{1}_ACL{0}", Environment.NewLine, metaObject.GetMetaType().Name);
			// The object id is inlined as an integer literal, so the query is built per object and
			// cannot be reused across objects.
			sbQuery.AppendFormat("     WHERE ObjectId = {1} AND{0}", Environment.NewLine, metaObject.PrimaryKeyId.Value);
			sbQuery.AppendFormat("     PrincipalId IN ({1}){0}", Environment.NewLine, currentPrincipalGroups);
			sbQuery.AppendFormat(") A{0}", Environment.NewLine);

			return sbQuery.ToString();
		}
		#endregion

		#region Objects Allowed Rights Managing
		/// <summary>
		/// Gets the allowed rights of the metaobject for the current user.
		/// </summary>
		/// <param name="metaClassName">Name of the meta class.</param>
		/// <param name="objectIds">The object ids.</param>
		/// <returns></returns>
		public static SerializableDictionary<int, Collection<string>> GetAllowedRights(string metaClassName, params int[] objectIds)
		{
			if (metaClassName == null)
				throw new ArgumentNullException("metaClassName");

			return GetAllowedRights(DataContext.Current.GetMetaClass(metaClassName), CurrentUserId, objectIds);
		}

		/// <summary>
		/// Gets the allowed rights of the metaobject for the user.
		/// </summary>
		/// <param name="metaClassName">Name of the meta class.</param>
		/// <param name="userId">The user id.</param>
		/// <param name="objectIds">The object ids.</param>
		/// <returns></returns>
		public static SerializableDictionary<int, Collection<string>> GetAllowedRights(string metaClassName, int userId, params int[] objectIds)
		{
			if (metaClassName == null)
				throw new ArgumentNullException("metaClassName");

			return GetAllowedRights(DataContext.Current.GetMetaClass(metaClassName), userId, objectIds);
		}

		/// <summary>
		/// Gets the allowed rights of the metaobject for the current user.
		/// </summary>
		/// <param name="metaClass">The meta class.</param>
		/// <param name="objectIds">The object ids.</param>
		/// <returns></returns>
		public static SerializableDictionary<int, Collection<string>> GetAllowedRights(MetaClass metaClass, params int[] objectIds)
		{
			return GetAllowedRights(metaClass, CurrentUserId, objectIds);
		}

		/// <summary>
		/// Gets the allowed rights of the metaobject for the principal.
		/// </summary>
		/// <param name="metaClass">The meta class.</param>
		/// <param name="userId">The principal id.</param>
		/// <param name="objectIds">The object ids.</param>
		/// <returns></returns>
		public static SerializableDictionary<int, Collection<string>> GetAllowedRights(MetaClass metaClass, int userId, params int[] objectIds)
		{
			if (metaClass == null)
				throw new ArgumentNullException("metaClass");

            if (objectIds == null)
                throw new ArgumentNullException("objectIds");

			SerializableDictionary<int, Collection<string>> entries = new SerializableDictionary<int,Collection<string>>();

			string currentPrincipalGroups = GetPrincipalGroups(userId);
			 
			string[] rightNames = GetRegisteredRights(metaClass);

			StringBuilder sbObjects = new StringBuilder();
			foreach (int objectId in objectIds)
			{
				sbObjects.Append(objectId);
				sbObjects.Append(',');
			}

			// build query
			StringBuilder sbQuery = new StringBuilder(1068);
			sbQuery.AppendFormat("DECLARE @PrincipalTable TABLE (PrincipalId int){0}", Environment.NewLine);
			sbQuery.AppendFormat("INSERT INTO @PrincipalTable (PrincipalId){0}", Environment.NewLine);
			sbQuery.AppendFormat("SELECT Item FROM Split(@Principals){0}", Environment.NewLine);
			sbQuery.AppendFormat("{0}", Environment.NewLine);

			sbQuery.AppendFormat("DECLARE @ObjectTable TABLE (ObjectId int){0}", Environment.NewLine);
			sbQuery.AppendFormat("INSERT INTO @ObjectTable (ObjectId){0}", Environment.NewLine);
			sbQuery.AppendFormat("SELECT Item FROM Split(@Objects){0}", Environment.NewLine);
			sbQuery.AppendFormat("{0}", Environment.NewLine);

			sbQuery.AppendFormat("SELECT O.{1}Id As ObjectId {0}", Environment.NewLine, metaClass.Name);
			foreach (string right in rightNames)
				sbQuery.AppendFormat(" ,ISNULL(R.[{1}], {3}) AS [{1}]{0}", Environment.NewLine, right, Environment.NewLine, (int)Rights.None);

			sbQuery.AppendFormat("FROM cls_{1} O{0}", Environment.NewLine, metaClass.Name);
			// The inner join drops ids that do not exist in cls_<Class>, so such ids are absent
			// from the returned dictionary rather than present with no rights.
			sbQuery.AppendFormat("JOIN @ObjectTable OT ON (O.{1}Id = OT.ObjectId){0}", Environment.NewLine, metaClass.Name);
			sbQuery.AppendFormat("LEFT JOIN ({0}", Environment.NewLine);
			sbQuery.AppendFormat("	SELECT F.ObjectId");
			foreach (string right in rightNames)
				sbQuery.AppendFormat(", MAX([{1}]) AS [{1}]{0}", Environment.NewLine, right);

			sbQuery.AppendFormat("  FROM cls_{1}_ACL_Full F{0}", Environment.NewLine, metaClass.Name);
			sbQuery.AppendFormat("		JOIN @PrincipalTable T ON (F.PrincipalId = T.PrincipalId){0}", Environment.NewLine);
			sbQuery.AppendFormat("  GROUP BY F.ObjectId{0}", Environment.NewLine);
			sbQuery.AppendFormat(" ) R ON O.{1}Id = R.ObjectId{0}", Environment.NewLine, metaClass.Name);

			using (IDataReader reader = SqlHelper.ExecuteReader(SqlContext.Current, CommandType.Text, sbQuery.ToString(), 
                    new SqlParameter("@Principals", currentPrincipalGroups),
                    new SqlParameter("@Objects", sbObjects.ToString())))
			{
				while (reader.Read())
				{
					int objectId = (int)reader[ObjectField];
					Collection<string> accessEntries = new Collection<string>();

					foreach (string right in rightNames)
					{
						if (reader[right] != DBNull.Value && (int)reader[right] == (int)Rights.Allow)
						{
							accessEntries.Add(right);
						}
					}

					// Duplicate ids in objectIds produce duplicate rows from the join, and
					// Dictionary.Add would then throw on the second one.
					entries.Add(objectId, accessEntries);
				}
			}

			return entries;
		}
		#endregion

		#region CheckRights
		/// <summary>
		/// Checks the object right.
		/// </summary>
		/// <param name="bo">The bo.</param>
		/// <param name="right">The right.</param>
		/// <returns></returns>
		public static bool CheckObjectRight(BusinessObject bo, string right)
		{
			SecurityService security = bo.GetService<SecurityService>();

			return security.CheckUserRight(right);
		}

		/// <summary>
		/// Determines whether this instance can create.
		/// </summary>
		/// <param name="metaClassName">Name of the meta class.</param>
		/// <returns>
		/// 	<c>true</c> if this instance can create; otherwise, <c>false</c>.
		/// </returns>
		public static bool CanCreate(string metaClassName)
		{
			if (metaClassName == null)
				throw new ArgumentNullException("metaClassName");

			return CanCreate(DataContext.Current.MetaModel.MetaClasses[metaClassName], CurrentUserId);
		}

		/// <summary>
		/// Determines whether this instance can create.
		/// </summary>
		/// <param name="metaClass">The meta class.</param>
		/// <returns>
		/// 	<c>true</c> if this instance can create; otherwise, <c>false</c>.
		/// </returns>
		public static bool CanCreate(MetaClass metaClass)
		{
			if (metaClass == null)
				throw new ArgumentNullException("metaClass");

			return CanCreate(metaClass, CurrentUserId);
		}

		/// <summary>
		/// Determines whether this instance can create.
		/// </summary>
		/// <param name="metaClassName">Name of the meta class.</param>
		/// <param name="userId">The user id.</param>
		/// <returns>
		/// 	<c>true</c> if this instance can create; otherwise, <c>false</c>.
		/// </returns>
		public static bool CanCreate(string metaClassName, int userId)
		{
			if (metaClassName == null)
				throw new ArgumentNullException("metaClassName");

			return CanCreate(DataContext.Current.MetaModel.MetaClasses[metaClassName], userId);
		}

		/// <summary>
		/// Determines whether this instance can create.
		/// </summary>
		/// <param name="metaClass">The meta class.</param>
		/// <param name="userId">The user id.</param>
		/// <returns>
		/// 	<c>true</c> if this instance can create; otherwise, <c>false</c>.
		/// </returns>
		public static bool CanCreate(MetaClass metaClass, int userId)
		{
			if (metaClass == null)
				throw new ArgumentNullException("metaClass");

			// Only the global ACL is consulted, so per-object or role entries never grant Create.
			string currentPrincipalGroups = GetPrincipalGroups(userId);

			StringBuilder sbQuery = new StringBuilder(155);
			sbQuery.AppendFormat("SELECT PrincipalId, NULL AS ObjectId, [Create]{0}", Environment.NewLine);
			sbQuery.AppendFormat("FROM cls_{1}_GlobalACL{0}", Environment.NewLine, metaClass.Name);
			sbQuery.AppendFormat("WHERE PrincipalId IN ({0})", currentPrincipalGroups);
			
			using (IDataReader reader = SqlHelper.ExecuteReader(SqlContext.Current, CommandType.Text, sbQuery.ToString()))
			{
				// Only the first returned row is checked, and its order is unspecified. When the
				// principal belongs to several groups with global rows, whether true comes back
				// depends on which row the server returns first. With no rows the result is false.
				if (reader.Read())
				{
					// The column is read as int. A NULL Create value would make this cast throw.
					if ((int)reader[RightCreate] == (int)Rights.Allow)
						return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Determines whether this instance can read.
		/// </summary>
		/// <param name="bo">The bo.</param>
		/// <returns>
		/// 	<c>true</c> if this instance can read; otherwise, <c>false</c>.
		/// </returns>
		public static bool CanRead(BusinessObject bo)
		{
			return CheckObjectRight(bo, RightRead);
		}

		/// <summary>
		/// Determines whether this instance can write.
		/// </summary>
		/// <param name="bo">The bo.</param>
		/// <returns>
		/// 	<c>true</c> if this instance can write; otherwise, <c>false</c>.
		/// </returns>
		public static bool CanWrite(BusinessObject bo)
		{
			return CheckObjectRight(bo, RightWrite);
		}

		/// <summary>
		/// Determines whether this instance can delete.
		/// </summary>
		/// <param name="bo">The bo.</param>
		/// <returns>
		/// 	<c>true</c> if this instance can delete; otherwise, <c>false</c>.
		/// </returns>
		public static bool CanDelete(BusinessObject bo)
		{
			return CheckObjectRight(bo, RightDelete);
		}

		/// <summary>
		/// Determines whether this instance can admin.
		/// </summary>
		/// <param name="bo">The bo.</param>
		/// <returns>
		/// 	<c>true</c> if this instance can admin; otherwise, <c>false</c>.
		/// </returns>
		public static bool CanAdmin(BusinessObject bo)
		{
			return CheckObjectRight(bo, RightAdmin);
		}
		#endregion

		#region Various
		/// <summary>
		/// Gets the list principals for role.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="originalClassName">Name of the original class.</param>
		/// <param name="roleId">The role id.</param>
		/// <param name="objectId">The object id.</param>
		/// <param name="cards">The cards.</param>
		/// <param name="searchString">The search string.</param>
		/// <returns></returns>
		public static T[] GetListPrincipalsForRole<T>(string originalClassName, int roleId, int objectId, List<string> cards, string searchString) where T : MetaObject
		{
			FilterElementCollection feCollection = new FilterElementCollection();

			// One card gives a single equality filter and several give an OR block. An empty list
			// adds an empty OR block.
			if (cards.Count == 1)
			{
				feCollection.Add(FilterElement.EqualElement("Card", cards[0]));
			}
			else
			{
				OrBlockFilterElement orbFe = new OrBlockFilterElement();
				foreach (string card in cards)
				{
					orbFe.ChildElements.Add(FilterElement.EqualElement("Card", card));
				}

				feCollection.Add(orbFe);
			}

			if (!string.IsNullOrEmpty(searchString))
			{
				feCollection.Add(new FilterElement("Name", FilterElementType.Like, searchString));
			}

			List<int> pkIds = new List<int>();
			foreach (RolePrincipal role in RoleManager.GetRolePrincipalItems(originalClassName, roleId, objectId))
			{
				pkIds.Add(role.PrincipalId.Value);
			}

			// With no principals assigned to the role, no principal holds it.
			if (pkIds.Count == 0)
				return new T[0];

			feCollection.Add(new FilterElement("PrimaryKeyId", FilterElementType.In, pkIds));

			SortingElementCollection sec = new SortingElementCollection(new SortingElement("Name", SortingElementType.Asc));

			return MetaObject.List<T>(DataContext.Current.GetMetaClass("Principal"), feCollection, sec);
		}
		#endregion

		/// <summary>
		/// Values of a right.
		/// </summary>
		public enum Rights : int
		{
			/// <summary>
			/// These numbers are stored in every right column and compared as plain literals in the
			/// generated SQL: `[Read] = 2` means Allow and `[Read] = 3` means Forbid. The order
			/// Forbid &gt; Allow &gt; None is also what lets the MAX() aggregates work, so
			/// renumbering would silently change which right wins.
			/// </summary>
			None = 1,
			Allow = 2,
			Forbid = 3,
		}
	}
}
