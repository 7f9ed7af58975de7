// SKELETON
namespace Mediachase.Velbero.Data.Meta
{
	public class LoadRequestFromTemplateEventArgs : System.EventArgs { }
}
