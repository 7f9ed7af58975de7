/*
 * Builds a map from row id to field name for the stored field rows whose MetaClassId equals the
 * given class id. Serialize uses it to find stale fields to delete.
 */
using System.Collections.Generic;

namespace Mediachase.Velbero.Data.Meta.Management.SqlSerialization
{
	public static class MetaFieldId
	{
		public static Dictionary<int, string> GetIds(int metaClassId)
		{
			Dictionary<int, string> list = new Dictionary<int, string>();

			foreach (mcmd_MetaFieldRow row in mcmd_MetaFieldRow.List(FilterElement.EqualElement("MetaClassId", metaClassId)))
			{
				list.Add(row.PrimaryKeyId.Value, row.Name);
			}

			return list;
		}
	}
}
