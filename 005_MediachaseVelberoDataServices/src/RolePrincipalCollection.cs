using System;
using System.Collections.Generic;

using Mediachase.Velbero.Data.Meta;

namespace Mediachase.Velbero.Data.Services
{
	/// <summary>
	/// The principals assigned to one role on one object; the value of a multi-value role
	/// property.
	/// </summary>
	public class RolePrincipalCollection : List<RolePrincipal>
	{
		private MetaObject _owner;
		private Role _role;

		/// <summary>
		/// Initializes a new instance of the <see cref="RolePrincipalCollection"/> class.
		/// </summary>
		/// <param name="owner">The object the role is assigned on.</param>
		/// <param name="role">The role.</param>
		public RolePrincipalCollection(MetaObject owner, Role role)
		{
			_owner = owner;
			_role = role;
		}

		/// <summary>
		/// Gets the role.
		/// </summary>
		/// <value>The role.</value>
		public Role Role
		{
			get { return _role; }
		}

		/// <summary>
		/// Determines whether the principal is in the collection.
		/// </summary>
		/// <param name="principalId">The principal id.</param>
		public bool ContainsPrincipal(int principalId)
		{
			foreach (RolePrincipal item in this)
			{
				if (item.PrincipalId == principalId)
					return true;
			}
			return false;
		}

		/// <summary>
		/// Adds a new, not yet saved assignment of the principal to the role on the owner object.
		/// The object id is set when the owner already has one.
		/// </summary>
		/// <param name="principalId">The principal id.</param>
		/// <returns>The added item.</returns>
		public RolePrincipal AddPrincipal(int principalId)
		{
			RolePrincipal item = new RolePrincipal(_owner.GetMetaType());
			if (_owner.PrimaryKeyId.HasValue)
				item.ObjectId = _owner.PrimaryKeyId.Value;
			item.RoleId = _role.PrimaryKeyId.Value;
			item.PrincipalId = principalId;
			Add(item);
			return item;
		}
	}
}
