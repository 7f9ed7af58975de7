using System;
using System.Configuration;
using System.Web.Hosting;

namespace Mediachase.Velbero.Core
{
	/// <summary>
	/// Settings shared by the layout readers.
	/// </summary>
	public static class Common
	{
		/// <summary>
		/// Gets the physical folder of the application modules: the AppsDir setting, a virtual path
		/// such as "~/Apps", mapped against the running web application.
		/// </summary>
		/// <returns></returns>
		public static string GetAppsDir()
		{
			return HostingEnvironment.MapPath(ConfigurationManager.AppSettings["AppsDir"]);
		}
	}
}
