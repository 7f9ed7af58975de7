/*
 * Holds what DataRowReader reads: primary rows, a name-to-relation map for direct or related
 * columns, a name-to-info map for joined columns, and joined rows grouped by the integer value of
 * the Key column. One constructor sets the key and both maps, leaving rows to be assigned later
 * through PrimaryRows and JoinedRows. The other constructor sets only the rows.
 */
using System;
using System.Collections.Generic;
using System.Data;

using Mediachase.Velbero.Data.Meta;
using Mediachase.Velbero.Data.Meta.Management;
using Mediachase.Velbero.Data.Sql;
using Mediachase.Velbero.Data.Sql.Management;

namespace Mediachase.Velbero.Data
{
	internal class McTableConfigRows
	{
		private TableConfig _config = null;
		private string _key = String.Empty;
		/// <summary>
		/// A null relation value means the column is read from the primary row itself.
		/// </summary>
		private Dictionary<string, DataRelation> _columns = null;
		private Dictionary<string, JoinedColumnInfo> _joinedColumns = null;
		private DataRow[] _primaryRows = null;
		/// <summary>
		/// Keyed by the primary row's Key column value cast to int.
		/// </summary>
		private Dictionary<int, DataRow[]> _joined = null;

		public string Key
		{
			get { return _key; }
		}
		public DataRow[] PrimaryRows
		{
			get { return _primaryRows; }
			set { _primaryRows = value; }
		}

		public Dictionary<int, DataRow[]> JoinedRows
		{
			get { return _joined; }
			internal set { _joined = value; }
		}

		public Dictionary<string, DataRelation> Columns
		{
			get { return _columns; }
		}

		public Dictionary<string, JoinedColumnInfo> JoinedColumns
		{
			get { return _joinedColumns; }
		}

		/// <summary>
		/// PrimaryRows must be assigned before this is read.
		/// </summary>
		public int Length
		{
			get { return _primaryRows.Length; }
		}

		internal McTableConfigRows(TableConfig config, string key, Dictionary<string, DataRelation> columns,
									Dictionary<string, JoinedColumnInfo> joinedColumns)
		{
			_key = key;
			_config = config;
			_columns = columns;
			_joinedColumns = joinedColumns;
		}

		internal McTableConfigRows(DataRow[] primaryRows)
		{
			_primaryRows = primaryRows;
		}
	}
}
