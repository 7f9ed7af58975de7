using System;

namespace Mediachase.Velbero.Data.Meta
{
	/// <summary>
	/// Base class of business object services: keeps the owner business object given to Init and
	/// lets derived services override only the steps they need.
	/// </summary>
	public abstract class BaseBusinessObjectService : IBusinessObjectService
	{
		#region Fields
		private BusinessObject _owner;
		#endregion

		#region Constructor
		/// <summary>
		/// Initializes a new instance of the <see cref="BaseBusinessObjectService"/> class.
		/// </summary>
		protected BaseBusinessObjectService()
		{
		}
		#endregion

		#region Properties
		/// <summary>
		/// Gets the business object the service belongs to; null until Init.
		/// </summary>
		/// <value>The owner.</value>
		public BusinessObject Owner
		{
			get { return _owner; }
		}
		#endregion

		#region Virtual methods
		/// <summary>
		/// Initializes the service for the specified owner.
		/// </summary>
		/// <param name="owner">The owner.</param>
		protected virtual void Init(BusinessObject owner)
		{
			_owner = owner;
		}

		/// <summary>
		/// Runs before the owner is saved.
		/// </summary>
		protected virtual void PreSave()
		{
		}

		/// <summary>
		/// Runs after the owner is saved.
		/// </summary>
		protected virtual void Save()
		{
		}

		/// <summary>
		/// Runs before the owner is deleted.
		/// </summary>
		protected virtual void Delete()
		{
		}

		/// <summary>
		/// Copies the service data to the specified business object.
		/// </summary>
		/// <param name="destObject">The destination object.</param>
		protected virtual void Clone(BusinessObject destObject)
		{
		}

		/// <summary>
		/// Gets a value indicating whether the service holds unsaved changes; a service without data
		/// of its own never does.
		/// </summary>
		protected virtual bool IsChanged
		{
			get { return false; }
		}

		/// <summary>
		/// Accepts the changes.
		/// </summary>
		protected virtual void AcceptChanges()
		{
		}
		#endregion

		#region IBusinessObjectService Members
		void IBusinessObjectService.Init(BusinessObject owner)
		{
			Init(owner);
		}

		void IBusinessObjectService.PreSave()
		{
			PreSave();
		}

		void IBusinessObjectService.Save()
		{
			Save();
		}

		void IBusinessObjectService.Delete()
		{
			Delete();
		}

		void IBusinessObjectService.Clone(BusinessObject destObject)
		{
			Clone(destObject);
		}
		#endregion

		#region IChangeTracking Members
		bool IChangeTracking.IsChanged
		{
			get { return IsChanged; }
		}

		void IChangeTracking.AcceptChanges()
		{
			AcceptChanges();
		}
		#endregion

		#region IDisposable Members
		/// <summary>
		/// Releases the resources of the service; a service without resources does nothing.
		/// </summary>
		public virtual void Dispose()
		{
		}
		#endregion
	}
}
