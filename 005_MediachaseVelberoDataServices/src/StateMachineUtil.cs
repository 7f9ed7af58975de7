/*
 * Finds and removes per-state permission rows kept in companion meta classes, whose names are the
 * base class name plus a fixed suffix. One group works with global ACL rows, matched by ACL id,
 * state machine and state. The other works with object role rows, matched by role id, state
 * machine and state. The lookup helpers resolve the companion class from the current data context
 * and filter its rows. The unregister methods run that lookup inside a transaction, delete any
 * match, and refresh the base class's read ACL before committing.
 */
using System;
using System.Collections.Generic;
using Mediachase.Velbero.Data;
using Mediachase.Velbero.Data.Meta;
using Mediachase.Velbero.Data.Meta.Management;

namespace Mediachase.Velbero.Data.Services
{
	public static class StateMachineUtil
	{
		#region Class GloblACLState

		/// <summary>
		/// Column names used in the filters. The global ACL group matches on GlobalAclField and the
		/// role group on RoleField; both also match the state machine and state columns.
		/// </summary>
		public const string GlobalAclField = "GlobalACLId";
		public const string StateMachineField = "StateMachineId";
		public const string StateField = "StateId";
		public const string RoleField = "RoleId";

		/// <summary>
		/// Suffixes appended to the base class name, so "Task" resolves to the class
		/// "Task_GlobalACL_State" or "Task_Role_State".
		/// </summary>
		public const string GlobalACLStatePostfix = "_GlobalACL_State";
		public const string ObjectRoleStatePostfix = "_Role_State";

		#region GloblACLState

		private static string GetGlobalAclStateClassName(string originalClassName)
		{
			return String.Format("{0}{1}", originalClassName, GlobalACLStatePostfix);
		}

		/// <summary>
		/// Returns the Meta Class for the given GlobalAcl Class Name.
		/// </summary>
		public static MetaClass GetGlobalAclStateMetaClass(string originalClassName)
		{
			return DataContext.Current.MetaModel.MetaClasses[GetGlobalAclStateClassName(originalClassName)];
		}

		/// <summary>
		/// Wraps the companion row with the given id in an object; no filter is applied.
		/// </summary>
		public static MetaObject GetGlobalAclStateItem(string originalClassName, int id)
		{
			return new MetaObject(GetGlobalAclStateMetaClass(originalClassName), id);
		}

		/// <summary>
		/// Returns the Global Acl State Item based on the information given.
		/// </summary>
		public static MetaObject GetGlobalAclStateItem(string originalClassName, int globalACLId, int stateMachineId, int stateId)
		{
			MetaClass newMetaClass = GetGlobalAclStateMetaClass(originalClassName);

			FilterElement feGlobalAcl = FilterElement.EqualElement(GlobalAclField, globalACLId);
			FilterElement feStateMachine = FilterElement.EqualElement(StateMachineField, stateMachineId);
			FilterElement feState = FilterElement.EqualElement(StateField, stateId);


			// All three filters are passed together. Only the first match is returned, so extra
			// matches are ignored, and an empty result yields null.
			MetaObject[] res = MetaObject.List(newMetaClass, feGlobalAcl, feStateMachine, feState);

			if (res.Length > 0)
				return res[0];
			else
				return null;
		}

		/// <summary>
		/// Deletes the GlobalRole State element based on the information given.
		/// </summary>
		public static void UnregisterGlobalRole(string originalClassName, int globalACLId, int stateMachineId, int stateId)
		{
			using (TransactionScope ts = DataContext.Current.BeginTransaction())
			{
				MetaObject itemToDelete = GetGlobalAclStateItem(originalClassName, globalACLId, stateMachineId, stateId);

				if (itemToDelete != null)
					itemToDelete.Delete();

				// The read ACL is refreshed even when nothing was deleted. It runs before Commit,
				// so it is part of the same transaction, and an exception here skips the commit.
				StateMachineManager.RefreshReadAcl(DataContext.Current.GetMetaClass(originalClassName));
				ts.Commit();
			}
		}

		#endregion

		#region ObjectRoleState

		private static string GetObjectRoleStateClassName(string originalClassName)
		{
			return String.Format("{0}{1}", originalClassName, ObjectRoleStatePostfix);
		}

		/// <summary>
		/// Returns the Meta Class for the given ObjectRole Class Name.
		/// </summary>
		public static MetaClass GetObjectRoleStateMetaClass(string originalClassName)
		{
			return DataContext.Current.MetaModel.MetaClasses[GetObjectRoleStateClassName(originalClassName)];
		}


        public static MetaObject GetObjectRoleStateItem(string originalClassName, int id)
    {
			return new MetaObject(GetObjectRoleStateMetaClass(originalClassName), id);
    }
		/// <summary>
		/// Returns the ObjectRole State Item based on the information given.
		/// </summary>
		public static MetaObject GetObjectRoleStateItem(string originalClassName, int roleId, int stateMachineId, int stateId)
		{
			MetaClass newMetaClass = GetObjectRoleStateMetaClass(originalClassName);

			// Despite its name, this filter matches the role id column.
			FilterElement feGlobalAcl = FilterElement.EqualElement(RoleField, roleId);
			FilterElement feStateMachine = FilterElement.EqualElement(StateMachineField, stateMachineId);
			FilterElement feState = FilterElement.EqualElement(StateField, stateId);


			// Returns the first row matching all three filters, or null when there is none.
			MetaObject[] res = MetaObject.List(newMetaClass, feGlobalAcl, feStateMachine, feState);

			if (res.Length > 0)
				return res[0];
			else
				return null;
		}

		/// <summary>
		/// Deletes the ObjectRole State element based on the information given.
		/// </summary>
		public static void UnregisterObjectRole(string originalClassName, int roleId, int stateMachineId, int stateId)
		{
			using (TransactionScope ts = DataContext.Current.BeginTransaction())
			{
				MetaObject itemToDelete = GetObjectRoleStateItem(originalClassName, roleId, stateMachineId, stateId);

				if (itemToDelete != null)
					itemToDelete.Delete();

				// As with global roles, the refresh runs whether or not a row was deleted, and it
				// runs before the commit.
				StateMachineManager.RefreshReadAcl(DataContext.Current.GetMetaClass(originalClassName));
				ts.Commit();
			}
		}

		#endregion


		#endregion

	}
}
