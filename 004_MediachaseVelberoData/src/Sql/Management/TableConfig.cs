namespace Mediachase.Velbero.Data.Sql.Management
{
    using System.Collections.Generic;

	/// <summary>
    /// Represents table configuration. Is used to specify primary, extended and joined tables for generation of CRUD statements or SubTable. Also keeps information about computed columns.
	/// </summary>
	public class TableConfig
	{
		/// <summary>
		/// Gets or sets the owner of injected table.
		/// </summary>
		/// <value>The owner.</value>
		public object Owner 
        {
            // Stored only; nothing in this class reads it.
            get { return _owner; }
            set { _owner = value; }
        }
		private Table _primary;
		private object _owner = null;

		/// <summary>
		/// Gets or sets the primary table.
		/// </summary>
		/// <value>The primary table.</value>
		public Table Primary
		{
			get { return _primary; }
			set { _primary = value; }
		}

		/// <summary>
		/// Extended, Joined, ComputedColumns and SubConfigs have no setters. Callers change them in
		/// place through the returned lists.
		/// </summary>
		private List<Table> _extended = new List<Table>();

        /// <summary>
        /// Gets the extended tables.
        /// </summary>
        /// <value>The extended tables.</value>
		public List<Table> Extended
		{
			get
			{
				return _extended;
			}
		}

		private List<JoinedTable> _joined = new List<JoinedTable>();

        /// <summary>
        /// Gets the joined tables.
        /// </summary>
        /// <value>The joined tables.</value>
		public List<JoinedTable> Joined
		{
			get
			{
				return _joined;
			}
		}

		private List<ComputedColumn> _computedColumns = new List<ComputedColumn>();

        /// <summary>
        /// Gets the computed columns.
        /// </summary>
        /// <value>The computed columns.</value>
		public List<ComputedColumn> ComputedColumns
		{
			get { return _computedColumns; }
		}

		private List<SubTableConfig> _subConfigs = new List<SubTableConfig>();

        /// <summary>
        /// Gets a list of sub configurations.
        /// </summary>
        /// <value>The sub configs.</value>
		public List<SubTableConfig> SubConfigs
		{
			get { return _subConfigs; }
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="TableConfig"/> class.
		/// </summary>
		public TableConfig()
		{

		}

		/// <summary>
		/// Initializes a new instance of the <see cref="TableConfig"/> class.
		/// </summary>
		/// <param name="primaryTable">The primary table.</param>
		/// <param name="extendedTables">The extended tables.</param>
		/// <param name="joinedTables">The joined tables.</param>
		public TableConfig(Table primaryTable, Table[] extendedTables, JoinedTable[] joinedTables)
		{
			_primary = primaryTable;
			// AddRange throws on a null array, so callers must pass empty arrays rather than null.
			_extended.AddRange(extendedTables);
			_joined.AddRange(joinedTables);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="TableConfig"/> class.
		/// </summary>
		/// <param name="primaryTable">The primary table.</param>
		/// <param name="extendedTables">The extended tables.</param>
		public TableConfig(Table primaryTable, params Table[] extendedTables)
		{
			_primary = primaryTable;
			_extended.AddRange(extendedTables);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="TableConfig"/> class.
		/// </summary>
		/// <param name="primaryTable">The primary table.</param>
		public TableConfig(Table primaryTable)
		{
			_primary = primaryTable;
		}

        /// <summary>
        /// Gets the configuration of sub table by specified prefix.
        /// </summary>
        /// <param name="prefix">The prefix.</param>
        /// <returns></returns>
        public SubTableConfig GetSubConfig(string prefix)
        {
            foreach (SubTableConfig subConfig in SubConfigs)
            {
                // The prefix match is exact and case-sensitive. The first sub config with that
                // prefix wins, and null is returned when none matches.
                if (subConfig.Prefix == prefix)
                    return subConfig;
            }
            return null;
        }
	}
}
