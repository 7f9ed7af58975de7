namespace Mediachase.Velbero.Data.Sql.Management
{
	using System;
	using System.Collections;
	using System.Data.SqlClient;

	/// <summary>
	/// Describes a foreign key between a primary-key table and a foreign-key table. The column
	/// arrays are stored by reference, so later edits to the caller's array show through the
	/// properties.
	/// </summary>
	[Serializable]
	public class Relationship
	{
		private string _pkTable;
		private string _pkName;
		private string[] _pkColumns;
		private string _fkTable;
		private string _fkName;
		private string[] _fkColumns;
		private bool _cascadeDelete = false;


		/// <summary>
		/// Initializes a new instance of the <see cref="Relationship"/> class.
		/// </summary>
		/// <param name="pkTable">The pk table.</param>
		/// <param name="pkName">Name of the pk.</param>
		/// <param name="pkColumns">The pk columns.</param>
		/// <param name="fkTable">The fk table.</param>
		/// <param name="fkName">Name of the fk.</param>
		/// <param name="fkColumns">The fk columns.</param>
		/// <param name="cascadeDelete">if set to <c>true</c> [cascade delete].</param>
		public Relationship(string pkTable, string pkName, string[] pkColumns, string fkTable, string fkName, string[] fkColumns, bool cascadeDelete)
		{
			_pkTable = pkTable;
			_pkName = pkName;
			_pkColumns = pkColumns;
			_fkTable = fkTable;
			_fkName = fkName;
			_fkColumns = fkColumns;
			_cascadeDelete = cascadeDelete;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Relationship"/> class.
		/// </summary>
		/// <param name="pkTable">The pk table.</param>
		/// <param name="pkName">Name of the pk.</param>
		/// <param name="pkColumn">The pk column.</param>
		/// <param name="fkTable">The fk table.</param>
		/// <param name="fkName">Name of the fk.</param>
		/// <param name="fkColumn">The fk column.</param>
		/// <param name="cascadeDelete">if set to <c>true</c> [cascade delete].</param>
		public Relationship(string pkTable, string pkName, string pkColumn, string fkTable, string fkName, string fkColumn, bool cascadeDelete)
		{
			_pkTable = pkTable;
			_pkName = pkName;
			// The single-column form wraps each column in a one-element array. That is the only
			// shape RelationCollection.Get can match.
			_pkColumns = new string[] { pkColumn };
			_fkTable = fkTable;
			_fkName = fkName;
			_fkColumns = new string[] { fkColumn };
			_cascadeDelete = cascadeDelete;
		}

		/// <summary>
		/// Gets the name of the pk.
		/// </summary>
		/// <value>The name of the pk.</value>
		public string PrimaryKeyTable
		{
			get { return _pkTable; }
		}

		/// <summary>
		/// Gets the name of the pk.
		/// </summary>
		/// <value>The name of the pk.</value>
		public string PrimaryKeyName
		{
			get { return _pkName; }
		}

		/// <summary>
		/// Gets the pk key columns.
		/// </summary>
		/// <value>The pk key columns.</value>
		public string[] PrimaryKeyColumns
		{
			get { return _pkColumns; }
            // The setter is internal, so only this assembly can replace the column list after
            // construction.
            internal set { _pkColumns = value; }
		}

		/// <summary>
		/// Gets the name of the fk.
		/// </summary>
		/// <value>The name of the fk.</value>
		public string ForeignKeyTable
		{
			get { return _fkTable; }
		}

		/// <summary>
		/// Gets the name of the fk.
		/// </summary>
		/// <value>The name of the fk.</value>
		public string ForeignKeyName
		{
			get { return _fkName; }
		}

		/// <summary>
		/// Gets the fk column names.
		/// </summary>
		/// <value>The fk column names.</value>
		public string[] ForeignKeyColumns
		{
			get { return _fkColumns; }
            internal set { _fkColumns = value; }
		}

        /// <summary>
        /// Gets a value indicating whether [cascade delete].
        /// </summary>
        /// <value><c>true</c> if [cascade delete]; otherwise, <c>false</c>.</value>
		public bool CascadeDelete
		{
			get { return _cascadeDelete; }
		}
	}

	/// <summary>
	/// Read-only to outside code; only AddInternal and RemoveInternal, inside this assembly, change
	/// the contents.
	/// </summary>
	public class RelationCollection : ReadOnlyCollectionBase
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="RelationCollection"/> class.
		/// </summary>
		public RelationCollection() { }


		/// <summary>
		/// Adds the internal.
		/// </summary>
		/// <param name="relation">The relation.</param>
		internal void AddInternal(Relationship relation)
		{
			InnerList.Add(relation);
		}


        /// <summary>
        /// Gets the <see cref="Relationship"/> at the specified index.
        /// </summary>
        /// <value></value>
        /// <returns></returns>
		public Relationship this[int index]
		{
			get { return (Relationship)InnerList[index]; }
		}

        /// <summary>
        /// Gets the <see cref="Relationship"/> with the specified name.
        /// </summary>
        /// <value></value>
        /// <returns></returns>
		public Relationship this[string name]
		{
			get
			{
				// Goes through IndexOf(string), so the name is matched against ForeignKeyName
				// ignoring case. Returns the first match, or null when there is none.
				int fIindex = this.IndexOf(name);
				if (fIindex != -1)
					return this[fIindex];
				else
					return null;
			}
		}

        /// <summary>
        /// Indexes the of.
        /// </summary>
        /// <param name="relation">The relation.</param>
        /// <returns></returns>
		public int IndexOf(Relationship relation)
		{
			return InnerList.IndexOf(relation);
		}

        /// <summary>
        /// Indexes the of.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns></returns>
		public int IndexOf(string name)
		{
			for (int i = 0; i < InnerList.Count; i++)
			{
				// Matches on ForeignKeyName, not PrimaryKeyName, ignoring case under the current
				// culture. A null name matches a relation whose ForeignKeyName is null.
				if (string.Compare(this[i].ForeignKeyName, name, true) == 0)
					return i;
			}
			return -1;
		}

        /// <summary>
        /// Determines whether the specified name contains.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>
        /// 	<c>true</c> if the specified name contains; otherwise, <c>false</c>.
        /// </returns>
		public bool Contains(string name)
		{
			return IndexOf(name) != -1;
		}

        /// <summary>
        /// Determines whether the specified relation contains.
        /// </summary>
        /// <param name="relation">The relation.</param>
        /// <returns>
        /// 	<c>true</c> if the specified relation contains; otherwise, <c>false</c>.
        /// </returns>
		public bool Contains(Relationship relation)
		{
			// Relationship does not override Equals, so this is a reference check. A new instance
			// with identical fields is not found. The same holds for IndexOf(Relationship) and
			// RemoveInternal.
			return InnerList.Contains(relation);
		}

		/// <summary>
		/// Removes the internal.
		/// </summary>
		/// <param name="relation">The relation.</param>
		internal void RemoveInternal(Relationship relation)
		{
			InnerList.Remove(relation);
		}

        /// <summary>
        /// Gets the specified pk table.
        /// </summary>
        /// <param name="pkTable">The pk table.</param>
        /// <param name="pkColumn">The pk column.</param>
        /// <param name="fkTable">The fk table.</param>
        /// <param name="fkColumn">The fk column.</param>
        /// <returns></returns>
		public Relationship Get(string pkTable, string pkColumn, string fkTable, string fkColumn)
		{
			foreach (Relationship r in this)
			{
				// Only single-column relationships can match. Table and column names are compared
				// case-sensitively here, unlike in IndexOf(string).
				if (r.PrimaryKeyTable == pkTable && r.ForeignKeyTable == fkTable &&
					r.PrimaryKeyColumns.Length == 1 && r.ForeignKeyColumns.Length == 1 &&
					r.PrimaryKeyColumns[0] == pkColumn && r.ForeignKeyColumns[0] == fkColumn)
					return r;
			}
			return null;
		}
	}
}
