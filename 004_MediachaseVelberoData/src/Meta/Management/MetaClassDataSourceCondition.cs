using System;

namespace Mediachase.Velbero.Data.Meta.Management
{
	/// <summary>
	/// Represents one filtering condition of a meta class data source, the item type of
	/// <see cref="MetaClassDataSourceConditionCollection"/>. No code reads or writes a condition's
	/// content yet, so it has no members of its own.
	/// </summary>
	[Serializable]
	public class MetaClassDataSourceCondition
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="MetaClassDataSourceCondition"/> class.
		/// </summary>
		public MetaClassDataSourceCondition()
		{
		}
	}
}
