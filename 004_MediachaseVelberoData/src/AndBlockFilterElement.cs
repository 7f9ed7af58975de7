// SKELETON
namespace Mediachase.Velbero.Data
{
	public class AndBlockFilterElement : FilterElement { public AndBlockFilterElement(params FilterElement[] filters) : base(string.Empty, FilterElementType.AndBlock, null) {} }
}
