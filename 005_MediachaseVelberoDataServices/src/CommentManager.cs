using System;
using System.Runtime.CompilerServices;
using Mediachase.Velbero.Data.Meta;

namespace Mediachase.Velbero.Data.Services
{
	/// <summary>
	/// Keeps the comment service in step with the event service: the comment events are
	/// registered when a class with comments gets the event service, and unregistered when it
	/// loses it.
	/// </summary>
	public static class CommentManager
	{
		private static bool isInit = false;

		/// <summary>
		/// Initialize module.
		/// </summary>
		[MethodImplAttribute(MethodImplOptions.Synchronized)]
		public static void Init()
		{
			if (isInit)
				return;

			BusinessObjectServiceManager.ServiceInstalled += BusinessObjectServiceManager_ServiceInstalled;
			BusinessObjectServiceManager.ServiceUninstalling += BusinessObjectServiceManager_ServiceUninstalling;

			isInit = true;
		}

		private static void BusinessObjectServiceManager_ServiceInstalled(object sender, BusinessObjectServiceChangedEventArgs e)
		{
			if (e.ServiceName == EventService.ServiceName && BusinessObjectServiceManager.IsServiceInstalled(e.MetaClass, CommentService.ServiceName))
				CommentServiceInstaller.InstallEventServiceAddon(e.MetaClass);
		}

		private static void BusinessObjectServiceManager_ServiceUninstalling(object sender, BusinessObjectServiceChangedEventArgs e)
		{
			if (e.ServiceName == EventService.ServiceName && BusinessObjectServiceManager.IsServiceInstalled(e.MetaClass, CommentService.ServiceName))
				CommentServiceInstaller.UninstallEventServiceAddon(e.MetaClass);
		}
	}
}
