// SKELETON
namespace Mediachase.Velbero.Data.Meta.Schema
{
	public class SchemaDocument { }
}
