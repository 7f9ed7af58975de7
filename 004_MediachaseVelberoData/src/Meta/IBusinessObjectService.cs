using System;
using Mediachase.Velbero.Data.Meta.Management;

namespace Mediachase.Velbero.Data.Meta
{
	/// <summary>
	/// Represents the business object service.
	/// </summary>
	public interface IBusinessObjectService : IDisposable, IChangeTracking
	{
		/// <summary>
		/// Initializes the specified service owner.
		/// </summary>
		/// <param name="owner">The service owner.</param>
		void Init(BusinessObject owner);

		/// <summary>
		/// Performs operations on the business object before saving (e.g. setting modified date)
		/// </summary>
		void PreSave();

		/// <summary>
		/// Saves changes of the owner business object.
		/// </summary>
		void Save();

		/// <summary>
		/// Deletes the business object.
		/// </summary>
		void Delete();

		/// <summary>
		/// Clones the business object.
		/// </summary>
		/// <param name="destObject">The dest object.</param>
		void Clone(BusinessObject destObject);
	}
}
