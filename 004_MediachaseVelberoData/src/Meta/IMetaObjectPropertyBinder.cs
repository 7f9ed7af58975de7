using Mediachase.Velbero.Data.Meta.Management;
using Mediachase.Velbero.Data.Sql;
using Mediachase.Velbero.Data.Sql.Management;

namespace Mediachase.Velbero.Data.Meta
{
	/// <summary>
	/// Implements a binder of a system field values to <see cref="MetaObject"/> objects.
	/// </summary>
	public interface IMetaObjectPropertyBinder
	{
		/// <summary>
		/// Occurs before Load all MetaObject data.
		/// </summary>
		/// <param name="metaObject">The meta object.</param>
		/// <param name="property">The property.</param>
		/// <param name="rowSource">The row source.</param>
		void PreLoad(MetaObject metaObject, MetaObjectProperty property, CustomTableRow rowSource);

		/// <summary>
		/// Occurs after Load all MetaObject data.
		/// </summary>
		/// <param name="metaObject">The meta object.</param>
		/// <param name="property">The property.</param>
		void PostLoad(MetaObject metaObject, MetaObjectProperty property);

		/// <summary>
		/// Occurs before Save all MetaObject data.
		/// </summary>
		/// <param name="metaObject">The meta object.</param>
		/// <param name="property">The property.</param>
		/// <param name="rowSource">The row source.</param>
		void PreSave(MetaObject metaObject, MetaObjectProperty property, CustomTableRow rowSource);

		/// <summary>
		/// Occurs after Save all MetaObject data.
		/// </summary>
		/// <param name="metaObject">The meta object.</param>
		/// <param name="property">The property.</param>
		void PostSave(MetaObject metaObject, MetaObjectProperty property);

		/// <summary>
		/// Occurs when Delete all subobjects data.
		/// </summary>
		/// <param name="metaObject">The meta object.</param>
		/// <param name="property">The property.</param>
		/// <param name="rowSource">The row source.</param>
		void Delete(MetaObject metaObject, MetaObjectProperty property, CustomTableRow rowSource);

		/// <summary>
		/// Inits the table config.
		/// </summary>
		/// <param name="config">The config.</param>
		/// <param name="field">The field.</param>
		void InitTableConfig(TableConfig config, MetaField field);
	}
}
