// SKELETON
namespace Mediachase.Velbero.Data
{
	public static class McXmlSerializer { }
}
