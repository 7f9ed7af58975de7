using System;

namespace Mediachase.Velbero.Data.Sql
{
	/// <summary>
	/// Specifies access rights when opening SqlBlob.
	/// </summary>
	[Flags]
	public enum SqlBlobAccess
	{
		/// <summary>
		/// Your application has read access to the database.
		/// </summary>
		Read = 0x00000001,
		/// <summary>
		/// Your application has write access to the database.
		/// </summary>
		Write = 0x00000002,
		/// <summary>
		/// Your application has read/write access to the database.
		/// </summary>
		ReadWrite = Read | Write,
	}
}
