/*
 * Declares the provider contract. It covers reading the meta model: field types, class names,
 * single classes and the views of a class. It also covers the Lock, Unlock and ResetLock steps
 * that surround changes to the stored model.
 */
using System.Configuration.Provider;
using System.Web.Configuration;

using Mediachase.Velbero.Data.Meta.Configuration;

namespace Mediachase.Velbero.Data.Meta.Management
{
	/// <summary>
	/// Base class for providers that load and lock the meta model storage.
	/// </summary>
	public abstract class MetaModelStorageProvider : ProviderBase
	{
		public MetaModelStorageProvider()
		{
		}

		#region Abstract
		public abstract MetaFieldType[] GetMetaFieldTypes();
		public abstract string[] GetMetaClassNames();
		public abstract MetaClass GetMetaClass(string metaClassName);
		public abstract MetaView[] GetMetaViews(string metaClassName);

		public abstract void Lock();
		public abstract void Unlock(object[] updatedObjects);

		public abstract void ResetLock();
		#endregion
	}
}
