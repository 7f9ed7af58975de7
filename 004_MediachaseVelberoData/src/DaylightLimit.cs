// SKELETON
namespace Mediachase.Velbero.Data
{
	public struct DaylightLimit { public DaylightLimit(System.UInt16 month, System.UInt16 dayOfWeek, System.UInt16 day, System.UInt16 hour) {} }
}
