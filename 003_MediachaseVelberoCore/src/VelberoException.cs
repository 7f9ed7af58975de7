using System;
using System.Runtime.Serialization;

namespace Mediachase.Velbero.Core
{
    /// <summary>
    /// Exception that is thrown when the VELBERO error occurs.
    /// </summary>
    [Serializable]
    public class VelberoException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref = "VelberoException" /> class.
        /// </summary>
        public VelberoException() : this("Velbero exception.") { }

        /// <summary>
        /// Initializes a new instance of the <see cref = "VelberoException" /> class with a specified error message.
        /// </summary>
        /// <param name = "message">The message that describes the error.</param>
        public VelberoException(string message) : base(message) { }

        /// <summary>
        /// Initializes a new instance of the <see cref = "VelberoException" /> class with a specified error message and a reference to the inner exception that is the cause of this exception.
        /// </summary>
        /// <param name = "message">The message that describes the error.</param>
        /// <param name = "inner">The exception that is the cause of the current exception. If the innerException parameter is not a null reference, the current exception is raised in a catch block that handles the inner exception.</param>
        public VelberoException(string message, Exception inner) : base(message, inner) { }

        /// <summary>
        /// Initializes a new instance of the <see cref = "VelberoException" /> class with serialized data.
        /// </summary>
        /// <param name = "info">The object that holds the serialized object data.</param>
        /// <param name = "context">The contextual information about the source or destination.</param>
        protected VelberoException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// Exception that is thrown when the access is denied to user.
    /// </summary>
    [Serializable]
    public class AccessDeniedException : VelberoException
    {
        /// <summary>
        /// The parameterless constructor supplies a default message.
        /// </summary>
        public AccessDeniedException() : this("Access is denied.") { }
        public AccessDeniedException(string message) : base(message) { }
        public AccessDeniedException(string message, Exception inner) : base(message, inner) { }
        protected AccessDeniedException(SerializationInfo info, StreamingContext context) : base(info, context) { }   
    }

    /// <summary>
    /// Exception that is thrown when the feature is not available.
    /// </summary>
    [Serializable]
    public class NotAvailableException : VelberoException
    {
        /// <summary>
        /// The parameterless constructor supplies a default message.
        /// </summary>
        public NotAvailableException() : this("The feature is not available.") { }
        public NotAvailableException(string message) : base(message) { }
        public NotAvailableException(string message, Exception inner) : base(message, inner) { }
        protected NotAvailableException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
