// SKELETON
namespace Mediachase.Velbero.Data.Meta
{
	public class MetaException : System.Exception { }
}
