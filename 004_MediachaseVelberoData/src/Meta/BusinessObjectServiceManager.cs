using System;
using System.Collections.Generic;
using Mediachase.Velbero.Data.Meta.Management;
using Mediachase.Velbero.Data.Meta.Configuration;
using System.Collections.Specialized;
using System.Configuration;
using static System.String;

namespace Mediachase.Velbero.Data.Meta
{
	/// <summary>
	/// Process-wide registry of business object services, loaded once from configuration, plus
	/// install/uninstall on meta classes, where installed names are kept in the class attribute
	/// MetaClassAttrName.
	/// </summary>
	public static class BusinessObjectServiceManager
	{
		internal const string MetaClassAttrName = "InstalledBusinessObjectServices";

		/// <summary>
		/// Initializes the service info list.
		/// </summary>
		private static void InitServiceInfoList()
		{
			// Double-checked lock: the outer test avoids locking after load, the inner one stops
			// two threads loading the section twice.
			if (_serviceInfoLoaded)
				return;

			lock (typeof(BusinessObjectServiceManager))
			{
				if (_serviceInfoList != null)
					return;

				// Assigned before loading because RegisterService below calls
				// GetRegisteredService, which calls back here; the non-null list stops that
				// recursion.
				_serviceInfoList = new List<BusinessObjectServiceInfo>();

				// Load from Configuration file only first time

				try
				{
					BusinessObjectSection businessobject = (BusinessObjectSection)ConfigurationManager.GetSection(@"mediachase.velbero.data/businessObject");

					if (businessobject != null)
					{
						foreach (BusinessObjectServiceElement item in businessobject.Services)
						{
							RegisterService(
								item.Name,
								AssemblyUtil.LoadType(item.Installer),
								AssemblyUtil.LoadType(item.Type),
								item.Activation,
								item.Parameters
								);
						}
					}

					_serviceInfoLoaded = true;
				}
				catch (Exception ex)
				{
					System.Diagnostics.Trace.WriteLine(ex);
					// Reset on failure so the next call retries loading instead of keeping a
					// half-filled list.
					_serviceInfoList = null;
					throw;
				}
			}
		}

		/// <summary>
		/// This event is raised before service is installing.
		/// </summary>
		public static event EventHandler<BusinessObjectServiceChangedEventArgs> ServiceInstalling;

		/// <summary>
		/// This event is raised after service is installed.
		/// </summary>
		public static event EventHandler<BusinessObjectServiceChangedEventArgs> ServiceInstalled;

		/// <summary>
		/// This event is raised before service is uninstalling.
		/// </summary>
		public static event EventHandler<BusinessObjectServiceChangedEventArgs> ServiceUninstalling;

		/// <summary>
		/// This event is raised after service is uninstalled.
		/// </summary>
		public static event EventHandler<BusinessObjectServiceChangedEventArgs> ServiceUninstalled;

		/// <summary>
		/// Raises the service changed event.
		/// </summary>
		/// <param name="eventHandler">The event handler.</param>
		/// <param name="metaClass">The meta class.</param>
		/// <param name="serviceInfo">The service info.</param>
		private static void RaiseServiceChangedEvent(EventHandler<BusinessObjectServiceChangedEventArgs> eventHandler,
			MetaClass metaClass, BusinessObjectServiceInfo serviceInfo)
		{
			if (eventHandler != null)
				eventHandler(metaClass, new BusinessObjectServiceChangedEventArgs(metaClass, serviceInfo));
		}

		/// <summary>
		/// Adds the one service info.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <param name="installerType">Type of the installer.</param>
		/// <param name="serviceType">Type of the service.</param>
		/// <param name="activationType">Type of the activation.</param>
		public static void RegisterService(string name, Type installerType, Type serviceType, ServiceActivationType activationType)
		{
			RegisterService(name, installerType, serviceType, activationType, new NameValueCollection());
		}

