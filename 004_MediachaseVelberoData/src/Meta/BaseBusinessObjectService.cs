// SKELETON
namespace Mediachase.Velbero.Data.Meta
{
	public abstract class BaseBusinessObjectService : IBusinessObjectService {
		public virtual void Init(BusinessObject owner) {}
		protected virtual void PreSave() {} void IBusinessObjectService.PreSave() { PreSave(); }
		protected virtual void Save() {} void IBusinessObjectService.Save() { Save(); }
		public virtual void Delete() {}
		public virtual void Clone(BusinessObject destObject) {}
		public virtual bool IsChanged { get { return false; } }
		public virtual void AcceptChanges() {}
		public virtual void Dispose() {}
	}
}
