/*
 * Installs and removes object security, under the service name McSecurity, for a meta class.
 * Install runs in one meta model edit scope. It builds a rights table linked to the shared base
 * rights table, a global ACL class, the role class if it is missing, and an exception ACL bridge
 * between the secured class and principals. It then registers the inheritable base rights, adds a
 * delete trigger and writes one default global ACL row. Uninstall removes most of this in a single
 * scope, and Register initializes Security.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics;
using Mediachase.Velbero.Data.Meta;
using Mediachase.Velbero.Data.Meta.Management;
using Mediachase.Velbero.Data.Sql.Management;
using Mediachase.Velbero.Data.Sql;
using System.Data;

namespace Mediachase.Velbero.Data.Services
{
	public class SecurityServiceInstaller : IBusinessObjectServiceInstaller
	{
		/// <summary>
		/// Writes a trace line once, when the type is first used.
		/// </summary>
		static SecurityServiceInstaller()
		{
			Trace.WriteLine("SecurityServiceInstaller");
		}

		#region IBusinessObjectServiceInstaller Members

		public string Name
		{
			get { return "McSecurity"; }
		}

		public string Description
		{
			get { return "Mediachase Object Security"; }
		}

		public void Register()
		{
			Security.Init();
		}

		public bool CanInstall(MetaClass MetaClass)
		{
			return true;
		}

		public void Install(Velbero.Data.Meta.Management.MetaClass metaClass)
        {
            if (metaClass == null)
                throw new ArgumentNullException("metaClass");
            // The literal is the same as Name.
            if (BusinessObjectServiceManager.IsServiceInstalled(metaClass, "McSecurity"))
                throw new ArgumentException("Security is already installed.", "metaClass");

            MetaClassManager mcm = DataContext.Current.MetaModel;
            using (MetaClassManagerEditScope scope = mcm.BeginEdit())
            {
                // Create right table
                Column[] ca = new[] { 
					Column.CreatePrimaryKey("RightId"),
					Column.CreateUniqueIdentifier("BaseRightUid", true),
					new Column("RightName", SqlDbType.NVarChar, false, 50, String.Empty),
					new Column("FriendlyName", SqlDbType.NVarChar, false, 50, String.Empty)
				};
                Table tbl;

                // For a class named Task, this creates table cls_Task_Rights with key RightId, a
                // BaseRightUid column and two 50-character name columns. Its stored procedure
                // script runs right after creation.
                tbl = SqlContext.Current.Database.CreateTable(String.Format("cls_{0}{1}", metaClass.Name, "_Rights"), ca);
                Database.ExecuteTableSPCreateScript(tbl);

                // create relation with base rights
                SqlContext.Current.Database.CreateRelation(SqlContext.Current.Database.Tables["mcweb_BaseRights"], tbl, "BaseRightUid");

                // The global ACL class, for example Task_GlobalACL stored in cls_Task_GlobalACL,
                // gets a Title text field of up to 100 characters that serves as its title, plus a
                // reference to Principal.
                MetaClass mc = mcm.CreateMetaClass(String.Format("{0}{1}", metaClass.Name, "_GlobalACL"), "Mediachase security system class", "Mediachase security system class", String.Format("cls_{0}{1}", metaClass.Name, "_GlobalACL"));
                AttributeCollection attr = new AttributeCollection();
                attr.Add("MaxLength", 100);
                mc.CreateMetaField("Title", "Title", "Text", false, "''", attr);
                mc.TitleFieldName = "Title";
                mc.CreateReference("Principal", "Principal", "Principal", false);

				// install roles
				if (!RoleManager.IsInstalled(metaClass))
					RoleManager.Install(metaClass);

                // The exception ACL bridge class links objects of the secured class, under the
                // name Object, to principals, under the name Principal.
                MetaClass ebmc = mcm.CreateBridgeMetaClass(String.Format("{0}{1}", metaClass.Name, "_ExceptionACL"), "Mediachase security system class", "Mediachase security system class", String.Format("cls_{0}{1}", metaClass.Name, "_ExceptionACL"), metaClass.Name, "Object", "Object", true, false, "Principal", "Principal", "Principal", true, false);

                // Get rights
                Table tblRights = SqlContext.Current.Database.Tables["mcweb_BaseRights"];
                // Only base rights with IsInheritable equal to 1 are registered on the class.
                CustomTableRow[] baseRights = CustomTableRow.List(tblRights, FilterElement.EqualElement("IsInheritable", 1));


                for (int i = 0; i < baseRights.Length; i++)
                {
                    CustomTableRow ctr = baseRights[i];
                    // The last argument is true only for the final right: with three rights, the
                    // calls pass false, false, true. An empty list registers nothing.
                    Security.InternalRegisterRight(
                        metaClass,
                        (string)ctr["BaseRightName"],
                        (string)ctr["FriendlyName"],
                        (Guid)ctr["BaseRightUid"],
                        i == (baseRights.Length - 1));
                }

                // extended base meta class
                using (MetaFieldBuilder builder = new MetaFieldBuilder(ebmc))
                {
                    // The exception ACL bridge class gains a ContainerName text field and a
                    // ContainerObjectId integer field.
                    builder.CreateText("ContainerName", "ContainerName", true, 50, false);
                    builder.CreateInteger("ContainerObjectId", "ContainerObjectId", true, 0);
                    builder.SaveChanges();
                }


                // Install delete trigger
                StringBuilder sbVT = new StringBuilder(1024);
                // In each format string, {0} is a line break and {1} is the class name. For Task,
                // this builds an INSTEAD OF DELETE trigger, cls_Task_Delete, on cls_Task. It
                // returns at once when no rows are affected. Otherwise it deletes the
                // cls_Task_ExceptionACL rows whose ObjectId is among the deleted TaskId values,
                // then the cls_Task rows themselves, because an INSTEAD OF trigger replaces the
                // original delete.
                sbVT.AppendFormat("CREATE TRIGGER [dbo].[cls_{1}_Delete] ON [dbo].[cls_{1}] {0}", Environment.NewLine, metaClass.Name);
                sbVT.AppendFormat("INSTEAD OF DELETE{0}", Environment.NewLine);
                sbVT.AppendFormat("AS{0}", Environment.NewLine);
                sbVT.AppendFormat("DECLARE @rows int{0}", Environment.NewLine);
                sbVT.AppendFormat("SET @rows = @@ROWCOUNT{0}", Environment.NewLine);
                sbVT.AppendFormat("IF @rows = 0{0}", Environment.NewLine);
                sbVT.AppendFormat("	RETURN{0}", Environment.NewLine);
                sbVT.AppendFormat("DELETE FROM [dbo].cls_{1}_ExceptionACL {0}", Environment.NewLine, metaClass.Name);
                sbVT.AppendFormat("	WHERE ObjectId IN (SELECT {1}Id FROM Deleted){0}", Environment.NewLine, metaClass.Name);
                sbVT.AppendFormat("DELETE FROM [dbo].cls_{1}{0}", Environment.NewLine, metaClass.Name);
                sbVT.AppendFormat("	WHERE {1}Id IN (SELECT {1}Id FROM Deleted){0}", Environment.NewLine, metaClass.Name);
                sbVT.AppendFormat("RETURN{0}", Environment.NewLine);
                SqlHelper.ExecuteScript(SqlContext.Current, sbVT.ToString());

                // Writes one default global ACL row: PrincipalId 1, an empty title, and each
                // registered right set to 2. The row is saved before scope.SaveChanges commits the
                // edit.
                MetaObject acl = new MetaObject(mc);
                acl.Properties["PrincipalId"].Value = 1;
                acl.Properties["Title"].Value = String.Empty;
                foreach (string right in Security.GetRegisteredRights(metaClass))
                {
                    acl.Properties[right].Value = 2;
                }
                acl.Save();
                scope.SaveChanges();
            }
        }

        public void Uninstall(Velbero.Data.Meta.Management.MetaClass metaClass)
        {
            if (metaClass == null)
                throw new ArgumentNullException("metaClass");

            using (MetaClassManagerEditScope scope = DataContext.Current.MetaModel.BeginEdit())
            {
                // 1. Detach reference to GlobalAcl
                foreach (MetaField mf in metaClass.GetReferences())
                {
                    // Removes the McSecurity attribute from each reference field of the class.
                    if (mf.Attributes.ContainsKey("McSecurity"))
                        mf.Attributes.Remove("McSecurity");
                }

                // detach references from role aggregates
                foreach (MetaField mf in metaClass.FindReferencesTo())
                {
                    // Reference fields in other classes that point here, and that had object roles
                    // added from them, have those roles removed.
                    if (Security.AreObjectRolesAddedFromRefernce(mf))
                        Security.RemoveObjectRolesFromReference(mf);
                }

                // drop VT trigger
                StringBuilder sbVT = new StringBuilder(255);

                // For Task, this drops the cls_Task_Delete trigger created by Install.
                sbVT.AppendFormat("DROP TRIGGER [dbo].[cls_{1}_Delete]", Environment.NewLine, metaClass.Name);
                SqlHelper.ExecuteScript(SqlContext.Current, sbVT.ToString());

                // drop ACL view
                StringBuilder sbACLView = new StringBuilder(1024);
                // The ACL and ACL_Full views are dropped only if they exist as views, so a class
                // without them does not make the script fail.
                sbACLView.AppendFormat("if exists (select * from dbo.sysobjects where id = object_id(N'[dbo].[cls_{0}_ACL]') and ", metaClass.Name );
                sbACLView.AppendFormat("OBJECTPROPERTY(id, N'IsView') = 1){0}", Environment.NewLine);
                sbACLView.AppendFormat("drop view [dbo].[cls_{1}_ACL]{0}", Environment.NewLine, metaClass.Name);
                SqlHelper.ExecuteScript(SqlContext.Current, sbACLView.ToString());

                StringBuilder sbACLFullView = new StringBuilder(1024);
                sbACLFullView.AppendFormat("if exists (select * from dbo.sysobjects where id = object_id(N'[dbo].[cls_{0}_ACL_Full]') and ", metaClass.Name);
                sbACLFullView.AppendFormat("OBJECTPROPERTY(id, N'IsView') = 1){0}", Environment.NewLine);
                sbACLFullView.AppendFormat("drop view [dbo].[cls_{1}_ACL_Full]{0}", Environment.NewLine, metaClass.Name);
                SqlHelper.ExecuteScript(SqlContext.Current, sbACLFullView.ToString());


                // deleting exception meta class
                DataContext.Current.MetaModel.DeleteMetaClass(String.Format("{0}{1}", metaClass.Name, "_ExceptionACL"));

                // deleting right MetaField from Role
                MetaClass roleGlobalClass = DataContext.Current.GetMetaClass(String.Format("{0}{1}", metaClass.Name, "_Role"));
                // Walks backwards so that deleting a field does not shift fields not yet checked.
                // Every field of the _Role class whose type is RightValue is removed.
                for (int i = roleGlobalClass.Fields.Count - 1; i >= 0; --i)
                {
                    MetaField mf = roleGlobalClass.Fields[i];
                    if (mf.GetMetaType().Name == "RightValue")
                    {
                        roleGlobalClass.DeleteMetaField(mf);
                    }
                }

                // deleting global meta class
                DataContext.Current.MetaModel.DeleteMetaClass(String.Format("{0}{1}", metaClass.Name, "_GlobalACL"));

                // drop right table
                Table t = SqlContext.Current.Database.Tables[String.Format("cls_{0}{1}", metaClass.Name, "_Rights")];
                // The rights table's stored procedures are cleaned and its relations dropped
                // before the table itself is dropped.
                Database.ExecuteTableSPCleanScript(t);
                // Delete relations
                foreach (Relationship rel in t.GetRelationships())
                {
                    SqlContext.Current.Database.DropRelation(rel);
                }

                SqlContext.Current.Database.DropTable(t);

                scope.SaveChanges();
            }
        }

        #endregion
    }
}
