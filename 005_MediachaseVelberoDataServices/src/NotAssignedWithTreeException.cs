using System;
using System.Runtime.Serialization;

namespace Mediachase.Velbero.Data.Services
{
	/// <summary>
	/// Exception when a tree operation is called on an object that has no tree node yet.
	/// </summary>
	[Serializable]
	public class NotAssignedWithTreeException : Exception
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="NotAssignedWithTreeException"/> class.
		/// </summary>
		public NotAssignedWithTreeException() : base("The object is not assigned with tree. Save the object first.") { }
		/// <summary>
		/// Initializes a new instance of the <see cref="NotAssignedWithTreeException"/> class.
		/// </summary>
		/// <param name="message">The message.</param>
		public NotAssignedWithTreeException(string message) : base(message) { }
		/// <summary>
		/// Initializes a new instance of the <see cref="NotAssignedWithTreeException"/> class.
		/// </summary>
		/// <param name="message">The message.</param>
		/// <param name="inner">The inner.</param>
		public NotAssignedWithTreeException(string message, Exception inner) : base(message, inner) { }
		/// <summary>
		/// Initializes a new instance of the <see cref="NotAssignedWithTreeException"/> class.
		/// </summary>
		/// <param name="info">The serialized object data.</param>
		/// <param name="context">The source or destination.</param>
		protected NotAssignedWithTreeException(SerializationInfo info, StreamingContext context) : base(info, context) { }
	}
}
