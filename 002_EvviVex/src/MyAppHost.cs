/*
 * Starts an instance of hostType in a new application domain set up for ASP.NET hosting and
 * returns the unwrapped handle. The domain gets a time-based id, a name hashed from both
 * directories, Bin under physicalDir as its private probing path, and the path keys the runtime
 * reads.
 */
using System;
using System.Runtime.Remoting;
using System.Reflection;
using System.Web;
using System.Web.Hosting;

namespace EvviVex
{
	/// <summary>
	/// Summary description for MyAppHost.
	/// </summary>
	public static class MyAppHost
	{
		public static object CreateApplicationHost(Type hostType,string virtualDir,string physicalDir) 
		{
			// The trailing backslash is needed because the Bin path and .appPath are built by
			// plain concatenation.
			if (! physicalDir.EndsWith("\\"))
				physicalDir += @"\";

			string dir = HttpRuntime.AspInstallDirectory;
			string hdID = "ASPHOST_" + DateTime.Now.ToString().GetHashCode().ToString("x");
			string hdName = (virtualDir + physicalDir).GetHashCode().ToString("x"); 

			AppDomainSetup setup = new AppDomainSetup();

			setup.ApplicationName = hdName;
			setup.ConfigurationFile = "EvviVex.exe.config";
			setup.PrivateBinPath = physicalDir + "Bin";
			AppDomain appDomain = AppDomain.CreateDomain(hdID,AppDomain.CurrentDomain.Evidence,setup);
		
			appDomain.SetData(".appDomain","*");
			appDomain.SetData(".appPath",physicalDir);
			appDomain.SetData(".appVPath",virtualDir);
			appDomain.SetData(".domainId",hdID);

			appDomain.SetData(".hostingVirtualPath",virtualDir); 
			appDomain.SetData(".hostingInstallDir",dir);

			ObjectHandle handle = appDomain.CreateInstance(hostType.Module.Assembly.FullName,hostType.FullName);

			return handle.Unwrap(); 
		}
	}
}
