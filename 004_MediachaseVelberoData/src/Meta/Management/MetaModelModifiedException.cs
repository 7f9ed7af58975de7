using System;
using System.Runtime.Serialization;

namespace Mediachase.Velbero.Data.Meta.Management
{
	/// <summary>
	/// The exception that is thrown when try to save metamodel, that was modified.
	/// </summary>
	[Serializable]
	public class MetaModelModifiedException : MetaException
	{
		/// <summary>
		/// Initializes a new instance of the MetaModelModifiedException class.
		/// </summary>
		public MetaModelModifiedException() : base()
		{

		}
		/// <summary>
		/// Initializes a new instance of the MetaModelModifiedException class with a specified error message.
		/// </summary>
		public MetaModelModifiedException(string message) : base(message)
		{
			
		}
		/// <summary>
		/// Initializes a new instance of the MetaModelModifiedException class with a specified error message and a reference to the inner exception that is the cause of this exception.
		/// </summary>
		public MetaModelModifiedException(string message, Exception inner) : base(message, inner)
		{
			
		}

        /// <summary>
        /// Initializes a new instance of the MetaModelModifiedException class with serialized data.
        /// </summary>
        /// <param name="info">The System.Runtime.Serialization.SerializationInfo that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The System.Runtime.Serialization.StreamingContext that contains contextual information about the source or destination.</param>
        /// <exception cref="System.ArgumentNullException">The info parameter is null.</exception>
        /// <exception cref="System.Runtime.Serialization.SerializationException">The class name is null or System.Exception.HResult is zero (0).</exception>
        protected MetaModelModifiedException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
	}
}
