// SKELETON
namespace Mediachase.Velbero.Data.Meta.Management.SqlSerialization
{
	public class mcmd_MetaViewRow { }
}
