using System;

using Mediachase.Velbero.Data;
using Mediachase.Velbero.Data.Meta;
using Mediachase.Velbero.Data.Meta.Management;
using Mediachase.Velbero.Data.Sql;

namespace Mediachase.Velbero.Data.Services
{
	/// <summary>
	/// Assigns a principal to a role on one object of a secured class; a record of the
	/// "&lt;Class&gt;_Role_Principal" bridge class.
	/// </summary>
	public class RolePrincipal : AssignedWithServiceMetaObject
	{
		/// <summary>
		/// Accepts either the secured class or its role principal class. A name that already ends
		/// in "_Role_Principal" is returned unchanged, so passing either one resolves to the same
		/// class.
		/// </summary>
		public static MetaClass GetAssignedMetaClass(MetaClass securityOwnerMetaClass)
		{
			if (securityOwnerMetaClass == null)
				throw new ArgumentNullException();
			if (securityOwnerMetaClass.Name.EndsWith(RoleManager.RolePrincipalPostfix))
				return securityOwnerMetaClass;
			else
				return RoleManager.GetRolePrincipalMetaClass(securityOwnerMetaClass.Name);
		}

		#region Constructors
		public RolePrincipal(MetaClass securityOwnerMetaClass)
			: base(GetAssignedMetaClass(securityOwnerMetaClass))
		{
		}

		public RolePrincipal(MetaClass securityOwnerMetaClass, int primaryKeyId)
			: base(GetAssignedMetaClass(securityOwnerMetaClass), primaryKeyId)
		{
		}

		public RolePrincipal(MetaClass securityOwnerMetaClass, CustomTableRow row, MetaObjectOptions options)
			: base(GetAssignedMetaClass(securityOwnerMetaClass), row, options)
		{
		}
		#endregion

		#region Methods
		public static RolePrincipal[] List(MetaClass securityOwnerMetaClass, params FilterElement[] filters)
		{
			return MetaObject.List<RolePrincipal>(GetAssignedMetaClass(securityOwnerMetaClass), filters);
		}
		#endregion

		#region Properties
		/// <summary>
		/// ObjectId, PrincipalId and RoleId are references, whose values are kept as
		/// <see cref="PrimaryKeyId"/>.
		/// </summary>
		public int? ObjectId
		{
			get { return (int?)(PrimaryKeyId?)Properties[RoleManager.ObjectField].Value; }
			set { Properties[RoleManager.ObjectField].Value = value; }
		}

		public int? PrincipalId
		{
			get { return (int?)(PrimaryKeyId?)Properties[RoleManager.PrincipalField].Value; }
			set { Properties[RoleManager.PrincipalField].Value = value; }
		}

		public int? RoleId
		{
			get { return (int?)(PrimaryKeyId?)Properties[RoleManager.RoleField].Value; }
			set { Properties[RoleManager.RoleField].Value = value; }
		}

		/// <summary>
		/// The name of the assigned role, read through the reference to the role class.
		/// </summary>
		public string Role
		{
			get { return (string)Properties["Role"].Value; }
		}
		#endregion
	}
}
