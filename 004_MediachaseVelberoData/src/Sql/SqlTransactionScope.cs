// SKELETON
namespace Mediachase.Velbero.Data.Sql
{
	public class SqlTransactionScope : System.IDisposable { public void Dispose() {} }
}
