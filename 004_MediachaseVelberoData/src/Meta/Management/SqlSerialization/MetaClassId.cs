/*
 * Looks up meta class names and ids in the stored meta class rows, running one query per call and
 * returning either a single match or a map of the whole table.
 */
using System.Collections.Generic;

namespace Mediachase.Velbero.Data.Meta.Management.SqlSerialization
{
    public static class MetaClassId
    {
        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <param name="Id">The id.</param>
        /// <returns></returns>
        public static string GetName(int Id)
        {
            mcmd_MetaClassRow[] rows = mcmd_MetaClassRow.List(FilterElement.EqualElement("MetaClassId", Id));

            // Zero matching rows and several matching rows both give null.
            if (rows.Length == 1)
                return rows[0].Name;

            return null;
        }

        /// <summary>
        /// Gets the id.
        /// </summary>
        /// <param name="metaClassName">Name of the meta class.</param>
        /// <returns></returns>
        public static int GetId(string metaClassName)
        {
            mcmd_MetaClassRow[] rows = mcmd_MetaClassRow.List(FilterElement.EqualElement("Name", metaClassName));

            // Returns -1 instead of throwing when no row, or more than one row, has this name.
            if (rows.Length == 1)
                return rows[0].PrimaryKeyId.Value;

            return -1;
        }

        /// <summary>
        /// Gets the ids.
        /// </summary>
        /// <returns></returns>
        public static Dictionary<int, string> GetIds()
        {
            Dictionary<int, string> retVal = new Dictionary<int, string>();

            // An empty table gives an empty dictionary; Dictionary.Add throws ArgumentException if
            // two rows share an id.
            foreach (mcmd_MetaClassRow row in mcmd_MetaClassRow.List())
            {
                retVal.Add(row.PrimaryKeyId.Value, row.Name);
            }

            return retVal;
        }

        /// <summary>
        /// Gets the names.
        /// </summary>
        /// <returns></returns>
        public static Dictionary<string, int> GetNames()
        {
            Dictionary<string, int> retVal = new Dictionary<string, int>();

            foreach (mcmd_MetaClassRow row in mcmd_MetaClassRow.List())
            {
                // Two rows with the same name make Add throw ArgumentException, so this map needs
                // names to be unique.
                retVal.Add(row.Name, row.PrimaryKeyId.Value);
            }

            return retVal;
        }
    }
}
