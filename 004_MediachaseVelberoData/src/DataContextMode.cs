namespace Mediachase.Velbero.Data
{
	/// <summary>
	/// Represents the <see cref="DataContext"/> mode.
	/// </summary>
	public enum DataContextMode
	{
		/// <summary>
		/// SqlClient mode.
		/// </summary>
		Sql,
		/// <summary>
		/// DataSet mode.
		/// </summary>
		Dataset
	}
}
