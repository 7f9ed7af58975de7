/*
 * Interface that ties a provider to an owner business object, then saves or deletes.
 */
using Mediachase.Velbero.Data.Meta.Management;

namespace Mediachase.Velbero.Data.Meta
{
	public interface IDataProvider
	{
		void Init(BusinessObject owner);
		void Save();
		void Delete();
	}
}
