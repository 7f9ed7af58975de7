/*
 * Runs the core configuration readers inside a real ASP.NET application domain. CoreWebAppFixture
 * builds a temporary site folder holding web.config, an Apps tree and copies of the test
 * assemblies, then hosts CoreWebApp there. xUnit creates that fixture once for the test class, and
 * every test calls through the cross-domain proxy. The UI type lookups read the metaUIManager
 * section of web.config. Actions and commands come from the Apps files that AppsDir points at, and
 * those two calls set up an HttpContext first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Web;
using System.Web.Hosting;
using Mediachase.Velbero.Core;
using Mediachase.Velbero.Core.Configuration;
using Mediachase.Velbero.Data.Meta.Management;
using Xunit;

namespace Tests
{
	/// <summary>
	/// A web application in a temporary folder: web.config with the core section group and AppsDir,
	/// an Apps folder, and bin/ holding the test assemblies.
	/// </summary>
	public class CoreWebAppFixture
	{
		/// <summary>
		/// Location order matters: 'Task*' comes before '*', so its TaskEdit is the one the tests
		/// expect, and the catch-all TaskEdit with category View stays shadowed. Attributes left
		/// out take defaults, which the expected strings show as category Form, isSystem True and
		/// data source Default.
		/// </summary>
		const string WebConfig = @"<?xml version=""1.0""?>
<configuration>
  <configSections>
    <sectionGroup name=""mediachase.velbero.core"" type=""Mediachase.Velbero.Core.Configuration.MediachaseVelberoCoreSectionGroup, Mediachase.Velbero.Core"">
      <section name=""metaUIManager"" type=""Mediachase.Velbero.Core.Configuration.MetaUIManagerSection, Mediachase.Velbero.Core"" />
    </sectionGroup>
  </configSections>
  <appSettings>
    <add key=""AppsDir"" value=""~/Apps"" />
  </appSettings>
  <mediachase.velbero.core>
    <metaUIManager>
      <metaUITypes>
        <location metaClassName=""Task*"">
          <metaUIType id=""TaskEdit"" name=""Edit form"" />
          <metaUIType id=""TaskList"" name=""List view"" category=""View"" isSystem=""false"" />
          <metaUIType id=""TaskHistory"" name=""History"" category=""View"" dataSource=""History"" />
          <metaUIType id=""TaskCard"" name=""Card"" category=""Form"" multiplicity=""1"" />
        </location>
        <location metaClassName=""Note"">
          <metaUIType id=""NoteEdit"" name=""Edit form"" isSystem=""false"" />
          <metaUIType id=""NoteLog"" name=""Log form"" dataSource=""History"" isSystem=""false"" />
        </location>
        <location metaClassName=""*"">
          <metaUIType id=""AnyEdit"" name=""Edit form"" />
          <metaUIType id=""TaskEdit"" name=""Shadowed"" category=""View"" />
        </location>
      </metaUITypes>
    </metaUIManager>
  </mediachase.velbero.core>
</configuration>";

		public readonly CoreWebApp App;

		public CoreWebAppFixture()
		{
			// Each fixture gets a fresh folder named with a 32-digit hex Guid, so runs never see
			// each other's files.
			string dir = Path.Combine(Path.GetTempPath(), "core-web-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Path.Combine(dir, "bin"));
			// The hosted domain loads assemblies from bin, so the test assembly holding CoreWebApp
			// and the libraries it uses must be copied there before the host is created.
			foreach (string file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.dll"))
				File.Copy(file, Path.Combine(dir, "bin", Path.GetFileName(file)));
			File.WriteAllText(Path.Combine(dir, "web.config"), WebConfig);
			// Passing the site folder as root puts these files under dir/Apps, which is where
			// AppsDir '~/Apps' points. The Extra module names its action ExtraPrint through
			// {Extension} and removes Core's Delete.
			ObjectLayoutTests.WriteApps(dir,
				"Core/Actions/Actions.xml", "<Actions><add>" +
					"<Action id='Save'><ServerHandler>Save.Handler</ServerHandler><ClientScript>save()</ClientScript></Action>" +
					"<Action id='Delete'><ServerHandler>Delete.Handler</ServerHandler></Action></add></Actions>",
				"Extra/Actions/Extra.xml", "<Actions><add><Action id='{Extension}Print'><ClientHandler>print()</ClientHandler></Action></add><remove nodeId='Delete'/></Actions>",
				"Core/Commands/Commands.xml", "<Commands><add><Command id='Go'><CommandType>Navigate</CommandType><Url>~/Go.aspx</Url></Command></add></Commands>");

			// This returns a proxy into the new application domain. Every later call runs there,
			// with this web.config as the active configuration.
			App = (CoreWebApp)ApplicationHost.CreateApplicationHost(typeof(CoreWebApp), "/", dir);
		}
	}

	/// <summary>
	/// Runs inside the web application's domain, each call within a request.
	/// </summary>
	public class CoreWebApp : MarshalByRefObject
	{
		/// <summary>
		/// A null lease keeps the remote object alive, so the proxy stays usable for the whole test
		/// class.
		/// </summary>
		public override object InitializeLifetimeService()
		{
			return null;
		}

		static void BeginRequest()
		{
			// A minimal request for default.aspx, with its output discarded, means code reading
			// HttpContext.Current during the call finds a request.
			HttpContext.Current = new HttpContext(new SimpleWorkerRequest("default.aspx", "", new StringWriter()));
		}

		public string GetMetaUIType(string id)
		{
			MetaUITypeElement type = MetaUIManager.GetMetaUIType(id);
			// The element is flattened into one string that compares easily across the domain
			// boundary: name, category, IsSystem and data source, or null when no type has the id.
			return type == null ? null : type.Name + "|" + type.Category + "|" + type.IsSystem + "|" + type.DataSource;
		}

		public string GetUITypes(string className, string category, bool creatable)
		{
			// The location patterns compare only the class name, so a bare MetaClass built from
			// the name is enough.
			MetaClass metaClass = new MetaClass(className, className);
			List<string> ids = new List<string>();
			foreach (MetaUITypeElement type in creatable ? MetaUIManager.GetCreatableUITypes(metaClass, category) : MetaUIManager.GetUITypes(metaClass, category))
				ids.Add(type.Id);
			return String.Join(",", ids.ToArray());
		}

		public string GetActions()
		{
			BeginRequest();
			List<string> actions = new List<string>();
			foreach (MCAction action in MCAction.GetListActions())
				actions.Add(action.ActionName + ":" + action.ClientHandler + ":" + action.ServerHandler + ":" + action.ClientScript);
			MCAction print = MCAction.GetActionByName("ExtraPrint");
			// Listed actions come as name:client:server:script. After them come the ExtraPrint
			// client handler and whether Delete is now missing.
			return String.Join(",", actions.ToArray()) + "|" + print.ClientHandler + "|" + (MCAction.GetActionByName("Delete") == null);
		}

		public string GetCommand(string name)
		{
			BeginRequest();
#pragma warning disable 618
			XmlCommand command = XmlCommand.GetCommandByName(name);
#pragma warning restore 618
			return command == null ? null : command.CommandType + "|" + command.Url;
		}
	}

	/// <summary>
	/// The class fixture is shared by every test here, so the application host and its temporary
	/// folder are built only once.
	/// </summary>
	public class ConfiguredCoreTests : IClassFixture<CoreWebAppFixture>
	{
		readonly CoreWebApp _app;

		public ConfiguredCoreTests(CoreWebAppFixture fixture)
		{
			_app = fixture.App;
		}

		[Theory]
		[InlineData("TaskEdit", "Edit form|Form|True|Default")]
		[InlineData("TaskHistory", "History|View|True|History")]
		[InlineData("NoteEdit", "Edit form|Form|False|Default")]
		[InlineData("AnyEdit", "Edit form|Form|True|Default")]
		[InlineData("Missing", null)]
		public void GetMetaUIType_FirstTypeWithTheIdAndItsDefaults(string id, string expected)
		{
			// 'Missing' matches no location, so the lookup yields null rather than a type with
			// defaults.
			Assert.Equal(expected, _app.GetMetaUIType(id));
		}

		/// <summary>
		/// Only the first location whose pattern matches the class is read, filtered by category.
		/// </summary>
		[Theory]
		[InlineData("Task", "Form", "TaskEdit,TaskCard")]
		[InlineData("TaskLog", "View", "TaskList,TaskHistory")]
		[InlineData("Project", "Form", "AnyEdit")]
		[InlineData("Project", "Custom", "")]
		public void GetUITypes_FirstMatchingLocation(string className, string category, string expected)
		{
			// 'TaskLog' still matches 'Task*', so it gets the Task location's View types.
			// 'Project' falls through to '*', where only AnyEdit is a Form and no type has
			// category Custom.
			Assert.Equal(expected, _app.GetUITypes(className, category, false));
		}

		[Theory]
		[InlineData("Note", "Form", "NoteEdit")]
		[InlineData("Task", "View", "TaskList,TaskHistory")]
		public void GetCreatableUITypes_DropsHistoryForms(string className, string category, string expected)
		{
			// NoteLog, with data source History, drops out of the Note forms. TaskHistory also has
			// data source History, yet it stays in the View list.
			Assert.Equal(expected, _app.GetUITypes(className, category, true));
		}

		[Fact]
		public void Actions_FromAppsDir_MergedAcrossModules()
		{
			// Save has no client handler, hence 'Save::'. ExtraPrint has only a client handler.
			// Delete is gone because Extra removed it.
			Assert.Equal("Save::Save.Handler:save(),ExtraPrint:print()::|print()|True", _app.GetActions());
		}

		[Fact]
		public void Commands_FromAppsDir()
		{
			Assert.Equal("Navigate|~/Go.aspx", _app.GetCommand("Go"));
			Assert.Null(_app.GetCommand("Stop"));
		}
	}
}
