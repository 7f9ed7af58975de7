/*
 * Property binder for multi-reference fields. After a load it wraps the property in a
 * MultiReferenceObject. Before a save it either resets the stored references when the value is
 * null or syncs the attached MultiReferenceObject. PreLoad, PostLoad, PreSave and InitTableConfig
 * forward to protected virtual hooks, so subclasses can override them; PostSave and Delete do
 * nothing.
 */
using Mediachase.Velbero.Data.Meta.Management;
using Mediachase.Velbero.Data.Sql;
using Mediachase.Velbero.Data.Sql.Management;

namespace Mediachase.Velbero.Data.Meta
{
	public class MultiReferenceMetaObjectPropertyBinder : IMetaObjectPropertyBinder
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="MultiReferenceMetaObjectPropertyBinder"/> class.
		/// </summary>
		public MultiReferenceMetaObjectPropertyBinder()
		{
		}

		protected virtual void OnInitTableConfig(TableConfig config, MetaField field)
		{

		}

		protected virtual void OnPreLoad(MetaObject metaObject, MetaObjectProperty property, CustomTableRow rowSource)
		{

		}

		protected virtual void OnPostLoad(MetaObject metaObject, MetaObjectProperty property)
		{
			// Every loaded property gets a new MultiReferenceObject that points back to that
			// property.
			property.SetInnerValue(new MultiReferenceObject(property));
		}

		protected virtual void OnPreSave(MetaObject metaObject, MetaObjectProperty property, CustomTableRow rowSource)
		{
			if (property.Value == null)
			{
				MultiReferenceObject.Reset(property);
			}
			else
			{
				// A non-null value must be a MultiReferenceObject, or the cast throws
				// InvalidCastException.
				MultiReferenceObject references = (MultiReferenceObject)property.Value;
				// An object created without an owner is bound to this property before Sync runs.
				if (references.OwnerProperty == null)
					references.OwnerProperty = property;

				references.Sync();
			}
		}
		#region IMetaObjectPropertyBinder Members

		void IMetaObjectPropertyBinder.PreLoad(MetaObject metaObject, MetaObjectProperty property, CustomTableRow rowSource)
		{
			OnPreLoad(metaObject, property, rowSource);
		}

		void IMetaObjectPropertyBinder.PostLoad(MetaObject metaObject, MetaObjectProperty property)
		{
			OnPostLoad(metaObject, property);
		}

		void IMetaObjectPropertyBinder.PreSave(MetaObject metaObject, MetaObjectProperty property, CustomTableRow rowSource)
		{
			OnPreSave(metaObject, property, rowSource);
		}

		void IMetaObjectPropertyBinder.PostSave(MetaObject metaObject, MetaObjectProperty property)
		{
		}

		void IMetaObjectPropertyBinder.Delete(MetaObject metaObject, MetaObjectProperty property, CustomTableRow rowSource)
		{
		}

		void IMetaObjectPropertyBinder.InitTableConfig(TableConfig config, MetaField field)
		{
			OnInitTableConfig(config, field);
		}
		#endregion
	}
}
