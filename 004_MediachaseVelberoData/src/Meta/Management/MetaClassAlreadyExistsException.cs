using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Mediachase.Velbero.Data.Meta.Management
{
	/// <summary>
	/// The exception that is thrown when trying to replace already existent instance of meta class. 
	/// </summary>
	[SuppressMessage("Microsoft.Design", "CA1032:ImplementStandardExceptionConstructors")]
	[Serializable]
	public class MetaClassAlreadyExistsException : MetaException
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="MetaClassAlreadyExistsException"/> class.
		/// </summary>
		public MetaClassAlreadyExistsException() : base("Meta class already exists.")
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="MetaClassAlreadyExistsException"/> class with a specified error message.
		/// </summary>
		/// <param name="message">The message that describes the error.</param>
		public MetaClassAlreadyExistsException(string message) : base(message)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="MetaClassAlreadyExistsException"/> class with a specified error message and a reference to the inner exception that is the cause of this exception.
		/// </summary>
		/// <param name="message">The message that describes the error.</param>
		/// <param name="inner">The exception that is the cause of the current exception. If the innerException parameter is not a null reference, the current exception is raised in a catch block that handles the inner exception.</param>
		public MetaClassAlreadyExistsException(string message, Exception inner) : base(message, inner)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="MetaClassAlreadyExistsException"/> class.
		/// </summary>
		/// <param name="info">Serilized data.</param>
		/// <param name="context">Streaming context.</param>
		protected MetaClassAlreadyExistsException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
}
