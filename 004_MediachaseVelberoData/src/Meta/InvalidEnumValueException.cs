using System;
using System.Runtime.Serialization;
using Mediachase.Velbero.Data.Meta.Management;

namespace Mediachase.Velbero.Data.Meta
{
	/// <summary>
	/// Provides information about an exception.
	/// </summary>
	[Serializable]
	public class InvalidEnumValueException : Exception
	{
		/// <summary>
		/// These fields are set only by the (type, enumValue) constructor. The other constructors
		/// leave them null.
		/// </summary>
		MetaFieldType _fieldType;
		string _value;

		/// <summary>
		/// Gets the MetaFieldType.
		/// </summary>
		/// <value>The type of the field.</value>
		public MetaFieldType FieldType { get { return _fieldType; } }
		/// <summary>
		/// Gets the string representation of the play value.
		/// </summary>
		/// <value>The value.</value>
		public string Value { get { return _value; } }

		/// <summary>
		/// Initializes a new instance of the <see cref="InvalidEnumValueException"/> class.
		/// </summary>
		public InvalidEnumValueException() : base()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="InvalidEnumValueException"/> class.
		/// </summary>
		/// <param name="type">The type.</param>
		/// <param name="enumValue">The enum value.</param>
		public InvalidEnumValueException(MetaFieldType type, string enumValue) : base("Unknown enum value " + (enumValue ?? "Null"))
		{
			_fieldType = type;
			_value = enumValue;
		}

		/// <summary>
		/// Initializes a new instance of the InvalidMetaDataEnumValueException class with a specified error message.
		/// </summary>
		/// <param name="message">The message.</param>
		public InvalidEnumValueException(string message) : base(message)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="InvalidEnumValueException"/> class.
		/// </summary>
		/// <param name="message">The message.</param>
		/// <param name="inner">The inner.</param>
		public InvalidEnumValueException(string message, Exception inner) : base(message, inner)
		{
		}

        /// <summary>
        /// Initializes a new instance of the InvalidEnumValueException class with serialized data.
        /// </summary>
        /// <param name="info">The System.Runtime.Serialization.SerializationInfo that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The System.Runtime.Serialization.StreamingContext that contains contextual information about the source or destination.</param>
        /// <exception cref="System.ArgumentNullException">The info parameter is null.</exception>
        /// <exception cref="System.Runtime.Serialization.SerializationException">The class name is null or System.Exception.HResult is zero (0).</exception>
        protected InvalidEnumValueException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
	}
}
