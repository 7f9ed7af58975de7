using System.Collections.Generic;

namespace Mediachase.Velbero.Data.Meta.Management.SqlSerialization
{
	/// <summary>
	/// Maps the stored view row ids to their names; Serialize uses it to find views that were
	/// removed.
	/// </summary>
	public static class MetaViewId
	{
		public static Dictionary<int, string> GetIds()
		{
			Dictionary<int, string> retVal = new Dictionary<int, string>();

			foreach (mcmd_MetaViewRow row in mcmd_MetaViewRow.List())
			{
				retVal.Add(row.PrimaryKeyId.Value, row.Name);
			}

			return retVal;
		}
	}
}
