/*
 * Keeps a role's stored principal rows in step with a multi-value role property of a meta object.
 * All the work happens in PostSave, after the owning object is stored. It loads the principals
 * already stored for the object and role, deletes those not in the new value, adds the missing
 * ones, saves the result and puts the reconciled collection back into the property. The other
 * hooks are empty virtual methods that the explicit interface members forward to, so a subclass
 * can override them.
 */
#region Using directives
using System;
using System.Collections.Generic;
using System.Xml.XPath;
using Mediachase.Velbero.Data;
using Mediachase.Velbero.Data.Meta;
using Mediachase.Velbero.Data.Meta.Management;
using Mediachase.Velbero.Data.Sql.Management;
using Mediachase.Velbero.Data.Sql;

#endregion

namespace Mediachase.Velbero.Data.Services
{
	public class RoleMultiValueMetaObjectPropertyBinder : IMetaObjectPropertyBinder
	{
		#region ctor
		public RoleMultiValueMetaObjectPropertyBinder()
		{
		}
		#endregion

		#region IMetaObjectPropertyBinder Members
		protected virtual void PreLoad(MetaObject metaObject, MetaObjectProperty property, CustomTableRow rowSource)
		{
		}

		protected virtual void PostLoad(MetaObject metaObject, MetaObjectProperty property)
		{
		}

		/// <summary>
		/// An object with no primary key gets an empty collection without a query. Otherwise the
		/// stored principals for this object type, role id and object id are loaded.
		/// </summary>
		static RolePrincipalCollection LoadRolePrincipals(MetaObject metaObject, Role role)
		{
			RolePrincipalCollection col = new RolePrincipalCollection(metaObject, role);
			if (metaObject.PrimaryKeyId != null)
			{
			    RolePrincipal[] rps = RoleManager.GetRolePrincipalItems(metaObject.GetMetaType(), role.PrimaryKeyId.Value, metaObject.PrimaryKeyId.Value);
				col.AddRange(rps);
			}
			return col;
		}

		protected virtual void PreSave(MetaObject metaObject, MetaObjectProperty property, CustomTableRow rowSource)
		{
		}

		protected virtual void PostSave(MetaObject metaObject, MetaObjectProperty property)
		{
			MetaField field = property.GetMetaType();
			
			Role role;
			RolePrincipalCollection col;
			RolePrincipal rp;
			// A null value clears the role: every stored principal is deleted, and the property is
			// left holding an empty collection rather than null.
			if (property.Value == null)
			{
				role = RoleManager.GetObjectRole(metaObject.GetMetaType(), property.GetMetaType().Name);
				col = LoadRolePrincipals(metaObject, role);

				foreach (RolePrincipal p in col)
				{
					rp = p;
					rp.InnerDelete();
				}
				col.Clear();
				property.Value = col;
			}
			else if (property.Value is RolePrincipalCollection)
			{
				RolePrincipalCollection c = (RolePrincipalCollection)property.Value;
				// The role comes from the collection itself, not from the field name as in the
				// other branches.
				role = c.Role;
				col = LoadRolePrincipals(metaObject, role);

				// Walks backwards so that RemoveAt does not shift items that have not been visited
				// yet.
				for (int i = col.Count - 1; i >= 0; --i)
				{
					rp = col[i];
					if (!c.ContainsPrincipal(rp.PrincipalId.Value))
					{
						col.RemoveAt(i);
						rp.InnerDelete();
					}
				}

				foreach (RolePrincipal p in c)
				{
					rp = p;
					if (!col.ContainsPrincipal(rp.PrincipalId.Value))
					{
						col.AddPrincipal(rp.PrincipalId.Value);
					}
				}

				// Every principal left in the collection is saved, whether kept or newly added.
				foreach (RolePrincipal p in col)
				{
					rp = p;
					rp.InnerSave();
				}
				property.Value = col;
			}
			else if (property.Value is int[])
			{
				// An int[] holds principal ids. For example, with stored principals 3 and 5 and a
				// value of {5, 7}, 3 is removed and deleted, 7 is added, and then 5 and 7 are each
				// saved.
				List<int> c = new List<int>((int[])property.Value);
				role = RoleManager.GetObjectRole(metaObject.GetMetaType(), property.GetMetaType().Name);
				col = LoadRolePrincipals(metaObject, role);

				for (int i = col.Count - 1; i >= 0; --i)
				{
					rp = col[i];
					if (!c.Contains(rp.PrincipalId.Value))
					{
						col.RemoveAt(i);
						rp.InnerDelete();
					}
				}

				foreach (int i in c)
				{
					if (!col.ContainsPrincipal(i))
					{
						col.AddPrincipal(i);
					}
				}

				foreach (RolePrincipal p in col)
				{
					rp = p;
					rp.InnerSave();
				}
				property.Value = col;
			}
			else if (property.Value is RolePrincipal)
			{
				throw new NotSupportedException();
			}
			else
			{
				throw new NotSupportedException();
			}
		}

		protected virtual void Delete(MetaObject metaObject, MetaObjectProperty property, CustomTableRow rowSource)
		{
		}

		protected virtual void InitTableConfig(TableConfig config, MetaField field)
		{
		}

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
