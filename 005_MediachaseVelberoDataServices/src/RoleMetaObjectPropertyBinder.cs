/*
 * Binds a role field of a meta object to a RolePrincipal record. On load, PreLoad reads the joined
 * sub-row named after the field and stores either a RolePrincipal or null as the property's inner
 * value. After a save, PostSave compares the property's current and original values and deletes,
 * updates, saves or creates RolePrincipal rows to match. InitTableConfig registers the sub-table
 * join that supplies that sub-row, keyed by field name and limited to the field's role. The
 * explicit interface members only forward to the protected virtual methods, so subclasses override
 * those; PreSave, PostLoad and Delete do nothing here.
 */
using System;

using Mediachase.Velbero.Data.Meta;
using Mediachase.Velbero.Data.Sql;
using Mediachase.Velbero.Data.Meta.Management;
using Mediachase.Velbero.Data.Sql.Management;

namespace Mediachase.Velbero.Data.Services
{
	public class RoleMetaObjectPropertyBinder : IMetaObjectPropertyBinder
	{
		#region IMetaObjectPropertyBinder implementation
		/// <summary>
		/// Loads the specified property.
		/// </summary>
		/// <param name="metaObject">The meta object.</param>
		/// <param name="property">The property.</param>
		/// <param name="rowSource">The row source.</param>
		protected virtual void PreLoad(MetaObject metaObject, MetaObjectProperty property, CustomTableRow rowSource)    
		{
			string className = property.GetMetaType().Name;
			// The key is the field name, matching the SubTableConfig key registered in
			// InitTableConfig, so the joined RolePrincipal columns are found under it.
			CustomTableRow subRow = rowSource.Extract(className);
			// No primary key means no RolePrincipal row was joined for this role.
			if (subRow.PrimaryKeyId.HasValue)
			{
				RolePrincipal obj = MetaObjectActivator.CreateInstance<RolePrincipal>(property.GetMetaType().Owner, subRow);
				// For: protected void CheckSavePermissions(string name)
				obj.AssignedWithService = true;
				property.SetInnerValue(obj);
			}
			else
			{
				property.SetInnerValue(null);
			}
		}

		protected virtual void PostLoad(MetaObject metaObject, MetaObjectProperty property)
		{ }

		/// <summary>
		/// Saves the specified property.
		/// </summary>
		/// <param name="metaObject">The meta object.</param>
		/// <param name="property">The property.</param>
		/// <param name="rowSource">The row source.</param>
		protected virtual void PreSave(MetaObject metaObject, MetaObjectProperty property, CustomTableRow rowSource)    
		{
		}

		/// <summary>
		/// The role name equals the field name, so a RolePrincipal from another role throws
		/// ArgumentException before any delete or save.
		/// </summary>
		private static void CheckRolePrincipal(MetaField field, RolePrincipal objRolePrincipal )
		{
			if (objRolePrincipal.Role != field.Name)
				throw new ArgumentException("Wrong RolePrincipal object");
		}

