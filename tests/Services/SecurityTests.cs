/*
 * Follows the security service from its registration to the SQL it adds. RegisterHostConfig writes
 * HostConfig to a temp file, reads its businessObject section through a mapped configuration, and
 * registers each service once per process. UseTaskModel builds Task with its ACL and role
 * principal classes, makes it current and sets the user, and TaskQuery then has the select builder
 * write Task's SQL so the read filter can be inspected. Other tests reach private members of
 * Security by reflection. One test runs a query in a second AppDomain that has its own
 * configuration file.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.IO;
using System.Reflection;
using Mediachase.Velbero.Data;
using Mediachase.Velbero.Data.Meta;
using Mediachase.Velbero.Data.Meta.Configuration;
using Mediachase.Velbero.Data.Meta.Management;
using Mediachase.Velbero.Data.Services;
using Mediachase.Velbero.Data.Sql;
using Mediachase.Velbero.Data.Sql.Management;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The security service of 005: how a host turns it on, the read filter it puts into the
	/// queries of secured classes, the principal group lists and its ACL/role records.
	/// </summary>
	public class SecurityTests
	{
		/// <summary>
		/// What a host puts into its .config file to turn the security service on.
		/// </summary>
		private const string HostConfig = @"<?xml version=""1.0""?>
<configuration>
  <configSections>
    <sectionGroup name=""mediachase.velbero.data"" type=""Mediachase.Velbero.Data.Configuration.MediachaseDataSectionGroup, Mediachase.Velbero.Data"">
      <section name=""businessObject"" type=""Mediachase.Velbero.Data.Meta.Configuration.BusinessObjectSection, Mediachase.Velbero.Data"" />
    </sectionGroup>
  </configSections>
  <mediachase.velbero.data>
    <businessObject>
      <services>
        <add name=""McSecurity"" installer=""Mediachase.Velbero.Data.Services.SecurityServiceInstaller, Mediachase.Velbero.Data.Services"" type=""Mediachase.Velbero.Data.Services.SecurityService, Mediachase.Velbero.Data.Services"" />
      </services>
    </businessObject>
  </mediachase.velbero.data>
</configuration>";

		/// <summary>
		/// Guards the check-then-register step in RegisterHostConfig, so that tests running at the
		/// same time register McSecurity only once.
		/// </summary>
		private static readonly object RegisterLock = new object();

		/// <summary>
		/// Registers the services of <see cref="HostConfig"/> the way BusinessObjectServiceManager
		/// registers those of the application's configuration section (once per process).
		/// </summary>
		private static void RegisterHostConfig()
		{
			lock (RegisterLock)
			{
				// Registration is process-wide, so a later call, or one made after another class
				// registered McSecurity, returns here without registering the name again.
				if (BusinessObjectServiceManager.GetRegisteredService("McSecurity") != null)
					return;

				// OpenMappedExeConfiguration reads from a file path, so the constant is written to
				// a temp file first. The finally deletes that file whether or not registration
				// throws.
				string path = Path.GetTempFileName();
				try
				{
					File.WriteAllText(path, HostConfig);
					ExeConfigurationFileMap map = new ExeConfigurationFileMap();
					map.ExeConfigFilename = path;
					System.Configuration.Configuration config = ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None);
					BusinessObjectSection section = (BusinessObjectSection)config.GetSection("mediachase.velbero.data/businessObject");
					// Each element's installer and type names are resolved to types, while
					// Activation and Parameters are passed on as configured.
					foreach (BusinessObjectServiceElement item in section.Services)
						BusinessObjectServiceManager.RegisterService(item.Name, AssemblyUtil.LoadType(item.Installer), AssemblyUtil.LoadType(item.Type), item.Activation, item.Parameters);
				}
				finally
				{
					File.Delete(path);
				}
			}
		}

		/// <summary>
		/// A current context whose model holds the class "Task" (table cls_Task) with the classes
		/// the security service adds to it; the current user is <paramref name="userId"/>.
		/// </summary>
		private static MetaClassManager UseTaskModel(int userId)
		{
			// Each call starts a new model and context, so tests do not share classes or the
			// current user.
			MetaClassManager model = InMemoryModel.NewModel();
			MetaClass task = InMemoryModel.AddClass(model, "Task", InMemoryModel.Field("Title", MetaFieldType.Text, true));
			// Listing McSecurity as installed on Task is what makes the select builder add the
			// read filter.
			task.Attributes["InstalledBusinessObjectServices"] = new string[] { "McSecurity" };
			InMemoryModel.AddClass(model, "Task_GlobalACL", InMemoryModel.Field("PrincipalId", MetaFieldType.Reference, false));
			InMemoryModel.AddClass(model, "Task_ExceptionACL", InMemoryModel.Field("ObjectId", MetaFieldType.Reference, true), InMemoryModel.Field("PrincipalId", MetaFieldType.Reference, true));
			InMemoryModel.AddClass(model, "Task_Role_Principal", InMemoryModel.Field("ObjectId", MetaFieldType.Reference, true), InMemoryModel.Field("PrincipalId", MetaFieldType.Reference, true), InMemoryModel.Field("RoleId", MetaFieldType.Reference, true));

			DataContext context = InMemoryModel.Use(model,
				InMemoryModel.Table("cls_Task", "TaskId", InMemoryModel.Col("Title", SqlDbType.NVarChar)),
				InMemoryModel.Table("cls_Task_GlobalACL", "Task_GlobalACLId", InMemoryModel.Col("PrincipalId", SqlDbType.Int)),
				InMemoryModel.Table("cls_Task_ExceptionACL", "Task_ExceptionACLId", InMemoryModel.Col("ObjectId", SqlDbType.Int), InMemoryModel.Col("PrincipalId", SqlDbType.Int)),
				InMemoryModel.Table("cls_Task_Role_Principal", "Task_Role_PrincipalId", InMemoryModel.Col("ObjectId", SqlDbType.Int), InMemoryModel.Col("PrincipalId", SqlDbType.Int), InMemoryModel.Col("RoleId", SqlDbType.Int)));
			// The user id heads the principal group list: user 5 with the groups 12 and 40 gives
			// "5, 12, 40".
			context.CurrentUserId = userId;
			return model;
		}

		/// <summary>
		/// The SQL the select builder writes for the class "Task" with a caller's filter.
		/// </summary>
		private static SqlScript TaskQuery()
		{
			SelectCommandBuilder builder = new SelectCommandBuilder(DataContext.Current.GetMetaClass("Task").GetTableConfig());
			// The caller's filter is an OR of two equalities, so the test can see that it stays in
			// its own parentheses after the security condition.
			builder.Filters.Add(new OrBlockFilterElement(FilterElement.EqualElement("Title", "a"), FilterElement.EqualElement("Title", "b")));
			builder.Build();
			return builder.Script;
		}

		[Fact]
		public void ConfiguredServiceIsTheSecurityServiceOfBusinessObjects()
		{
			RegisterHostConfig();

			BusinessObjectServiceInfo info = BusinessObjectServiceManager.GetRegisteredService("McSecurity");
			// GetService must create the configured service type, and the installer's Name must
			// match the registered name.
			Assert.IsType<SecurityService>(info.GetService());
			Assert.Equal("McSecurity", info.GetInstaller().Name);
		}

		[Fact]
		public void ReadFilterOfSecuredClassComesFirstAndKeepsCallerFiltersTogether()
		{
			RegisterHostConfig();
			UseTaskModel(5);
			// The resolver is static state on Security and here returns the groups 12 and 40 for
			// any principal.
			Security.PrincipalGroupsResolving = delegate(int principalId) { return new int[] { 12, 40 }; };

			SqlScript script = TaskQuery();
			string sql = script.Text.ToString();
			SqlParameterList parameters = script.Parameters;

			Assert.StartsWith("DECLARE @PrincipalGroupsTable TABLE (PrincipalId int)\r\nINSERT INTO @PrincipalGroupsTable (PrincipalId) SELECT Item FROM Split(@PrincipalGroups)", sql);
			Assert.Equal("@PrincipalGroups", parameters[0].ParameterName);
			// The current user 5 comes first, followed by the resolver's groups, joined with ", ".
			Assert.Equal("5, 12, 40", parameters[0].Value);

			// The ACL checks are matched against the text from the first WHERE on, after the table
			// variable setup.
			string where = sql.Substring(sql.IndexOf("WHERE "));
			string groups = "(SELECT PrincipalId FROM @PrincipalGroupsTable)";
			Assert.StartsWith("WHERE (" + Environment.NewLine + "t01.TaskId IN", where);
			// Allowed by the object ACL or the global ACL, unless forbidden by either.
			Assert.Contains("FROM cls_Task_ACL" + Environment.NewLine + "\tWHERE [Read] = 2 AND PrincipalId IN " + Environment.NewLine + "\t" + groups, where);
			Assert.Contains("EXISTS (SELECT * FROM cls_Task_GlobalACL WHERE [Read] = 2 AND PrincipalId IN \t" + groups + ")", where);
			Assert.Contains("AND NOT EXISTS (SELECT * FROM cls_Task_GlobalACL WHERE [Read] = 3 AND PrincipalId IN " + groups + ")", where);
			Assert.Contains("AND t01.TaskId NOT IN" + Environment.NewLine + "(" + Environment.NewLine + "\tSELECT ObjectId" + Environment.NewLine + "\tFROM cls_Task_ACL A" + Environment.NewLine + "\tWHERE [Read] = 3 AND PrincipalId IN" + Environment.NewLine + "\t" + groups, where);
			// Here the caller's parameters are @Param1 and @Param2, one higher than in the
			// unfiltered query of ReadFilterIsLeftOut, where @PrincipalGroups is absent.
			Assert.EndsWith(") AND (([t01].[Title]=@Param1) OR ([t01].[Title]=@Param2))" + Environment.NewLine, where);
		}

		/// <summary>
		/// The filter is left out in three cases: the current user is the system user, the query
		/// runs inside a SkipSecurityCheck scope, or McSecurity is not among Task's installed
		/// services.
		/// </summary>
		[Theory]
		[InlineData("system user")]
		[InlineData("skip scope")]
		[InlineData("not installed")]
		public void ReadFilterIsLeftOut(string reason)
		{
			RegisterHostConfig();
			MetaClassManager model = UseTaskModel(reason == "system user" ? (int)DataContext.SystemUser : 5);
			if (reason == "not installed")
				model.MetaClasses["Task"].Attributes["InstalledBusinessObjectServices"] = new string[0];

			string sql;
			if (reason == "skip scope")
			{
				// An inner scope opens and closes inside the outer one, and the query after it
				// must still be unfiltered, so closing a nested scope does not end the outer one.
				using (Security.SkipSecurityCheck())
				{
					using (Security.SkipSecurityCheck())
					{
					}
					sql = TaskQuery().Text.ToString();
				}
				// Once the outer scope is disposed, the filter is back.
				Assert.Contains("@PrincipalGroupsTable", TaskQuery().Text.ToString());
			}
			else
				sql = TaskQuery().Text.ToString();

			Assert.DoesNotContain("@PrincipalGroupsTable", sql);
			Assert.Contains("WHERE (([t01].[Title]=@Param0) OR ([t01].[Title]=@Param1))", sql);
		}

		/// <summary>
		/// With no resolver, the list is just the principal and the like-styled form is "NULL".
		/// With an empty group array it is ".5.". With groups 12 and 40 every id is wrapped in
		/// dots: ".5.12.40.".
		/// </summary>
		[Theory]
		[InlineData(null, "5", "NULL")]
		[InlineData(new int[0], "5", ".5.")]
		[InlineData(new int[] { 12, 40 }, "5, 12, 40", ".5.12.40.")]
		public void PrincipalGroupsStartWithThePrincipal(int[] groups, string list, string likeStyled)
		{
			UseTaskModel(5);
			// The cast gives both branches of the conditional the same delegate type, since an
			// anonymous method has no type of its own.
			Security.PrincipalGroupsResolving = groups == null ? null : (PrincipalGroupsResolving)delegate(int principalId) { return groups; };

			Assert.Equal(list, Security.GetPrincipalGroups(5));
			Assert.Equal(likeStyled, Security.GetPrincipalGroupsLikeStyled(5));
		}

		/// <summary>
		/// Rows of the ACL and role principal classes load as their types whether the secured
		/// class or their own class is given (MetaObject.List passes its own, the role binder the
		/// secured one), and their reference ids read back as ints.
		/// </summary>
		[Theory]
		[InlineData("Task")]
		[InlineData("own class")]
		public void SecurityRecordsLoadWithTheirIds(string givenClass)
		{
			MetaClassManager model = UseTaskModel(5);
			MetaClass task = model.MetaClasses["Task"];

			MetaClass global = model.MetaClasses["Task_GlobalACL"];
			// CreateInstance is handed either Task or the ACL class, but GetMetaType must be the
			// ACL class in both cases.
			SecurityGlobalAce globalAce = MetaObjectActivator.CreateInstance<SecurityGlobalAce>(givenClass == "Task" ? task : global,
				Row(global, "Task_GlobalACLId", 1, "PrincipalId", 7));
			Assert.Same(global, globalAce.GetMetaType());
			Assert.Equal(7, globalAce.PrincipalId);

			MetaClass exception = model.MetaClasses["Task_ExceptionACL"];
			SecurityExceptionAce exceptionAce = MetaObjectActivator.CreateInstance<SecurityExceptionAce>(givenClass == "Task" ? task : exception,
				Row(exception, "Task_ExceptionACLId", 2, "ObjectId", 30, "PrincipalId", 7));
			Assert.Same(exception, exceptionAce.GetMetaType());
			Assert.Equal(30, exceptionAce.ObjectId);
			Assert.Equal(7, exceptionAce.PrincipalId);

			MetaClass bridge = model.MetaClasses["Task_Role_Principal"];
			RolePrincipal rolePrincipal = MetaObjectActivator.CreateInstance<RolePrincipal>(givenClass == "Task" ? task : bridge,
				Row(bridge, "Task_Role_PrincipalId", 3, "ObjectId", 30, "PrincipalId", 7, "RoleId", 4));
			Assert.Same(bridge, rolePrincipal.GetMetaType());
			Assert.Equal(30, rolePrincipal.ObjectId);
			Assert.Equal(7, rolePrincipal.PrincipalId);
			Assert.Equal(4, rolePrincipal.RoleId);
		}

		/// <summary>
		/// In a new process the first query of a secured class is filtered, though nothing else has
		/// loaded the service registry (the application's configuration) before it.
		/// </summary>
		[Fact]
		public void FirstQueryOfANewProcessIsFiltered()
		{
			string config = Path.GetTempFileName();
			File.WriteAllText(config, HostConfig);
			AppDomainSetup setup = new AppDomainSetup();
			setup.ApplicationBase = AppDomain.CurrentDomain.BaseDirectory;
			setup.ConfigurationFile = config;
			// The new AppDomain uses the temp file as its configuration file and starts with
			// nothing registered.
			AppDomain process = AppDomain.CreateDomain("new process", null, setup);
			try
			{
				// ListTasks is static so that the callback can cross into the domain, and it hands
				// its SQL back through the domain data slot "sql".
				process.DoCallBack(ListTasks);
				Assert.Contains("@PrincipalGroupsTable", (string)process.GetData("sql"));
			}
			finally
			{
				// The domain is unloaded and the temp configuration file removed even when the
				// assertion fails.
				AppDomain.Unload(process);
				File.Delete(config);
			}
		}

		private static void ListTasks()
		{
			MetaClass task = UseTaskModel(5).MetaClasses["Task"];
			// MetaObject.List is the first query in this domain. RegisterHostConfig was never
			// called there, so the services must come from the domain's own configuration file.
			AppDomain.CurrentDomain.SetData("sql", InMemoryModel.CaptureSelect(() => MetaObject.List(task)).ToString());
		}

		/// <summary>
		/// The ACL view that the read filter reads leaves the container templates (ObjectId NULL)
		/// out: one template that forbids Read would make the filter's NOT IN false for every object.
		/// </summary>
		[Fact]
		public void AclViewLeavesTheTemplatesOut()
		{
			MetaClass task = UseTaskModel(5).MetaClasses["Task"];
			// Seeds the context cache with Task's registered rights, just Read, before the view
			// script is built.
			DataContext.Current.Cache.Insert("Task_RegisteredRights", new[] { "Read" });

			// GetAclSqlViewScript is private and static, so it is invoked by reflection with the
			// class as its only argument.
			string script = (string)typeof(Security).GetMethod("GetAclSqlViewScript", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { task });

			Assert.Contains("FROM cls_Task_ExceptionACL" + Environment.NewLine + "WHERE ObjectId IS NOT NULL", script);
		}

		/// <summary>
		/// Unregistering a role of a class deletes the copies of that role alone on a class whose
		/// reference copies the roles.
		/// </summary>
		[Fact]
		public void UnregisteringARoleDeletesOnlyItsCopies()
		{
			RegisterHostConfig();
			MetaClassManager model = UseTaskModel(5);
			MetaClass task = model.MetaClasses["Task"];
			// Task_Role holds the role being unregistered. Doc refers to Task through TaskId with
			// the McSecurity attribute set, which makes Doc_Role hold copies of Task's roles.
			MetaClass taskRole = InMemoryModel.AddClass(model, "Task_Role", InMemoryModel.Field("RoleName", MetaFieldType.Text, false));
			MetaField reference = InMemoryModel.Field("TaskId", MetaFieldType.Reference, true);
			reference.Attributes.Add("MetaClassName", "Task");
			reference.Attributes.Add("McSecurity", true);
			InMemoryModel.AddClass(model, "Doc", reference).Attributes["InstalledBusinessObjectServices"] = new string[] { "McSecurity" };
			InMemoryModel.AddClass(model, "Doc_Role", InMemoryModel.Field("RoleName", MetaFieldType.Text, false), InMemoryModel.Field("ClassName", MetaFieldType.Text, true));
			InMemoryModel.Use(model, InMemoryModel.Table("cls_Task_Role", "Task_RoleId", InMemoryModel.Col("RoleName", SqlDbType.NVarChar)),
				InMemoryModel.Table("cls_Doc_Role", "Doc_RoleId", InMemoryModel.Col("RoleName", SqlDbType.NVarChar), InMemoryModel.Col("ClassName", SqlDbType.NVarChar)));
			MetaObject role = new MetaObject(taskRole);
			role.Properties["RoleName"].Value = "Reader";
			InMemoryModel.OpenTransaction();
			// The handler is private, so it is reached by reflection. The catch rethrows the inner
			// exception so that a failure surfaces as the handler's own exception, not as a
			// TargetInvocationException.
			MethodInfo handler = typeof(Security).GetMethod("Security_ObjectRoleUnregistering", BindingFlags.NonPublic | BindingFlags.Static);

			SqlScript select = InMemoryModel.CaptureSelect(delegate
			{
				try { handler.Invoke(null, new object[] { task, new RoleChangedEventArgs(task, role) }); }
				catch (TargetInvocationException e) { throw e.InnerException; }
			});

			Assert.Contains("FROM [cls_Doc_Role]", select.ToString());
			// The select filters cls_Doc_Role on the role name "Reader" and on "Task::TaskId", the
			// owner class and the reference field joined by "::".
			Assert.Equal(new object[] { "Reader", "Task::TaskId" }, new object[] { select.Parameters[0].Value, select.Parameters[1].Value });
		}

		/// <summary>
		/// Names and values alternate, so the count must be even, and a repeated name makes
		/// Dictionary.Add throw.
		/// </summary>
		private static CustomTableRow Row(MetaClass metaClass, params object[] namesAndValues)
		{
			Dictionary<string, object> values = new Dictionary<string, object>();
			for (int i = 0; i < namesAndValues.Length; i += 2)
				values.Add((string)namesAndValues[i], namesAndValues[i + 1]);

			// The row is built over the class's table config and filled from the dictionary.
			CustomTableRow row = new CustomTableRow(metaClass.GetTableConfig());
			row.Load(values);
			return row;
		}
	}
}
