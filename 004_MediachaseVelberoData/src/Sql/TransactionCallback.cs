using System.Data.SqlClient;

namespace Mediachase.Velbero.Data.Sql
{
	/// <summary>
	/// Represents a method that will be called when a transaction completes (either commit or rollback).
	/// </summary>
	public delegate void TransactionCallback(bool isSuccessful, object state);
}
