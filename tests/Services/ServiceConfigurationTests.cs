/*
 * Loads the example configuration that sits beside the services project and registers every
 * service it lists. It then checks that a business object of an in-memory Task class gets each
 * service with itself as owner. The file is found relative to this source file's compile-time
 * path. RegisterExampleServices is also called by the comment and state machine tests; it
 * registers under a lock and skips names already registered, so repeated calls add nothing.
 */
using System;
using System.Configuration;
using System.IO;
using System.Runtime.CompilerServices;
using Mediachase.Velbero.Data.Meta;
using Mediachase.Velbero.Data.Meta.Configuration;
using Mediachase.Velbero.Data.Meta.Management;
using Mediachase.Velbero.Data.Services;
using Xunit;

namespace Tests
{
	/// <summary>
	/// 005_MediachaseVelberoDataServices/App.config.example, the configuration a host application
	/// uses to turn the services of 005 on: its services reach business objects.
	/// </summary>
	[Collection("BusinessObjectServices")]
	public class ServiceConfigurationTests
	{
		/// <summary>
		/// Guards the check-then-register loop in RegisterExampleServices.
		/// </summary>
		private static readonly object RegisterLock = new object();

		/// <summary>
		/// CallerFilePath is filled in at compile time with this file's path, so the example is
		/// found two directories up whatever the working directory is.
		/// </summary>
		private static string ExamplePath([CallerFilePath] string here = null)
		{
			return Path.Combine(Path.GetDirectoryName(here), "..", "..", "005_MediachaseVelberoDataServices", "App.config.example");
		}

		internal static BusinessObjectSection ExampleSection()
		{
			ExeConfigurationFileMap map = new ExeConfigurationFileMap();
			map.ExeConfigFilename = ExamplePath();
			System.Configuration.Configuration config = ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None);
			return (BusinessObjectSection)config.GetSection("mediachase.velbero.data/businessObject");
		}

		/// <summary>
		/// Registers the services of the example the way BusinessObjectServiceManager registers those
		/// of the application's own section (once per process).
		/// </summary>
		internal static void RegisterExampleServices()
		{
			lock (RegisterLock)
			{
				foreach (BusinessObjectServiceElement item in ExampleSection().Services)
				{
					// The check is made per service, so a name already registered elsewhere, such
					// as McSecurity by SecurityTests, is skipped while the rest still register.
					if (BusinessObjectServiceManager.GetRegisteredService(item.Name) == null)
						BusinessObjectServiceManager.RegisterService(item.Name, AssemblyUtil.LoadType(item.Installer), AssemblyUtil.LoadType(item.Type), item.Activation, item.Parameters);
				}
			}
		}

		[Fact]
		public void ExampleConfigGivesBusinessObjectsEveryServiceOf005()
		{
			RegisterExampleServices();
			MetaClassManager model = InMemoryModel.NewModel();
			MetaClass task = InMemoryModel.AddClass(model, "Task");
			InMemoryModel.Use(model, InMemoryModel.Table("cls_Task", "TaskId"));

			BusinessObjectSection section = ExampleSection();
			string[] names = new string[section.Services.Count];
			int i = 0;
			foreach (BusinessObjectServiceElement item in section.Services)
			{
				Assert.Equal(item.Name, BusinessObjectServiceManager.GetRegisteredService(item.Name).GetInstaller().Name);
				names[i++] = item.Name;
			}
			// Installing every configured name on Task lets GetService find each service type
			// below.
			task.Attributes["InstalledBusinessObjectServices"] = names;
			BusinessObject owner = new BusinessObject(task);

			Assert.Same(owner, owner.GetService<EventService>().Owner);
			Assert.Same(owner, owner.GetService<SecurityService>().Owner);
			Assert.Same(owner, owner.GetService<StateMachineService>().Owner);
			Assert.Same(owner, owner.GetService<TreeService>().Owner);
			Assert.Same(owner, owner.GetService<CommentService>().Owner);
			Assert.Same(owner, owner.GetService<ChangeDetectionService>().Owner);
			Assert.Same(owner, owner.GetService<HistoryService>().Owner);
			// Of the services, only the state machine's activation is checked, and it must be
			// OnSave.
			Assert.Equal(ServiceActivationType.OnSave, BusinessObjectServiceManager.GetRegisteredService(StateMachineService.ServiceName).ActivationType);
			// Every configured builder handler must load as an object that implements
			// IBusinessObjectBuilderHandler.
			foreach (BuilderHandlerElement handler in section.BuilderHandlers)
				Assert.IsAssignableFrom<IBusinessObjectBuilderHandler>(AssemblyUtil.LoadObject(handler.Type));
		}
	}
}
