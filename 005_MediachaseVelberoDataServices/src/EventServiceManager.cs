/*
 * Declares an empty public class with only a parameterless constructor; it holds no state and does
 * nothing when constructed.
 */
#region Using directives
using System.Xml.XPath;
using Mediachase.Velbero.Data;
using Mediachase.Velbero.Data.Meta;
using Mediachase.Velbero.Data.Meta.Management;
using Mediachase.Velbero.Data.Sql.Management;
using Mediachase.Velbero.Data.Sql;

#endregion

namespace Mediachase.Velbero.Data.Services
{
    public class EventServiceManager
    {
        public EventServiceManager()
        {

        }
    }
}
