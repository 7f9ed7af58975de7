// SKELETON
namespace Mediachase.Velbero.Data.Sql
{
	public class SqlContext : System.IDisposable { public void Dispose() {} }
}
