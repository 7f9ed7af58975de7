/*
 * Exception type derived from MetaException whose parameterless constructor supplies the message
 * "Meta field already exists."; the protected constructor rebuilds an instance from serialized
 * data, as [Serializable] needs.
 */
using System;
using System.Runtime.Serialization;

namespace Mediachase.Velbero.Data.Meta.Management
{
	[Serializable]
	public class MetaFieldAlreadyExistsException : MetaException
	{
		public MetaFieldAlreadyExistsException() : base("Meta field already exists.") {}
		public MetaFieldAlreadyExistsException(string message) : base(message) {}
		public MetaFieldAlreadyExistsException(string message, Exception inner) : base(message, inner) {}

		protected MetaFieldAlreadyExistsException(SerializationInfo info, StreamingContext context) : base(info, context)
		{ }
	}
}
