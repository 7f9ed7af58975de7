/*
 * Pairs a joined column with its joined table, so DataRowReader can take the table name from the
 * table and the column name from the column.
 */
namespace Mediachase.Velbero.Data
{
	internal class JoinedColumnInfo
	{
		public Mediachase.Velbero.Data.Sql.Management.JoinedColumn column = null;
		public Mediachase.Velbero.Data.Sql.Management.JoinedTable table = null;

		internal JoinedColumnInfo(Mediachase.Velbero.Data.Sql.Management.JoinedColumn column,
									Mediachase.Velbero.Data.Sql.Management.JoinedTable table)
		{
			this.column = column;
			this.table = table;
		}
	}
}
