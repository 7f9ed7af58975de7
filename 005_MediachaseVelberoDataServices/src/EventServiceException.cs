/*
 * Defines the event service's exception type, which adds no members and forwards message, inner
 * exception and serialization data to Exception.
 */
using System;
using System.Runtime.Serialization;
using Mediachase.Velbero.Data.Meta;

namespace Mediachase.Velbero.Data.Services
{
	/// <summary>
	/// Represents an event service exception
	/// </summary>
	[Serializable]
	public class EventServiceException : Exception
	{
		public EventServiceException() : base()
		{ }

		public EventServiceException(string message)
			: base(message)
		{ }

		public EventServiceException(string message, Exception innerException)
			: base(message, innerException)
		{ }

		/// <summary>
		/// Used when an instance is deserialized from serialized data.
		/// </summary>
		protected EventServiceException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{ }
	}
}
