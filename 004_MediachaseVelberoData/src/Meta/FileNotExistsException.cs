/*
 * Exception for a stored file that cannot be found; FileInfo's Guid constructor throws it, with
 * the default message, whenever the FileUID lookup returns anything other than exactly one row.
 */
using System;
using System.Runtime.Serialization;

namespace Mediachase.Velbero.Data.Meta
{
	[Serializable]
	public class FileNotExistsException : MetaException
	{

		//
		// For guidelines regarding the creation of new exception types, see
		//    http://msdn.microsoft.com/library/default.asp?url=/library/en-us/cpgenref/html/cpconerrorraisinghandlingguidelines.asp
		// and
		//    http://msdn.microsoft.com/library/default.asp?url=/library/en-us/dncscol/html/csharp07192001.asp
		//

		public FileNotExistsException()
			: base("The file not exists.")
		{
		}
		public FileNotExistsException(string message) : base(message)
		{
		}
		public FileNotExistsException(string message, Exception inner) : base(message, inner)
		{
		}
		/// <summary>
		/// Serialization constructor, used when the exception is rebuilt from a SerializationInfo.
		/// </summary>
		protected FileNotExistsException(
		  SerializationInfo info,
		  StreamingContext context)
			: base(info, context)
		{
		}
	}
}
