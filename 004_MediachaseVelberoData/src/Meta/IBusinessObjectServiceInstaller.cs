using Mediachase.Velbero.Data.Meta.Management;

namespace Mediachase.Velbero.Data.Meta
{
	/// <summary>
	/// Represents an interface of an installer for <see cref="IBusinessObjectService"/>s that automatically create meta fields and etc.
	/// </summary>
	public interface IBusinessObjectServiceInstaller
	{
		/// <summary>
		/// Gets the name.
		/// </summary>
		/// <value>The name.</value>
		string Name { get;}

		/// <summary>
		/// Gets the description.
		/// </summary>
		/// <value>The description.</value>
		string Description { get;}

		/// <summary>
		/// Registers this instance.
		/// </summary>
		void Register();

		/// <summary>
		/// Determines whether this instance can be installed.
		/// </summary>
		/// <param name="metaClass">Service owner meta class.</param>
		/// <returns>
		/// 	<c>true</c> if this instance can install; otherwise, <c>false</c>.
		/// </returns>
		bool CanInstall(MetaClass metaClass);

		/// <summary>
		/// Installs the specified meta class.
		/// </summary>
		/// <param name="metaClass">The meta class.</param>
		void Install(MetaClass metaClass);

		/// <summary>
		/// Uninstalls the specified meta class.
		/// </summary>
		/// <param name="metaClass">The meta class.</param>
		void Uninstall(MetaClass metaClass);
	}
}
