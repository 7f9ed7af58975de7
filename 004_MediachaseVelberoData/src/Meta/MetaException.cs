using System;
using System.Runtime.Serialization;

namespace Mediachase.Velbero.Data.Meta
{
	/// <summary>
	/// Exception thrown by the meta model (meta classes, meta fields, files). It is a
	/// <see cref="MetaObjectException"/>, so code that catches that also catches this.
	/// </summary>
	[Serializable]
	public class MetaException : MetaObjectException
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="MetaException"/> class.
		/// </summary>
		public MetaException()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="MetaException"/> class.
		/// </summary>
		/// <param name="message">The error message.</param>
		public MetaException(string message)
			: base(message)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="MetaException"/> class.
		/// </summary>
		/// <param name="message">The error message.</param>
		/// <param name="inner">The inner exception.</param>
		public MetaException(string message, Exception inner)
			: base(message, inner)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="MetaException"/> class with serialized data.
		/// </summary>
		/// <param name="info">The serialized object data.</param>
		/// <param name="context">The source or destination.</param>
		protected MetaException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}
}
