using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace Mediachase.Velbero.Data.Meta.Management
{
	/// <summary>
	/// The exception that is thrown when maping of the field is already exists.
	/// </summary>
	[Serializable()]
	public class MetaFieldMapAlreadyExistsException : System.Exception
	{
		/// <summary>
		/// Initializes a new instance of the MetaFieldMapAlreadyExistsException class.
		/// </summary>
		public MetaFieldMapAlreadyExistsException()
		{
		}
		/// <summary>
		/// Initializes a new instance of the MetaFieldMapAlreadyExistsException class with a specified error message.
		/// </summary>
		public MetaFieldMapAlreadyExistsException(string message) : base(message)
		{			
		}
		/// <summary>
		/// Initializes a new instance of the MetaFieldMapAlreadyExistsException class with a specified error message and a reference to the inner exception that is the cause of this exception.
		/// </summary>
		public MetaFieldMapAlreadyExistsException(string message, Exception inner) : base(message, inner)
		{
		}
        /// <summary>
        /// Initializes a new instance of the MetaFieldMapAlreadyExistsException class with serialized data.
        /// </summary>
        /// <param name="info">The System.Runtime.Serialization.SerializationInfo that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The System.Runtime.Serialization.StreamingContext that contains contextual information about the source or destination.</param>
        /// <exception cref="System.ArgumentNullException">The info parameter is null.</exception>
        /// <exception cref="System.Runtime.Serialization.SerializationException">The class name is null or System.Exception.HResult is zero (0).</exception>
        protected MetaFieldMapAlreadyExistsException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
	}
}
