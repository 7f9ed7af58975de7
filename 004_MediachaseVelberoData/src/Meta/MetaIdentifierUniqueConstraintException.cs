using System;

namespace Mediachase.Velbero.Data.Meta
{
	/// <summary>
	/// Thrown when an identifier value is saved that another identifier already has (the unique
	/// index IX_mcmd_MetaIdentifier is broken).
	/// </summary>
	public class MetaIdentifierUniqueConstraintException : MetaObjectException
	{
		#region MetaIdentifierUniqueConstraintException()
		/// <summary>
		/// Initializes a new instance of the <see cref="MetaIdentifierUniqueConstraintException"/> class.
		/// </summary>
		public MetaIdentifierUniqueConstraintException()
			: base("The identifier value is not unique.")
		{
		}
		#endregion
	}
}
