using System;
using System.Globalization;
using System.Text;
using Mediachase.Velbero.Data.Meta;
using Mediachase.Velbero.Data.Meta.Management;
using Mediachase.Velbero.Data.Sql;

namespace Mediachase.Velbero.Data.Services
{
	/// <summary>
	/// State machine service installer: creates the state and state machine classes of a class
	/// and its references mc_StateMachineId and mc_StateId (with the referenced fields
	/// mc_StateMachine and mc_State, the names); with the security service, the per-state ACL
	/// classes and the read ACL; with the event service, the state changed event.
	/// </summary>
	public class StateMachineServiceInstaller : IBusinessObjectServiceInstaller
	{
		#region .ctor()
		/// <summary>
		/// Initializes a new instance of the <see cref="StateMachineServiceInstaller"/> class.
		/// </summary>
		public StateMachineServiceInstaller()
		{
		}
		#endregion

		#region IBusinessObjectServiceInstaller Members
		string IBusinessObjectServiceInstaller.Name
		{
			get { return StateMachineService.ServiceName; }
		}

		string IBusinessObjectServiceInstaller.Description
		{
			get { return "Mediachase state machine service"; }
		}

		void IBusinessObjectServiceInstaller.Register()
		{
			StateMachineManager.Init();
		}

		bool IBusinessObjectServiceInstaller.CanInstall(MetaClass metaClass)
		{
			if (metaClass == null) throw new ArgumentNullException("metaClass");
			return true;
		}

		void IBusinessObjectServiceInstaller.Install(MetaClass metaClass)
		{
			if (metaClass == null) throw new ArgumentNullException("metaClass");

			MetaClassManager mcm = DataContext.Current.MetaModel;
			using (MetaClassManagerEditScope editScope = mcm.BeginEdit())
			{
				// States: the names are the state names used by the state machines.
				string stateClassName = String.Format(CultureInfo.InvariantCulture, "{0}_State", metaClass.Name);
				MetaClass stateMetaClass = mcm.CreateMetaClass(stateClassName, stateClassName, stateClassName, String.Format(CultureInfo.InvariantCulture, "cls_{0}", stateClassName));
				using (MetaFieldBuilder builder = new MetaFieldBuilder(stateMetaClass))
				{
					builder.CreateText("Name", "Name", false, 100, true);
					stateMetaClass.TitleFieldName = "Name";
					builder.CreateText("FriendlyName", "Friendly Name", false, 255, false);
					builder.SaveChanges();
				}

				// State machines.
				string stateMachineClassName = String.Format(CultureInfo.InvariantCulture, "{0}_StateMachine", metaClass.Name);
				MetaClass stateMachineMetaClass = mcm.CreateMetaClass(stateMachineClassName, stateMachineClassName, stateMachineClassName, String.Format(CultureInfo.InvariantCulture, "cls_{0}", stateMachineClassName));
				using (MetaFieldBuilder builder = new MetaFieldBuilder(stateMachineMetaClass))
				{
					builder.CreateText(StateMachine.NameFieldName, "Name", false, 100, true);
					stateMachineMetaClass.TitleFieldName = StateMachine.NameFieldName;
					builder.CreateLongText(StateMachine.StatesFieldName, "States", true);
					builder.CreateLongText(StateMachine.TransitionsFieldName, "Transitions", true);
					builder.SaveChanges();
				}

				// References of the object: mc_StateMachineId/mc_StateMachine and mc_StateId/mc_State.
				using (MetaFieldBuilder builder = new MetaFieldBuilder(metaClass))
				{
					builder.CreateReference("mc_StateMachine", "State Machine", true, stateMachineClassName, false);
					builder.CreateReference("mc_State", "State", true, stateClassName, false);
					builder.SaveChanges();
				}

				if (BusinessObjectServiceManager.IsServiceInstalled(metaClass, "McSecurity"))
					InstallSecurityServiceAddon(metaClass);

				if (BusinessObjectServiceManager.IsServiceInstalled(metaClass, "McEventService"))
					InstallEventServiceAddon(metaClass);

				editScope.SaveChanges();
			}
		}