		protected virtual void PostSave(MetaObject metaObject, MetaObjectProperty property)
		{
			MetaField propertyMetaField = property.GetMetaType();

			// A null value clears the assignment by deleting the original RolePrincipal, if there
			// was one.
			if (property.Value == null)
			{
				// Null
				if (property.OriginalValue is RolePrincipal)
				{
					RolePrincipal obj = property.OriginalValue as RolePrincipal;
					CheckRolePrincipal(propertyMetaField, obj);
					obj.InnerDelete();
				}
			}
			else if (property.Value is RolePrincipal)
			{
				// Value
				if (property.OriginalValue is RolePrincipal && !object.ReferenceEquals(property.OriginalValue, property.Value))
				{
					// A different RolePrincipal replaced the original, so the old row is deleted
					// before the new one is saved; when both are the same object only the save
					// runs.
					RolePrincipal objOriginalValue = property.OriginalValue as RolePrincipal;
					CheckRolePrincipal(propertyMetaField, objOriginalValue);
					objOriginalValue.InnerDelete();
				}
				// Save RolePrincipal object
				RolePrincipal newObj = (RolePrincipal)property.Value;
				CheckRolePrincipal(propertyMetaField, newObj);
				newObj.InnerSave();
			}
			else if (property.Value is int)
			{
				// Integer
				if (property.OriginalValue is RolePrincipal)
				{
					// Update principal of existing RolePrincipal
					RolePrincipal objOriginalValue = property.OriginalValue as RolePrincipal;
					CheckRolePrincipal(propertyMetaField, objOriginalValue);
					// An int value is a principal id, so an existing assignment is reassigned in
					// place rather than deleted and recreated.
					objOriginalValue.PrincipalId = (int)property.Value;
					objOriginalValue.InnerSave();
				}
				else
				{
					// With no prior assignment, a RolePrincipal is built from the field's role,
					// the given principal id and the owner's key, then stored back as the property
					// value.
					Role role = RoleManager.GetObjectRole(propertyMetaField.Owner, propertyMetaField.Name);
					// Create RolePrincipal object and save it
					RolePrincipal objPrincipalId = new RolePrincipal(propertyMetaField.Owner);
					objPrincipalId.RoleId = role.PrimaryKeyId.Value;
					objPrincipalId.PrincipalId = (int)property.Value;
					objPrincipalId.ObjectId = metaObject.PrimaryKeyId.Value;
					// For: protected void CheckSavePermissions(string name)
					objPrincipalId.AssignedWithService = true;
					objPrincipalId.InnerSave();

					// Update Value on MetaObjectProperty
					property.Value = objPrincipalId;
				}
			}
			else
			{
				// Values that are neither null, a RolePrincipal nor an int are rejected.
				throw new NotSupportedException();
			}
		}

		protected virtual void Delete(MetaObject metaObject, MetaObjectProperty property, CustomTableRow rowSource)
		{ }

		protected virtual void InitTableConfig(TableConfig config, MetaField field)
		{
			Role role = RoleManager.GetObjectRole(field.Owner, field.Name);
			string key = field.Name;
			MetaClass metaClass = RolePrincipal.GetAssignedMetaClass(field.Owner);
			// Joins the owner's primary table key column to the ObjectId column of the
			// RolePrincipal table.
			Relationship relationship = new Relationship(
				field.Owner.DataSource.PrimaryTable, string.Empty, SqlContext.Current.Database.Tables[field.Owner.DataSource.PrimaryTable].PrimaryKey.Name,
				metaClass.DataSource.PrimaryTable, string.Empty, "ObjectId", false);
			SubTableConfig stc = new SubTableConfig(key, metaClass.GetTableConfig(), relationship);
            // Limits the join to this field's role, so each role field gets its own sub-row; for a
            // role key of 5 the condition ends in "RoleId = 5".
            stc.AdditionalJoinCondition = "AND [{0}].RoleId = " + role.PrimaryKeyId.Value;
			config.SubConfigs.Add(stc);
		}
		#endregion

		#region IMetaObjectPropertyBinder Members

		void IMetaObjectPropertyBinder.PreLoad(MetaObject metaObject, MetaObjectProperty property, CustomTableRow rowSource)
		{
			PreLoad(metaObject, property, rowSource);
		}

		void IMetaObjectPropertyBinder.PostLoad(MetaObject metaObject, MetaObjectProperty property)
		{
			PostLoad(metaObject, property);
		}

		void IMetaObjectPropertyBinder.PreSave(MetaObject metaObject, MetaObjectProperty property, CustomTableRow rowSource)
		{
			PreSave(metaObject, property, rowSource);
		}

		void IMetaObjectPropertyBinder.PostSave(MetaObject metaObject, MetaObjectProperty property)
		{
			PostSave(metaObject, property);
		}

		void IMetaObjectPropertyBinder.Delete(MetaObject metaObject, MetaObjectProperty property, CustomTableRow rowSource)
		{
			Delete(metaObject, property, rowSource);
		}

		void IMetaObjectPropertyBinder.InitTableConfig(TableConfig config, MetaField field)
		{
			InitTableConfig(config, field);
		}
		#endregion
	}
}
