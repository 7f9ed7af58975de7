// SKELETON
namespace Mediachase.Velbero.Data.Meta
{
	public class InitRequestEventArgs : System.EventArgs { }
}
