using System;
using System.Collections.Generic;
using Mediachase.Velbero.Data.Meta.Management;
using Mediachase.Velbero.Data.Sql;

namespace Mediachase.Velbero.Data.Meta
{
	/// <summary>
	/// A <see cref="MetaObject"/> of a meta class with business object services installed. Each
	/// installed service is created once per object, when its activation type says so: on load,
	/// on save, or on the first <see cref="GetService{T}"/> call.
	/// </summary>
	public class BusinessObject : MetaObject
	{
		#region Fields
		/// <summary>
		/// The services created so far, by service name, in the order they were created.
		/// </summary>
		private Dictionary<string, IBusinessObjectService> _services = new Dictionary<string, IBusinessObjectService>();
		#endregion

		#region .ctor
		/// <summary>
		/// Initializes a new instance of the <see cref="BusinessObject"/> class that is not saved yet.
		/// </summary>
		/// <param name="metaType">The meta class.</param>
		public BusinessObject(MetaClass metaType)
			: base(metaType)
		{
			ActivateServices(ServiceActivationType.OnLoad);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="BusinessObject"/> class and loads it by its key.
		/// </summary>
		/// <param name="metaType">The meta class.</param>
		/// <param name="primaryKeyId">The primary key id.</param>
		public BusinessObject(MetaClass metaType, PrimaryKeyId primaryKeyId)
			: base(metaType, primaryKeyId)
		{
			ActivateServices(ServiceActivationType.OnLoad);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="BusinessObject"/> class from a loaded row.
		/// </summary>
		/// <param name="metaType">The meta class.</param>
		/// <param name="row">The row.</param>
		/// <param name="options">The options.</param>
		public BusinessObject(MetaClass metaType, CustomTableRow row, MetaObjectOptions options)
			: base(metaType, row, options)
		{
			ActivateServices(ServiceActivationType.OnLoad);
		}
		#endregion

		#region Services
		/// <summary>
		/// Gets the installed service of type <typeparamref name="T"/>, creating it on first use.
		/// </summary>
		/// <typeparam name="T">The service type.</typeparam>
		/// <returns>The service, or null when no such service is installed on the meta class.</returns>
		public T GetService<T>() where T : class, IBusinessObjectService
		{
			foreach (string name in BusinessObjectServiceManager.GetInstalledServices(GetMetaType()))
			{
				BusinessObjectServiceInfo info = BusinessObjectServiceManager.GetRegisteredService(name);
				if (info != null && typeof(T).IsAssignableFrom(info.ServiceType))
					return (T)GetService(info);
			}

			return null;
		}

		/// <summary>
		/// Gets the service of the registration, creating and initializing it on first use.
		/// </summary>
		private IBusinessObjectService GetService(BusinessObjectServiceInfo info)
		{
			IBusinessObjectService service;
			if (!_services.TryGetValue(info.Name, out service))
			{
				service = info.GetService();
				// Added before Init, so a service that asks for itself during Init gets this instance.
				_services.Add(info.Name, service);
				service.Init(this);
			}

			return service;
		}

		/// <summary>
		/// Creates the installed services of the activation type; null creates every installed
		/// service. Names that are not registered in this process are skipped.
		/// </summary>
		private void ActivateServices(ServiceActivationType? activationType)
		{
			foreach (string name in BusinessObjectServiceManager.GetInstalledServices(GetMetaType()))
			{
				BusinessObjectServiceInfo info = BusinessObjectServiceManager.GetRegisteredService(name);
				if (info != null && (activationType == null || info.ActivationType == activationType.Value))
					GetService(info);
			}
		}

		/// <summary>
		/// Gets the services created so far. A copy is returned, because a service may ask for
		/// another one while the list is walked.
		/// </summary>
		private IBusinessObjectService[] GetActiveServices()
		{
			return new List<IBusinessObjectService>(_services.Values).ToArray();
		}
		#endregion

		#region Save & Delete
		/// <summary>
		/// Saves the object with its services: the services prepare the object (PreSave), the
		/// object is saved, then the services save their own data.
		/// </summary>
		/// <param name="forceSave">if set to <c>true</c> an unchanged object is saved too.</param>
		public override void Save(bool forceSave)
		{
			using (TransactionScope scope = DataContext.Current.BeginTransaction())
			{
				ActivateServices(ServiceActivationType.OnSave);

				foreach (IBusinessObjectService service in GetActiveServices())
				{
					service.PreSave();
				}

				base.Save(forceSave);

				foreach (IBusinessObjectService service in GetActiveServices())
				{
					service.Save();
				}

				foreach (IBusinessObjectService service in GetActiveServices())
				{
					service.AcceptChanges();
				}

				scope.Commit();
			}
		}

		/// <summary>
		/// Deletes the object. Every installed service is created and deletes its own data first.
		/// </summary>
		public override void Delete()
		{
			using (TransactionScope scope = DataContext.Current.BeginTransaction())
			{
				ActivateServices(null);

				foreach (IBusinessObjectService service in GetActiveServices())
				{
					service.Delete();
				}

				base.Delete();

				scope.Commit();
			}
		}
		#endregion
	}
}
