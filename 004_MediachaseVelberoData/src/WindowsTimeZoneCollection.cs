// SKELETON
namespace Mediachase.Velbero.Data
{
	public class WindowsTimeZoneCollection { }
}
