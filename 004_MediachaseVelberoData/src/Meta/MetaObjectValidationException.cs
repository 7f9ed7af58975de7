/*
 * Exception for a meta object that failed validation. It can carry the validators that failed, and
 * it then builds its Message from them instead of a fixed text.
 */
using System;
using System.Text;
using System.Runtime.Serialization;

namespace Mediachase.Velbero.Data.Meta
{
	[Serializable]
	public class MetaObjectValidationException : MetaObjectException
	{
		//
		// For guidelines regarding the creation of new exception types, see
		//    http://msdn.microsoft.com/library/default.asp?url=/library/en-us/cpgenref/html/cpconerrorraisinghandlingguidelines.asp
		// and
		//    http://msdn.microsoft.com/library/default.asp?url=/library/en-us/dncscol/html/csharp07192001.asp
		//

		public MetaObjectValidationException(IValidator[] invalidValidators)
		{
			// No message is passed to the base, so Message relies on the validator list.
			_invalidValidators = invalidValidators;
		}
		public MetaObjectValidationException(string message) : base(message)
		{
		}
		public MetaObjectValidationException(string message, Exception inner) : base(message, inner)
		{
		}
		protected MetaObjectValidationException(
		  SerializationInfo info,
		  StreamingContext context)
			: base(info, context)
		{
		}

		private IValidator[] _invalidValidators;

		public IValidator[] InvalidValidator
		{
			get
			{
				return _invalidValidators;
			}
		}

		public override string Message
		{
			get
			{
				// When the list is null or empty, the base message is returned instead.
				if (_invalidValidators == null || _invalidValidators.Length == 0)
					return base.Message;
				
				StringBuilder builder = new StringBuilder();
				builder.AppendLine("Invalid validators:");
				for (int i = 0; i < this.InvalidValidator.Length; i++)
				{
					IValidator valid = this.InvalidValidator[i];
					// Lines are numbered from zero and show each validator's ErrorMessage, or its
					// type name when that is empty. For example, two validators give the header
					// followed by "[0] ..." and "[1] ...".
					builder.AppendFormat("[{0}] {1}\r\n", i, (string.IsNullOrEmpty(valid.ErrorMessage))? valid.GetType().ToString() : valid.ErrorMessage);
				}
				return builder.ToString();
			}
		}
	}
}