		/// <summary>
		/// Adds the one service info.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <param name="installerType">Type of the installer.</param>
		/// <param name="serviceType">Type of the service.</param>
		/// <param name="activationType">Type of the activation.</param>
		/// <param name="parameters">The parameters.</param>
		public static void RegisterService(string name, Type installerType, Type serviceType, ServiceActivationType activationType, NameValueCollection parameters)
		{
			if (name == null)
				throw new ArgumentNullException("Name");
			if (installerType == null)
				throw new ArgumentNullException("InstallerType");
			if (serviceType == null)
				throw new ArgumentNullException("ServiceType");

			// Duplicate names are rejected; this lookup also triggers the first load of the
			// configuration list.
			if (GetRegisteredService(name) != null)
				throw new ArgumentException(Format("The service '{0}' already added.", name), "Name");

			BusinessObjectServiceManager.InitServiceInfoList();

			BusinessObjectServiceInfo si = new BusinessObjectServiceInfo(name, installerType, serviceType, activationType);

			if (parameters != null)
			{
				si.Parameters.Add(parameters);
			}

			// The installer is created before the list is changed, so a failure there leaves the
			// registry untouched; a failure in Register happens after the entry is added.
			IBusinessObjectServiceInstaller installer = si.GetInstaller();
			_serviceInfoList.Add(si);
			installer.Register();
		}

		/// <summary>
		/// Removes the one service info.
		/// </summary>
		/// <param name="name">The name.</param>
		public static void UnregisterService(string name)
		{
			if (name == null)
				throw new ArgumentNullException("Name");

			InitServiceInfoList();

			// Breaks right after Remove, because changing the list during further enumeration
			// would throw. Unknown names are ignored.
			foreach (BusinessObjectServiceInfo item in _serviceInfoList)
			{
				if (name == item.Name)
				{
					_serviceInfoList.Remove(item);
					break;
				}
			}
		}

		/// <summary>
		/// Gets the service info list.
		/// </summary>
		public static BusinessObjectServiceInfo[] GetRegisteredServices()
		{
			InitServiceInfoList();

			return _serviceInfoList.ToArray();
		}

		/// <summary>
		/// Gets the one service info.
		/// </summary>
		/// <param name="name">The name.</param>
		public static BusinessObjectServiceInfo GetRegisteredService(string name)
		{
			InitServiceInfoList();

			foreach (BusinessObjectServiceInfo item in _serviceInfoList)
			{
				// Names match with ordinal, case-sensitive equality.
				if (name == item.Name)
				{
					return item;
				}
			}

			return null;
		}

		/// <summary>
		/// Installs the service.
		/// </summary>
		/// <param name="metaClassName">Name of the meta class.</param>
		/// <param name="name">The name.</param>
		public static void InstallService(string metaClassName, string name)
		{
			if (metaClassName == null)
				throw new ArgumentNullException("metaClassName");

			BusinessObjectServiceManager.InstallService(DataContext.Current.GetMetaClass(metaClassName), name);
		}

		/// <summary>
		/// Installs the service.
		/// </summary>
		/// <param name="metaClass">The meta class.</param>
		/// <param name="name">The name.</param>
		public static void InstallService(MetaClass metaClass, string name)
		{
			if (metaClass == null)
				throw new ArgumentNullException("metaClass");
			if (name == null)
				throw new ArgumentNullException("name");

			BusinessObjectServiceInfo si = BusinessObjectServiceManager.GetRegisteredService(name);

			if (si == null)
				throw new ArgumentException(Format("Wrong Registered Service, Name = '{0}'.", name), "Name");

			IBusinessObjectServiceInstaller installer = si.GetInstaller();

			if (!installer.CanInstall(metaClass))
				throw new ArgumentException(Format("The service '{0}' can not be installed to meta class '{1}'.", name, metaClass.Name));

			using (MetaClassManagerEditScope editor = DataContext.Current.MetaModel.BeginEdit())
			{
				List<string> services = new List<string>();

				// The attribute holds a string array; a class with no attribute yet starts with an
				// empty list.
				if (metaClass.Attributes.ContainsKey(MetaClassAttrName))
					services.AddRange((string[])metaClass.Attributes[MetaClassAttrName]);

				// The Installing event fires inside the edit scope, before the installer runs, so
				// handlers see the class state prior to the change.
				BusinessObjectServiceManager.RaiseServiceChangedEvent(ServiceInstalling, metaClass, si);

				installer.Install(metaClass);

				// The name is added even if already present, so installing twice records it twice.
				services.Add(name);

				metaClass.Attributes[MetaClassAttrName] = services.ToArray();

				BusinessObjectServiceManager.RaiseServiceChangedEvent(ServiceInstalled, metaClass, si);

				// Changes are saved only when all steps succeed; an exception leaves the edit
				// scope unsaved.
				editor.SaveChanges();
			}
		}

