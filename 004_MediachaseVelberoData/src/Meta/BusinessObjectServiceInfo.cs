/*
 * Describes a registered business object service by its name, installer type, service type and
 * activation type, plus a parameter collection. GetInstaller and GetService each create a new
 * instance through Activator, and CanInstall and the first Description read go through a new
 * installer. IsInstalled asks BusinessObjectServiceManager whether a service with this name is
 * installed on a meta class. The string overloads look the meta class up through
 * DataContext.Current.
 */
using System;
using Mediachase.Velbero.Data.Meta.Management;
using System.Collections.Specialized;

namespace Mediachase.Velbero.Data.Meta
{
	public class BusinessObjectServiceInfo
	{
		private string _name;
		private Type _installer;
		private Type _type;
		private string _description;
		private ServiceActivationType _activationType = ServiceActivationType.Default;
		private NameValueCollection _parameters = new NameValueCollection();

		/// <summary>
		/// Name and both types are required; the description is left null here and filled on first
		/// read.
		/// </summary>
		public BusinessObjectServiceInfo(string name, Type installerType, Type serviceType, ServiceActivationType activationType)
		{
			if (name == null)
				throw new ArgumentNullException("name");
			if (installerType == null)
				throw new ArgumentNullException("installerType");
			if (serviceType == null)
				throw new ArgumentNullException("serviceType");

			_name = name;
			_installer = installerType;
			_type = serviceType;
			_activationType = activationType;
		}

		public string Name
		{
			get
			{
				return _name;
			}
		}

		public Type InstallerType
		{
			get
			{
				return _installer;
			}
		}

		public Type ServiceType
		{
			get
			{
				return _type;
			}
		}

		public ServiceActivationType ActivationType
		{
			get
			{
				return _activationType;
			}
		}

		public string Description
		{
			get
			{
				// Fetched from a newly created installer on first read and then cached; an
				// installer returning null is asked again on the next read.
				if (_description == null)
				{
					IBusinessObjectServiceInstaller installer = GetInstaller();
					_description = installer.Description;
				}
				return _description;
			}
		}

		/// <summary>
		/// Starts empty; ChangeDetectionServiceInstaller reads its userType option from here.
		/// </summary>
		public NameValueCollection Parameters
		{
			get
			{
				return _parameters;
			}
			protected set
			{
				_parameters = value;
			}
		}

		public IBusinessObjectServiceInstaller GetInstaller()
		{
			// InstallerType needs a public parameterless constructor, and the cast fails unless
			// the type implements IBusinessObjectServiceInstaller.
			return (IBusinessObjectServiceInstaller)Activator.CreateInstance(InstallerType);
		}

		public IBusinessObjectService GetService()
		{
			return (IBusinessObjectService)Activator.CreateInstance(ServiceType);
		}

		public bool CanInstall(string metaClassName)
		{
			return CanInstall(DataContext.Current.GetMetaClass(metaClassName));
		}

		public bool CanInstall(MetaClass metaClass)
		{
			return GetInstaller().CanInstall(metaClass);
		}

		public bool IsInstalled(string metaClassName)
		{
			return IsInstalled(DataContext.Current.GetMetaClass(metaClassName));
		}

		public bool IsInstalled(MetaClass metaClass)
		{
			return BusinessObjectServiceManager.IsServiceInstalled(metaClass, Name);
		}
	}
}
