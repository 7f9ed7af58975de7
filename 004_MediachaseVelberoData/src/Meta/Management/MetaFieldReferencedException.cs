using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace Mediachase.Velbero.Data.Meta.Management
{
	/// <summary>
	/// The exception that is thrown when try to delete metafield referenced on metaclass or metaview.
	/// </summary>
	[Serializable()]
	public class MetaFieldReferencedException : MetaException
	{
		/// <summary>
		/// Stays empty unless the MetaClass constructor is used.
		/// </summary>
		private string _mcName= string.Empty;
		/// <summary>
		/// Initializes a new instance of the MetaFieldReferencedException class.
		/// </summary>
		public MetaFieldReferencedException(MetaClass mc) : base(string.Format("Meta class '{0}' has reference to meta field.", mc.Name))
		{
			// Reading mc.Name in the base call means a null mc throws NullReferenceException
			// rather than ArgumentNullException.
			this.MetaClassName = mc.Name;
		}
		/// <summary>
		/// Initializes a new instance of the MetaFieldReferencedException class.
		/// </summary>
		public MetaFieldReferencedException()
		{
		}
		/// <summary>
		/// Initializes a new instance of the MetaFieldReferencedException class with a specified error message.
		/// </summary>
		public MetaFieldReferencedException(string message) : base(message)
		{			
		}
		/// <summary>
		/// Initializes a new instance of the MetaFieldReferencedException class with a specified error message and a reference to the inner exception that is the cause of this exception.
		/// </summary>
		public MetaFieldReferencedException(string message, Exception inner) : base(message, inner)
		{
		}
        /// <summary>
        /// Initializes a new instance of the MetaFieldReferencedException class with serialized data.
        /// </summary>
        /// <param name="info">The System.Runtime.Serialization.SerializationInfo that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The System.Runtime.Serialization.StreamingContext that contains contextual information about the source or destination.</param>
        /// <exception cref="System.ArgumentNullException">The info parameter is null.</exception>
        /// <exception cref="System.Runtime.Serialization.SerializationException">The class name is null or System.Exception.HResult is zero (0).</exception>
        protected MetaFieldReferencedException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
		/// <summary>
		/// Gets or sets meta class name.
		/// </summary>
		public string MetaClassName
		{
			get
			{
				return _mcName;
			}
			// The setter is protected so that only this class or subclasses can set the name once
			// the exception exists.
			protected set
			{
				_mcName = value;
			}
		}
	}
}
