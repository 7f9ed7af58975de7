/*
 * Holds one attribute key string, "Items", for multi-reference types.
 */
namespace Mediachase.Velbero.Data.Meta.Management
{
	public static class MultiReferenceTypeAttribute
	{
		public const string Items = "Items";
	}
}
