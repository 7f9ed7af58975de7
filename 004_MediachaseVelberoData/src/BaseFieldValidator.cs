// SKELETON
namespace Mediachase.Velbero.Data
{
	public abstract class BaseFieldValidator : IFieldValidator {
		public string FieldName { get; set; }
		public object ObjectToValidate { get; set; }
		public string ErrorMessage { get; set; }
		public bool IsValid { get; set; }
		public void Validate() {}
		protected abstract bool EvaluateIsValid();
	}
}
