// SKELETON
namespace Mediachase.Velbero.Data.Sql
{
	public class UpdateCommandBuilder : BaseCommandBuilder { }
}
