// SKELETON
namespace Mediachase.Velbero.Data.Sql
{
	public static class SqlHelper { }
}
