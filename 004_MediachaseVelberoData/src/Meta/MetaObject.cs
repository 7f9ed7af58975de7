// SKELETON
namespace Mediachase.Velbero.Data.Meta
{
	public class MetaObject { }
}