		void IBusinessObjectServiceInstaller.Uninstall(MetaClass metaClass)
		{
			if (metaClass == null) throw new ArgumentNullException("metaClass");

			MetaClassManager mcm = DataContext.Current.MetaModel;
			using (MetaClassManagerEditScope editScope = mcm.BeginEdit())
			{
				if (BusinessObjectServiceManager.IsServiceInstalled(metaClass, "McSecurity"))
					UninstallSecurityServiceAddon(metaClass);

				if (BusinessObjectServiceManager.IsServiceInstalled(metaClass, "McEventService"))
					UninstallEventServiceAddon(metaClass);

				// Deleting a class deletes the references to it, mc_StateMachineId and mc_StateId.
				mcm.DeleteMetaClass(String.Format(CultureInfo.InvariantCulture, "{0}_StateMachine", metaClass.Name));
				mcm.DeleteMetaClass(String.Format(CultureInfo.InvariantCulture, "{0}_State", metaClass.Name));

				editScope.SaveChanges();
			}
		}
		#endregion

		#region Addons
		/// <summary>
		/// Creates the classes that hold the rights of the global ACL entries and of the roles per
		/// state machine and state: one right field for each registered right of the class. The
		/// full ACL view then takes the states, whichever service was installed first, and the
		/// read ACL that the read filter reads is created and filled from it.
		/// </summary>
		internal static void InstallSecurityServiceAddon(MetaClass metaClass)
		{
			MetaClassManager mcm = DataContext.Current.MetaModel;
			using (MetaClassManagerEditScope editScope = mcm.BeginEdit())
			{
				string[] rights = Security.GetRegisteredRights(metaClass);

				CreateAclStateMetaClass(mcm, metaClass, StateMachineUtil.GlobalACLStatePostfix, "GlobalACL", String.Format(CultureInfo.InvariantCulture, "{0}{1}", metaClass.Name, Security.GlobalACLPostfix), rights);
				CreateAclStateMetaClass(mcm, metaClass, StateMachineUtil.ObjectRoleStatePostfix, "Role", String.Format(CultureInfo.InvariantCulture, "{0}{1}", metaClass.Name, Security.ObjectRolePostfix), rights);

				Security.CreateFullAclSqlView(metaClass);
				SqlHelper.ExecuteScript(SqlContext.Current, GetReadAclScript(metaClass, true));
				StateMachineManager.RecalculateReadAcl(metaClass);

				editScope.SaveChanges();
			}
		}

		/// <summary>
		/// Creates "{class}{postfix}" with references to the ACL owner class, the state machine and
		/// the state, and a right field per right.
		/// </summary>
		private static void CreateAclStateMetaClass(MetaClassManager mcm, MetaClass metaClass, string postfix, string ownerReferenceName, string ownerClassName, string[] rights)
		{
			string className = String.Format(CultureInfo.InvariantCulture, "{0}{1}", metaClass.Name, postfix);
			MetaClass aclStateMetaClass = mcm.CreateMetaClass(className, "Mediachase security system class", "Mediachase security system class", String.Format(CultureInfo.InvariantCulture, "cls_{0}", className));

			using (MetaFieldBuilder builder = new MetaFieldBuilder(aclStateMetaClass))
			{
				builder.CreateReference(ownerReferenceName, ownerReferenceName, false, ownerClassName, true);
				builder.CreateReference("StateMachine", "StateMachine", false, StateMachineManager.GetStateMachineMetaClass(metaClass).Name, true);
				builder.CreateReference("State", "State", false, StateMachineManager.GetStateMetaClass(metaClass).Name, true);
				builder.SaveChanges();
			}

			foreach (string right in rights)
				aclStateMetaClass.CreateMetaField(right, right, "RightValue", false, "1", null);
		}

		/// <summary>
		/// Deletes the read ACL and the per-state ACL classes; the full ACL view goes back to the
		/// rights without states.
		/// </summary>
		internal static void UninstallSecurityServiceAddon(MetaClass metaClass)
		{
			MetaClassManager mcm = DataContext.Current.MetaModel;
			using (MetaClassManagerEditScope editScope = mcm.BeginEdit())
			{
				SqlHelper.ExecuteScript(SqlContext.Current, GetReadAclScript(metaClass, false));
				mcm.DeleteMetaClass(String.Format(CultureInfo.InvariantCulture, "{0}{1}", metaClass.Name, StateMachineUtil.GlobalACLStatePostfix));
				mcm.DeleteMetaClass(String.Format(CultureInfo.InvariantCulture, "{0}{1}", metaClass.Name, StateMachineUtil.ObjectRoleStatePostfix));
				Security.CreateFullAclSqlView(metaClass);

				editScope.SaveChanges();
			}
		}

