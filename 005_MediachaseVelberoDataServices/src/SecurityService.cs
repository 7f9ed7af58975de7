using System;

using Mediachase.Velbero.Data.Meta;

namespace Mediachase.Velbero.Data.Services
{
	/// <summary>
	/// The "McSecurity" business object service: answers which rights the current user has on
	/// its owner object.
	/// </summary>
	public class SecurityService : BaseBusinessObjectService
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="SecurityService"/> class.
		/// </summary>
		public SecurityService()
		{
		}

		/// <summary>
		/// Determines whether the current user is allowed the right on the owner object.
		/// </summary>
		/// <param name="right">The right name, e.g. <see cref="Security.RightRead"/>.</param>
		/// <returns><c>true</c> if the right is allowed; otherwise, <c>false</c>.</returns>
		public bool CheckUserRight(string right)
		{
			return Array.IndexOf(Security.GetAllowedRights(Owner), right) >= 0;
		}
	}
}
