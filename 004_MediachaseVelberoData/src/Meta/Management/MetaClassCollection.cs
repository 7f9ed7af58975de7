// SKELETON
namespace Mediachase.Velbero.Data.Meta.Management
{
	public class MetaClassCollection { }
}
