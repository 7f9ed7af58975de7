/*
 * Two enums: grouping scope (Begin, End) and grouping type (Primary, Secondary, Total).
 */
namespace Mediachase.Velbero.Data.Meta.Management
{
	public enum MetaViewGroupByScope
	{
		Begin = 0,

		End = 1
	}

	public enum MetaViewGroupByType
	{
		Primary = 0,

		Secondary = 1,

		Total = 2
	}
}
