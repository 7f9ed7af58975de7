// SKELETON
namespace Mediachase.Velbero.Data
{
	public struct PrimaryKeyId { public enum ValueType { Integer, Guid } }
}
