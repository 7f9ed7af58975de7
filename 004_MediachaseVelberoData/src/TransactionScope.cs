// SKELETON
namespace Mediachase.Velbero.Data
{
	public class TransactionScope : System.IDisposable { public void Dispose() {} }
}
