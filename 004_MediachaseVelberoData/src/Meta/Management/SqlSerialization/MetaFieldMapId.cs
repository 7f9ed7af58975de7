/*
 * Translates between meta field map names and their primary key ids by reading mcmd_MetaFieldMap
 * rows. The single lookups filter on one column, and the dictionary builders load every row.
 */
using System.Data.SqlClient;
using System.Collections.Generic;

namespace Mediachase.Velbero.Data.Meta.Management.SqlSerialization
{
    public static class MetaFieldMapId
    {
        public static string GetName(int Id)
        {
            FilterElement[] filters = new FilterElement[] { FilterElement.EqualElement("MetaFieldMapId", Id) };
            mcmd_MetaFieldMapRow[] rows = mcmd_MetaFieldMapRow.List(filters);
            // Any result other than exactly one row, whether zero or several, gives null.
            if (rows.Length == 1)
                return rows[0].Name;
            else
                return null;
        }

        public static int GetId(string metaFieldMapName)
        {
            FilterElement[] filters = new FilterElement[] { FilterElement.EqualElement("Name", metaFieldMapName) };
            mcmd_MetaFieldMapRow[] rows = mcmd_MetaFieldMapRow.List(filters);
            // Returns -1 as the not-found value when no row or more than one row has this name.
            if (rows.Length == 1)
                return rows[0].PrimaryKeyId.Value;
            else
                return -1;
        }

        public static Dictionary<int, string> GetIds()
        {
            Dictionary<int, string> retVal = new Dictionary<int, string>();
            mcmd_MetaFieldMapRow[] rows = mcmd_MetaFieldMapRow.List();
            foreach (mcmd_MetaFieldMapRow row in rows)
            {
                // Dictionary.Add throws ArgumentException if two rows share an id.
                retVal.Add(row.PrimaryKeyId.Value, row.Name);
            }
            return retVal;
        }

        public static Dictionary<string, int> GetNames()
        {
            Dictionary<string, int> retVal = new Dictionary<string, int>();
            mcmd_MetaFieldMapRow[] rows = mcmd_MetaFieldMapRow.List();
            foreach (mcmd_MetaFieldMapRow row in rows)
            {
                // Two rows with the same name would make Add throw here, and no partial dictionary
                // is returned.
                retVal.Add(row.Name, row.PrimaryKeyId.Value);
            }
            return retVal;
        }
    }
}
