/*
 * Read-only record of one primary key column: the owning table, the column name, its KeySeq value
 * and the key's name, all fixed by the constructor.
 */
using System;

namespace Mediachase.Velbero.Data.Sql.Management
{
	[Serializable]
    public class PrimaryKey
	{
		private Table _ownerTable;
		private string _columnName;
		private short _keySeq;
		private string _name;

		public PrimaryKey(Table ownerTable, string columnName, short keySeq, string name)
		{
			_ownerTable = ownerTable;
			_columnName = columnName;
			_keySeq = keySeq;
			_name = name;
		}

		public Table OwnerTable
		{
			get
			{
				return _ownerTable;
			}
		}

		/// <exclude />
		public string Name
		{
			get
			{
				return _name;
			}
		}

		/// <exclude />
		public string ColumnName
		{
			get
			{
				return _columnName;
			}
		}

		/// <exclude />
		public short KeySeq
		{
			get
			{
				return _keySeq;
			}
		}
	}
}
