namespace Mediachase.Velbero.Data.Services
{
	/// <summary>
	/// Returns the ids of the groups the principal belongs to; the principal itself is not part
	/// of the result.
	/// </summary>
	/// <param name="principalId">The principal id.</param>
	/// <returns>The group ids.</returns>
	public delegate int[] PrincipalGroupsResolving(int principalId);
}