		/// <summary>
		/// Uninstalls the service.
		/// </summary>
		/// <param name="metaClassName">Name of the meta class.</param>
		/// <param name="name">The name.</param>
		public static void UninstallService(string metaClassName, string name)
		{
			if (metaClassName == null)
				throw new ArgumentNullException("metaClassName");

			BusinessObjectServiceManager.UninstallService(DataContext.Current.GetMetaClass(metaClassName), name);
		}

		/// <summary>
		/// Uninstalls the service.
		/// </summary>
		/// <param name="metaClass">The meta class.</param>
		/// <param name="name">The name.</param>
		public static void UninstallService(MetaClass metaClass, string name)
		{
			if (metaClass == null)
				throw new ArgumentNullException("metaClass");
			if (name == null)
				throw new ArgumentNullException("name");

			BusinessObjectServiceInfo si = BusinessObjectServiceManager.GetRegisteredService(name);

			if (si == null)
				throw new ArgumentException(Format("Wrong Registered Service, Name = '{0}'.", name), "Name");

			IBusinessObjectServiceInstaller installer = si.GetInstaller();

			using (MetaClassManagerEditScope editor = DataContext.Current.MetaModel.BeginEdit())
			{
				List<string> services = new List<string>();

				if (metaClass.Attributes.ContainsKey(MetaClassAttrName))
					services.AddRange((string[])metaClass.Attributes[MetaClassAttrName]);

				// Uninstalling a service not recorded on the class does nothing apart from the
				// save below.
				if (services.Contains(name))
				{
					BusinessObjectServiceManager.RaiseServiceChangedEvent(ServiceUninstalling, metaClass, si);

					installer.Uninstall(metaClass);
					services.Remove(name);
					metaClass.Attributes[MetaClassAttrName] = services.ToArray();

					BusinessObjectServiceManager.RaiseServiceChangedEvent(ServiceUninstalled, metaClass, si);

					editor.SaveChanges();
				}

				editor.SaveChanges();
			}
		}

		/// <summary>
		/// Determines whether the specified meta class name has installed services.
		/// </summary>
		/// <param name="metaClassName">Name of the meta class.</param>
		/// <returns>
		/// 	<c>true</c> if the specified meta class name has installed services; otherwise, <c>false</c>.
		/// </returns>
		public static bool HasInstalledServices(string metaClassName)
		{
			if (metaClassName == null)
				throw new ArgumentNullException("metaClassName");

			return BusinessObjectServiceManager.HasInstalledServices(DataContext.Current.GetMetaClass(metaClassName));
		}

