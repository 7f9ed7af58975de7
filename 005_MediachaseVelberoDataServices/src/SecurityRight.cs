using System;
using System.Collections.Generic;

using Mediachase.Velbero.Data.Meta.Management;
using Mediachase.Velbero.Data.Sql;
using Mediachase.Velbero.Data.Sql.Management;

namespace Mediachase.Velbero.Data.Services
{
	/// <summary>
	/// A right registered for a secured class: one row of its "cls_&lt;Class&gt;_Rights" table.
	/// </summary>
	public class SecurityRight
	{
		private CustomTableRow _row;

		/// <summary>
		/// Initializes a new instance of the <see cref="SecurityRight"/> class.
		/// </summary>
		/// <param name="row">The row of the rights table.</param>
		public SecurityRight(CustomTableRow row)
		{
			if (row == null)
				throw new ArgumentNullException("row");

			_row = row;
		}

		/// <summary>
		/// Lists the rights registered for the secured class.
		/// </summary>
		/// <param name="securityOwnerMetaClass">The secured meta class.</param>
		/// <returns></returns>
		public static SecurityRight[] List(MetaClass securityOwnerMetaClass)
		{
			if (securityOwnerMetaClass == null)
				throw new ArgumentNullException("securityOwnerMetaClass");

			Table t = SqlContext.Current.Database.Tables[Security.GetRightsTableName(securityOwnerMetaClass.Name)];

			List<SecurityRight> rights = new List<SecurityRight>();
			foreach (CustomTableRow row in CustomTableRow.List(t))
			{
				rights.Add(new SecurityRight(row));
			}
			return rights.ToArray();
		}

		#region Properties
		/// <summary>
		/// Gets the right id.
		/// </summary>
		public int RightId
		{
			get { return (int)_row["RightId"]; }
		}

		/// <summary>
		/// Gets the uid of the base right the right was registered from; null for a right of the
		/// class only.
		/// </summary>
		public Guid? BaseRightUid
		{
			get { return (Guid?)_row["BaseRightUid"]; }
		}

		/// <summary>
		/// Gets the name of the right, which is also the name of its column in the ACL tables.
		/// </summary>
		public string RightName
		{
			get { return (string)_row["RightName"]; }
		}

		/// <summary>
		/// Gets the friendly name.
		/// </summary>
		public string FriendlyName
		{
			get { return (string)_row["FriendlyName"]; }
		}
		#endregion
	}
}
