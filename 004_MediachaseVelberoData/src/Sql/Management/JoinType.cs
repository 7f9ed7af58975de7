namespace Mediachase.Velbero.Data.Sql.Management
{
	/// <summary>
	/// Represents the type of table join.
	/// </summary>
	public enum JoinType
	{
		/// <summary>
		/// Inner join clause.
		/// </summary>
		Inner,
		/// <summary>
		/// Left outer join clause.
		/// </summary>
		LeftOuter,
		/// <summary>
		/// Right outer join clause.
		/// </summary>
		RightOuter,
		/// <summary>
		/// Full outer join clause.
		/// </summary>
		FullOuterJoin,
		/// <summary>
		/// Cross join clause.
		/// </summary>
		CrossJoin
	}
}