		/// <summary>
		/// Determines whether the specified meta class has installed services.
		/// </summary>
		/// <param name="metaClass">The meta class.</param>
		/// <returns>
		/// 	<c>true</c> if the specified meta class has installed services; otherwise, <c>false</c>.
		/// </returns>
		public static bool HasInstalledServices(MetaClass metaClass)
		{
			if (metaClass == null)
				throw new ArgumentNullException("metaClass");

			// True when at least one service name is recorded; an empty array counts as none.
			if (metaClass.Attributes.ContainsKey(MetaClassAttrName) && metaClass.Attributes.GetValue<string[]>(MetaClassAttrName).Length > 0)
				return true;

			// Just for testing
			if (metaClass.Fields.Contains("Created") && metaClass.Fields.Contains("CreatorId")
				&& metaClass.Fields.Contains("Modified") && metaClass.Fields.Contains("ModifierId"))
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Gets the installed services.
		/// </summary>
		/// <param name="metaClassName">Name of the meta class.</param>
		public static string[] GetInstalledServices(string metaClassName)
		{
			if (metaClassName == null)
				throw new ArgumentNullException("metaClassName");

			return BusinessObjectServiceManager.GetInstalledServices(DataContext.Current.GetMetaClass(metaClassName));
		}

		/// <summary>
		/// Gets the installed services.
		/// </summary>
		/// <param name="metaClass">The meta class.</param>
		public static string[] GetInstalledServices(MetaClass metaClass)
		{
			if (metaClass == null)
				throw new ArgumentNullException("metaClass");

			List<string> services = new List<string>();

			if (metaClass.Attributes.ContainsKey(MetaClassAttrName))
				services.AddRange((string[])metaClass.Attributes[MetaClassAttrName]);

			// Just for testing
			if (metaClass.Fields.Contains("Created") && metaClass.Fields.Contains("CreatorId")
				&& metaClass.Fields.Contains("Modified") && metaClass.Fields.Contains("ModifierId")
				&& !services.Contains("McChangeDetection"))
			{
				services.Add("McChangeDetection");
			}

			return services.ToArray();
		}

		/// <summary>
		/// Determines whether [is service installed] [the specified meta class name].
		/// </summary>
		/// <param name="metaClassName">Name of the meta class.</param>
		/// <param name="serviceName">Name of the service.</param>
		/// <returns>
		/// 	<c>true</c> if [is service installed] [the specified meta class name]; otherwise, <c>false</c>.
		/// </returns>
		public static bool IsServiceInstalled(string metaClassName, string serviceName)
		{
			if (metaClassName == null)
				throw new ArgumentNullException("metaClassName");
			if (serviceName == null)
				throw new ArgumentNullException("serviceName");

			return BusinessObjectServiceManager.IsServiceInstalled(DataContext.Current.GetMetaClass(metaClassName), serviceName);
		}

		/// <summary>
		/// Determines whether [is service installed] [the specified meta class].
		/// </summary>
		/// <param name="metaClass">The meta class.</param>
		/// <param name="serviceName">Name of the service.</param>
		/// <returns>
		/// 	<c>true</c> if [is service installed] [the specified meta class]; otherwise, <c>false</c>.
		/// </returns>
		public static bool IsServiceInstalled(MetaClass metaClass, string serviceName)
		{
			if (metaClass == null)
				throw new ArgumentNullException("metaClass");
			if (serviceName == null)
				throw new ArgumentNullException("serviceName");

			BusinessObjectServiceInfo si = BusinessObjectServiceManager.GetRegisteredService(serviceName);

			// A service not registered in this process counts as not installed even if its name is
			// recorded on the class.
			if (si == null)
				return false;

			// Just for testing
			if (serviceName == "McChangeDetection")
			{
				if (metaClass.Fields.Contains("Created") && metaClass.Fields.Contains("CreatorId")
					&& metaClass.Fields.Contains("Modified") && metaClass.Fields.Contains("ModifierId"))
				{
					return true;
				}
			}

			foreach (string item in BusinessObjectServiceManager.GetInstalledServices(metaClass))
			{
				if (item == serviceName)
					return true;
			}

			return false;
		}

		/// <summary>
		/// Loads the installed services.
		/// </summary>
		/// <param name="metaClassName">Name of the meta class.</param>
		public static IBusinessObjectService[] LoadInstalledServices(string metaClassName)
		{
			if (metaClassName == null)
				throw new ArgumentNullException("metaClassName");

			return BusinessObjectServiceManager.LoadInstalledServices(DataContext.Current.GetMetaClass(metaClassName));
		}

		/// <summary>
		/// Loads the installed services.
		/// </summary>
		/// <param name="metaClass">The meta class.</param>
		public static IBusinessObjectService[] LoadInstalledServices(MetaClass metaClass)
		{
			if (metaClass == null)
				throw new ArgumentNullException("metaClass");

			List<IBusinessObjectService> services = new List<IBusinessObjectService>();

			List<string> names = new List<string>();

			if (metaClass.Attributes.ContainsKey(MetaClassAttrName))
				names.AddRange((string[])metaClass.Attributes[MetaClassAttrName]);

			// Names with no registration are skipped, and a service that fails to create is traced
			// and left out, so the result may be shorter than the recorded list.
			foreach (string itemName in names)
			{
				BusinessObjectServiceInfo si = BusinessObjectServiceManager.GetRegisteredService(itemName);
				if (si != null)
				{
					try
					{
						services.Add(si.GetService());
					}
					catch (Exception ex)
					{
						System.Diagnostics.Trace.WriteLine(ex, typeof(BusinessObjectServiceManager).Name);
					}
				}
			}

			return services.ToArray();
		}

		/// <summary>
		/// Null until the first successful load; guarded by the lock only while loading.
		/// </summary>
		private static List<BusinessObjectServiceInfo> _serviceInfoList = null;

		/// <summary>
		/// Set once the configuration list has been fully loaded.
		/// </summary>
		private static volatile bool _serviceInfoLoaded = false;
	}
}
