namespace Mediachase.Velbero.Data.Meta
{
	using System;
	using System.Runtime.Serialization;

	#region MetaObjectException
	/// <summary>
	/// Base exception for metadata errors. The protected constructor taking SerializationInfo is
	/// what restores a [Serializable] exception, for example when it crosses an application domain
	/// boundary.
	/// </summary>
	[Serializable]
	public class MetaObjectException : Exception
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="MetaObjectException"/> class.
		/// </summary>
		public MetaObjectException()
		{
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="MetaObjectException"/> class.
		/// </summary>
		/// <param name="message">Specified error message</param>
		public MetaObjectException(string message)
			: base(message)
		{
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="MetaObjectException"/> class.
		/// </summary>
		/// <param name="message">Specified error message</param>
		/// <param name="inner">The inner.</param>
		public MetaObjectException(string message, Exception inner)
			: base(message, inner)
		{
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="MetaObjectException"/> class.
		/// </summary>
		/// <param name="info">The <see cref="T:System.Runtime.Serialization.SerializationInfo"></see> that holds the serialized object data about the exception being thrown.</param>
		/// <param name="context">The <see cref="T:System.Runtime.Serialization.StreamingContext"></see> that contains contextual information about the source or destination.</param>
		/// <exception cref="T:System.ArgumentNullException">The <paramref name="info"></paramref> parameter is null.</exception>
		/// <exception cref="T:System.Runtime.Serialization.SerializationException">The class name is null or <see cref="P:System.Exception.HResult"></see> is zero (0).</exception>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1032:ImplementStandardExceptionConstructors", Justification = "xxx.")]
		protected MetaObjectException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}
	#endregion

	#region RecursionException
	/// <summary>
	/// Always carries the same fixed message and offers no way to attach an inner exception. Code
	/// that catches MetaObjectException also catches this.
	/// </summary>
	public class RecursionException : MetaObjectException
	{
		#region RecursionException()
		/// <summary>
		/// Initializes a new instance of the <see cref="RecursionException"/> class.
		/// </summary>
		public RecursionException()
			: base("The recursion was detected.")
		{
		}
		#endregion
	}
	#endregion
}
