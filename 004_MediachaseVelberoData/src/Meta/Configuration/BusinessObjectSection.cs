// SKELETON
namespace Mediachase.Velbero.Data.Meta.Configuration
{
	public class BusinessObjectSection : System.Configuration.ConfigurationSection { }
}
