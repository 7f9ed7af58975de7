using Mediachase.Velbero.Data.Meta.Management;
using Mediachase.Velbero.Data.Sql;

namespace Mediachase.Velbero.Data.Meta
{
	/// <summary>
	/// Represents the interface of <see cref="MetaObject"/> factory that is able to create instances of <see cref="MetaObject"/>.
	/// </summary>
	/// <seealso cref="MetaObject"/>
	public interface IMetaObjectFactory
	{
		/// <summary>
		/// Determines whether this factory can create a <see cref="MetaObject"/> for the specified <see cref="MetaClass"/> object.
		/// </summary>
		/// <param name="metaClass">The meta class.</param>
		/// <returns>
		/// 	<c>true</c> if can create; otherwise, <c>false</c>.
		/// </returns>
		bool CanCreate(MetaClass metaClass);

		/// <summary>
		/// Creates instance of MetaObject for the specified MetaClass object.
		/// </summary>
		/// <param name="metaClass">The meta class.</param>
		MetaObject CreateInstance(MetaClass metaClass);

		/// <summary>
		/// Creates the instance.
		/// </summary>
		/// <param name="metaClass">The meta class.</param>
		/// <param name="primaryKeyId">The primary key id.</param>
		MetaObject CreateInstance(MetaClass metaClass, int primaryKeyId);

		/// <summary>
		/// Creates the instance.
		/// </summary>
		/// <param name="metaClass">The meta class.</param>
		/// <param name="row">The row.</param>
		MetaObject CreateInstance(MetaClass metaClass, CustomTableRow row);

	}
}
