/*
 * Attribute key strings for meta classes; MetaFieldBuilder.SetIsSystem also sets IsSystem on a
 * field.
 */
namespace Mediachase.Velbero.Data.Meta.Management
{
	public static class MetaClassAttribute
	{
		public const string IsSystem = "IsSystem";

		public const string IsHidden = "IsHidden";

		public const string IsCard = "IsCard";

		public const string CardOwnerMetaClass = "OwnerMetaClass";

		public const string IsBridge = "IsBridge";
	}
}
