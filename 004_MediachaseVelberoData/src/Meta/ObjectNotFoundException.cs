using System;
using System.Runtime.Serialization;

namespace Mediachase.Velbero.Data.Meta
{
	/// <summary>
	/// Exception when object not found
	/// </summary>
	[Serializable]
	public class ObjectNotFoundException : MetaObjectException
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ObjectNotFoundException"/> class.
		/// </summary>
		public ObjectNotFoundException() : base() { }
		/// <summary>
		/// Initializes a new instance of the <see cref="ObjectNotFoundException"/> class.
		/// </summary>
		/// <param name="message">The message.</param>
		public ObjectNotFoundException(string message) : base(message) { }
		/// <summary>
		/// Initializes a new instance of the <see cref="ObjectNotFoundException"/> class.
		/// </summary>
		/// <param name="message">The message.</param>
		/// <param name="inner">The inner.</param>
		public ObjectNotFoundException(string message, Exception inner) : base(message, inner) { }
		/// <summary>
		/// Initializes a new instance of the <see cref="ObjectNotFoundException"/> class.
		/// </summary>
		/// <param name="info">The <see cref="T:System.Runtime.Serialization.SerializationInfo"></see> that holds the serialized object data about the exception being thrown.</param>
		/// <param name="context">The <see cref="T:System.Runtime.Serialization.StreamingContext"></see> that contains contextual information about the source or destination.</param>
		protected ObjectNotFoundException(SerializationInfo info, StreamingContext context) : base(info, context) { }
	}
}