		/// <summary>
		/// The script that drops the read ACL of the class, cls_{class}_ReadACL, and its procedure
		/// mc_cls_{class}_RecalculateReadACL (where they exist) and, with create, makes them anew.
		/// The procedure refills the table from the effective rights, cls_{class}_ACL_Full: one row
		/// per object and principal with the highest Read value (Forbid 3 over Allow 2 over None 1).
		/// </summary>
		private static string GetReadAclScript(MetaClass metaClass, bool create)
		{
			StringBuilder sb = new StringBuilder(1024);
			sb.AppendFormat("if exists (select * from dbo.sysobjects where id = object_id(N'[dbo].[mc_cls_{0}_RecalculateReadACL]') and ", metaClass.Name);
			sb.AppendFormat("OBJECTPROPERTY(id, N'IsProcedure') = 1){0}", Environment.NewLine);
			sb.AppendFormat("drop procedure [dbo].[mc_cls_{1}_RecalculateReadACL]{0}", Environment.NewLine, metaClass.Name);
			sb.AppendFormat("if exists (select * from dbo.sysobjects where id = object_id(N'[dbo].[cls_{0}_ReadACL]') and ", metaClass.Name);
			sb.AppendFormat("OBJECTPROPERTY(id, N'IsUserTable') = 1){0}", Environment.NewLine);
			sb.AppendFormat("drop table [dbo].[cls_{1}_ReadACL]{0}", Environment.NewLine, metaClass.Name);
			sb.AppendFormat("GO{0}", Environment.NewLine);

			if (create)
			{
				sb.AppendFormat("CREATE TABLE [dbo].[cls_{1}_ReadACL] ({0}", Environment.NewLine, metaClass.Name);
				sb.AppendFormat("	[ObjectId] int NOT NULL,{0}", Environment.NewLine);
				sb.AppendFormat("	[PrincipalId] int NULL,{0}", Environment.NewLine);
				sb.AppendFormat("	[Read] int NULL{0}", Environment.NewLine);
				sb.AppendFormat("){0}", Environment.NewLine);
				sb.AppendFormat("GO{0}", Environment.NewLine);
				sb.AppendFormat("CREATE PROCEDURE [dbo].[mc_cls_{1}_RecalculateReadACL]{0}", Environment.NewLine, metaClass.Name);
				sb.AppendFormat("AS{0}", Environment.NewLine);
				sb.AppendFormat("BEGIN{0}", Environment.NewLine);
				sb.AppendFormat("	SET NOCOUNT ON{0}", Environment.NewLine);
				sb.AppendFormat("	DELETE FROM [dbo].[cls_{1}_ReadACL]{0}", Environment.NewLine, metaClass.Name);
				sb.AppendFormat("	INSERT INTO [dbo].[cls_{1}_ReadACL] ([ObjectId], [PrincipalId], [Read]){0}", Environment.NewLine, metaClass.Name);
				sb.AppendFormat("		SELECT ObjectId, PrincipalId, MAX([Read]) FROM [dbo].[cls_{1}_ACL_Full] GROUP BY ObjectId, PrincipalId{0}", Environment.NewLine, metaClass.Name);
				sb.AppendFormat("END{0}", Environment.NewLine);
				sb.AppendFormat("GO{0}", Environment.NewLine);
			}

			return sb.ToString();
		}

		/// <summary>
		/// Registers the state changed event. The name is global, like the comment events.
		/// </summary>
		internal static void InstallEventServiceAddon(MetaClass metaClass)
		{
			EventService.RegisterEvent(StateMachineService.StateChangedEvent, "Mediachase state changed", "State changed", true, EventPlace.Header, StateMachineService.ServiceName);
		}

		/// <summary>
		/// Deletes the state changed event type of the class (its events go with it); the
		/// registered event type stays for the other classes.
		/// </summary>
		internal static void UninstallEventServiceAddon(MetaClass metaClass)
		{
			EventService.UnregisterEvent(metaClass, StateMachineService.StateChangedEvent);
		}
		#endregion
	}
}
