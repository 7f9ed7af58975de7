/*
 * Declares an internal class that holds no state and has only an empty constructor.
 */
namespace Mediachase.Velbero.Data.Sql.Management
{
    class DatabaseCollection
    {
        #region Constructor
        public DatabaseCollection()
        {
        }
        #endregion
    }
}
