using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Text;
using System.Data.SqlClient;
using System.Collections;
using Mediachase.Velbero.Data.Sql;
using System.Text.RegularExpressions;
using Mediachase.Velbero.Data.Sql.Management;
namespace Mediachase.Velbero.Data.Sql
{
	/// <summary>
	/// Provides the builder of Select SQL query
	/// </summary>
	public class SelectCommandBuilder : IDisposable
	{
		/// <summary>
		/// Table configuration
		/// </summary>
		private Mediachase.Velbero.Data.Sql.Management.TableConfig _config;
		/// <summary>
		/// Collection of filters
		/// </summary>
		private FilterElementCollection _filters;
		/// <summary>
		/// Collection of sortings
		/// </summary>
		private SortingElementCollection _sorting;
		/// <summary>
		/// Custom Select Fields
		/// </summary>
		private string _customSelectFields;

		/// <summary>
		/// Occurs when builder starts to compose a query
		/// </summary>
		public static event EventHandler WritingQuery;
		/// <summary>
		/// Occurs when builder completes to compose a query
		/// </summary>
		public static event EventHandler WroteQuery;

		/// <summary>
		/// Occurs when builder starts to write a select section of a query
		/// </summary>
		public static event EventHandler CreatingSelectSection;
		/// <summary>
		/// Occurs when builder completes to write a select section of a query
		/// </summary>
		public static event EventHandler CreatedSelectSection;
		/// <summary>
		/// Occurs when builder starts to write a from section of a query
		/// </summary>
		public static event EventHandler CreatingFromSection;
		/// <summary>
		/// Occurs when builder completes to write a from section of a query
		/// </summary>
		public static event EventHandler CreatedFromSection;
		/// <summary>
		/// Occurs when builder starts to write a where section of a query
		/// </summary>
		public static event EventHandler CreatingWhereSection;
		/// <summary>
		/// Occurs when builder completes to write a where section of a query
		/// </summary>
		public static event EventHandler CreatedWhereSection;
		/// <summary>
		/// Occurs when builder starts to write a order by section of a query
		/// </summary>
		public static event EventHandler CreatingOrderSection;
		/// <summary>
		/// Occurs when builder completes to write a order by section of a query
		/// </summary>
		public static event EventHandler CreatedOrderSection;

		private void RaiseEvent(EventHandler eventHadler)
		{
			// The delegate is a copy held in the parameter, so the null check and the call see the
			// same handlers. The events are static, so a handler receives every builder as sender.
			if (eventHadler != null)
				eventHadler(this, EventArgs.Empty);
		}




		/// <summary>
		/// Maps JOIN condition to table alias name
		/// </summary>
		private Dictionary<string, string> _tableAlias = new Dictionary<string, string>();
		/// <summary>
		/// Maps LEFT JOIN condition to LEFT JOIN's table alias name
		/// </summary>
		private Dictionary<string, string> _leftJoins = new Dictionary<string, string>();
		/// <summary>
		/// Max count of returning records
		/// </summary>
		private int _maxCount = int.MaxValue;
		/// <summary>
		/// SQL Script which is the current outcome
		/// </summary>
		private SqlScript _script = new SqlScript();
		/// <summary>
		/// Collections prefixes, which should be inserted 
		/// before main query (in prefix order)
		/// </summary>
		private StringCollection _spBodyPrefix = new StringCollection();
		/// <summary>
		/// Collections postfixes, which should be inserted 
		/// after main query (in postfix order)
		/// </summary>
		private StringCollection _spBodyPostfix = new StringCollection();
		/// <summary>
		/// The start of the parameter names, followed by the parameter's number
		/// </summary>
		private string _parameterPrefix = "@Param";


		/// <summary>
		/// Default ctor
		/// </summary>
		public SelectCommandBuilder()
		{
			// With no TableConfig, filter sources are written without alias resolution. This is
			// the form GetFilterElementString uses.
			_config = null;

			_filters = new FilterElementCollection();
			_sorting = new SortingElementCollection();
		}

		/// <summary>
		/// Initializes a new instance of SelectCommandBuilder class
		/// </summary>
		/// <param name="tableName">Table name</param>
		public SelectCommandBuilder(string tableName)
		{
			if (tableName == null)
				throw new ArgumentNullException("tableName");

			Table entityTable = SqlContext.Current.GetTable(tableName);
			_config = new Mediachase.Velbero.Data.Sql.Management.TableConfig(entityTable);
			
			_filters = new FilterElementCollection();
			_sorting = new SortingElementCollection();
		}
		/// <summary>
		/// Initializes a new instance of SelectCommandBuilder class
		/// </summary>
		/// <param name="tableName">Table name</param>
		/// <param name="filters">Table filters</param>
		/// <param name="sorting">Sorting elements</param>
		public SelectCommandBuilder(string tableName, FilterElementCollection filters, SortingElementCollection sorting)
		{
			if (tableName == null)
				throw new ArgumentNullException("tableName");

			Table entityTable = SqlContext.Current.GetTable(tableName);
			_config = new Mediachase.Velbero.Data.Sql.Management.TableConfig(entityTable);

			// Null collections are replaced with empty ones, so the Count checks in WriteQuery
			// always have a collection.
			_filters = (filters != null) ? filters : new FilterElementCollection();
			_sorting = (sorting != null) ? sorting : new SortingElementCollection();
		}
		/// <summary>
		/// Initializes a new instance of SelectCommandBuilder class
		/// </summary>
		/// <param name="config">Table configuration</param>
		/// <param name="filters">Table filters</param>
		/// <param name="sorting">Sorting elements</param>
		public SelectCommandBuilder(TableConfig config, FilterElementCollection filters, SortingElementCollection sorting)
		{
			if (config == null)
				throw new ArgumentNullException("config");

			_config = config;

			_filters = (filters != null) ? filters : new FilterElementCollection();
			_sorting = (sorting != null) ? sorting : new SortingElementCollection();
		}
		/// <summary>
		/// Initializes a new instance of SelectCommandBuilder class
		/// </summary>
		/// <param name="config">Table configuration</param>
		public SelectCommandBuilder(TableConfig config)
		{
			if (config == null)
				throw new ArgumentNullException("config");

			_config = config;

			_filters = new FilterElementCollection();
			_sorting = new SortingElementCollection();
		}

		/// <summary>
		/// Clears this instance of SelectCommandBuilder class.
		/// </summary>
		public void Clear()
		{
			// Only the script and the alias and join maps are reset. Prefixes, Postfixes, Filters,
			// Sorting and MaxCount are kept.
			Script.Clear();
			_tableAlias.Clear();
			_leftJoins.Clear();
		}

		/// <summary>
		/// Builds SQL Query.
		/// </summary>
		/// <remarks>Call this method to get the actual SQL Query.</remarks>
		public void Build()
		{
			WriteQuery();
			// Build appends to whatever the script already holds, so call Clear before building
			// again. Each prefix is inserted at position 0, so the last prefix added ends up
			// first: prefixes [A, B] give "BA" + query. Postfixes keep their collection order.
			foreach (string prefix in Prefixes)
				Script.Text.Insert(0, prefix);
			foreach (string postfix in Postfixes)
				Script.Text.Append(postfix);
		}

		/// <summary>
		/// Gets the table alias based on a relationship.
		/// </summary>
		/// <param name="prefix">Table name prefix</param>
		/// <param name="relationship">The relationship.</param>
		/// <returns>The actual table alias</returns>
		public string GetTableAlias(string prefix, Relationship relationship)
		{
			// The key is the prefix followed by "PkTable.PkCol=FkTable.FkCol". Only the first key
			// column takes part. The mirrored key is also checked so the same join found from
			// either side reuses one alias.
			string tableNameFK1 = String.Format(CultureInfo.InvariantCulture, "{4}{0}.{1}={2}.{3}", relationship.PrimaryKeyTable, relationship.PrimaryKeyColumns[0], relationship.ForeignKeyTable, relationship.ForeignKeyColumns[0], prefix);
			//this alias exist already?
			if (_tableAlias.ContainsKey(tableNameFK1))
				return _tableAlias[tableNameFK1];
			else
			{
				string tableNameFK2 = String.Format(CultureInfo.InvariantCulture, "{4}{2}.{3}={0}.{1}", relationship.PrimaryKeyTable, relationship.PrimaryKeyColumns[0], relationship.ForeignKeyTable, relationship.ForeignKeyColumns[0], prefix);
				if (_tableAlias.ContainsKey(tableNameFK2))
					return _tableAlias[tableNameFK2];
				else
				{
					// create new one
					string tableName = String.Format(CultureInfo.InvariantCulture, "t{0:00}", _tableAlias.Count + 1);
					// Both directions of the condition map to one alias, so Count grows by two per
					// relationship while table-name keys add one. On a fresh builder the primary
					// table gets t01 (Count 1), the first relationship gets t02 (Count 3), and the
					// next new alias is t04.
					_tableAlias.Add(tableNameFK1, tableName);
					_tableAlias.Add(tableNameFK2, tableName);
					return tableName;
				}
			}
		}

		/// <summary>
		/// Sets the table alias based on a relationship.
		/// </summary>
		/// <param name="prefix">Table name prefix</param>
		/// <param name="relationship">The relationship.</param>
		/// <param name="alias">The table alias.</param>
		private void SetTableAlias(string prefix, Relationship relationship, string alias)
		{
			string tableNameFK1 = String.Format(CultureInfo.InvariantCulture, "{4}{0}.{1}={2}.{3}", relationship.PrimaryKeyTable, relationship.PrimaryKeyColumns[0], relationship.ForeignKeyTable, relationship.ForeignKeyColumns[0], prefix);
			string tableNameFK2 = String.Format(CultureInfo.InvariantCulture, "{4}{2}.{3}={0}.{1}", relationship.PrimaryKeyTable, relationship.PrimaryKeyColumns[0], relationship.ForeignKeyTable, relationship.ForeignKeyColumns[0], prefix);
			_tableAlias.Add(tableNameFK1, alias);
			_tableAlias.Add(tableNameFK2, alias);
		}

		/// <summary>
		/// Gets the table alias based on table name.
		/// </summary>
		/// <param name="prefix"></param>
		/// <param name="tableName"></param>
		/// <returns>The actual table alias</returns>
		public string GetTableAlias(string prefix, string tableName)
		{
			// The key is prefix and table name joined with no separator, so the same table under
			// different prefixes gets separate aliases.
			if (_tableAlias.ContainsKey(prefix + tableName))
				return _tableAlias[prefix + tableName];
			else
			{
				// create new one
				string alias = String.Format(CultureInfo.InvariantCulture, "t{0:00}", _tableAlias.Count + 1);
				_tableAlias.Add(prefix + tableName, alias);
				return alias;
			}
		}

		/// <summary>
		/// Gets the info about the <see paramref="sourceName" /> field.
		/// </summary>
		/// <param name="sourceName">Name of the source.</param>
		/// <param name="columnName">Name of the column.</param>
		/// <param name="alias">The alias of table.</param>
		public void GetSourceInfo(string sourceName,
			out string columnName,
			out string alias)
		{
			// The root search starts with an empty prefix. An unknown source throws
			// MetaObjectException instead of returning nulls.
			if (!GetSourceInfo(sourceName, out columnName, out alias, string.Empty, TableConfig))
				throw new Mediachase.Velbero.Data.Meta.MetaObjectException(String.Format(CultureInfo.InvariantCulture, "Unknown sourceName = '{0}'", sourceName));
		}

		/// <summary>
		/// Recursively gets the info about the <see paramref="sourceName" /> field.
		/// </summary>
		/// <param name="sourceName">Name of the source.</param>
		/// <param name="columnName">Name of the column.</param>
		/// <param name="alias">The alias of table.</param>
		/// <param name="prefix"></param>
		/// <param name="tableConfig">Table configuration</param>
		/// <returns>true if field have been found</returns>
		private bool GetSourceInfo(
			string sourceName,
			out string columnName,
			out string alias,
			string prefix,
			Mediachase.Velbero.Data.Sql.Management.TableConfig tableConfig)
		{
			//try to find in primary table
			if (tableConfig.Primary.Columns.Contains(sourceName))
			{
				columnName = sourceName;
				alias = GetTableAlias(prefix, tableConfig.Primary.Name);
				return true;
			}

			//try to find in extended tables
			foreach (Mediachase.Velbero.Data.Sql.Management.Table extendedTable in tableConfig.Extended)
			{
				if (extendedTable.Columns.Contains(sourceName))
				{
					columnName = sourceName;
					alias = GetTableAlias(prefix, extendedTable.Name);
					return true;
				}
			}

			//try to find in joined tables
			for (int i = 0; i < tableConfig.Joined.Count; i++)
			{
				JoinedTable joinedTable = tableConfig.Joined[i];
				foreach (Mediachase.Velbero.Data.Sql.Management.JoinedColumn joinedColumn in joinedTable.Columns)
				{
					// Joined columns are found by their output alias, but the returned column name
					// is the real column in the joined table.
					if (joinedColumn.Alias == sourceName)
					{
						columnName = joinedColumn.Name;
						alias = GetTableAlias(prefix, joinedTable.Relation);
						return true;
					}
				}
			}

			//try to find in sub tables
			foreach (Mediachase.Velbero.Data.Sql.Management.SubTableConfig subConfig in tableConfig.SubConfigs)
			{
				string newPrefix = CreateNewPrefix(prefix, subConfig);
				// A sub-table source carries the sub prefix. "A_City" is matched by prefix "A_"
				// and searched for as "City" in the sub config. Search order is primary, extended,
				// joined, subs, and the first match wins.
				if (sourceName.StartsWith(newPrefix))
				{
					string sub = sourceName.Substring(newPrefix.Length);
					if (GetSourceInfo(sub, out columnName, out alias, newPrefix, subConfig.TableConfig))
						return true;
				}
			}

			columnName = null;
			alias = null;

			return false;
		}







		#region Internal Properties

		/// <summary>
		/// Gets or sets the SQL Script which is the current outcome.
		/// </summary>
		/// <value>The script.</value>
		public SqlScript Script
		{
			get { return _script; }
			set { _script = value; }
		}

		/// <summary>
		/// Gets the collection of query prefixes.
		/// </summary>
		/// <remarks>
		/// This collection of strings is inserted at the begining of query string before everything else.
		/// </remarks>
		public StringCollection Prefixes
		{
			get { return _spBodyPrefix; }
		}

		/// <summary>
		/// Gets the collection of query postfixes.
		/// </summary>
		/// <remarks>
		/// This collection of strings is appended to the end of query string.
		/// </remarks>
		public StringCollection Postfixes
		{
			get { return _spBodyPostfix; }
		}

		#endregion

		/// <summary>
		/// Gets the table configurations.
		/// </summary>
		/// <value>The config.</value>
		public Mediachase.Velbero.Data.Sql.Management.TableConfig TableConfig
		{
			get { return _config; }
		}

		/// <summary>
		/// Gets and sets the table filters.
		/// </summary>
		/// <value>The filters.</value>
		public FilterElementCollection Filters
		{
			get { return _filters; }
			set { _filters = value; }
		}

		/// <summary>
		/// Gets and sets the table sorting.
		/// </summary>
		/// <value>The sorting elements.</value>
		public SortingElementCollection Sorting
		{
			get { return _sorting; }
			set { _sorting = value; }
		}
        
        /// <summary>
        /// Gets and sets the custom select field
        /// </summary>
        public string CustomSelectedField
        {
            get { return _customSelectFields; }
            set { _customSelectFields = value; }
        }

		/// <summary>
		/// Gets or sets the maximum number of returning records.
		/// </summary>
		public int MaxCount
		{
			get { return _maxCount; }
			set { _maxCount = value; }
		}


		/// <summary>
		/// Gets the string builder.
		/// </summary>
		/// <value>The string builder.</value>
		protected StringBuilder InnerBuilder
		{
			get { return Script.Text; }
		}

		#region Query Building

		/// <summary>
		/// Writes the SELECT, FROM, WHERE and ORDER BY sections of a query
		/// </summary>
		private void WriteQuery()
		{
			// When computed columns exist, the outer query selects every inner column plus each
			// expression under its own name, e.g. "SELECT *, (Price*Qty) Total FROM (". The
			// expressions can only use column names of the inner result, not table aliases.
			if (TableConfig.ComputedColumns.Count > 0)
			{
				InnerBuilder.Append("SELECT *");
				foreach (ComputedColumn column in TableConfig.ComputedColumns)
				{
					InnerBuilder.Append(", (");
					InnerBuilder.Append(column.Expression);
					InnerBuilder.Append(") ");
					InnerBuilder.Append(column.Name);
				}
				InnerBuilder.AppendLine();
				InnerBuilder.AppendLine("FROM");
				InnerBuilder.AppendLine("(");
			}

			// Begin Query. Services hook queries when the service registry is loaded, so it is
			// loaded before the first query of a class with installed services.
			Meta.Management.MetaClass owner = TableConfig.Owner as Meta.Management.MetaClass;
			if (owner != null && Meta.BusinessObjectServiceManager.HasInstalledServices(owner))
				Meta.BusinessObjectServiceManager.GetRegisteredServices();
			RaiseEvent(WritingQuery);

			// Select Section
			RaiseEvent(CreatingSelectSection);
			WriteSelectElement(string.Empty, TableConfig);
			RaiseEvent(CreatedSelectSection);

			// From Section
			RaiseEvent(CreatingFromSection);
			WriteFromElement();
			RaiseEvent(CreatedFromSection);

			// Where Section
			RaiseEvent(CreatingWhereSection);
			if (_filters.Count > 0)
				WriteWhereElement();
			RaiseEvent(CreatedWhereSection);

			if (TableConfig.ComputedColumns.Count > 0)
			{
				// Computed columns wrap the whole SELECT ... FROM ... WHERE in a derived table
				// named AAA, so WHERE runs on the inner query and ORDER BY (written after this
				// line) runs on the outer one.
				InnerBuilder.AppendLine(") AAA");
			}

			//Order by 
			RaiseEvent(CreatingOrderSection);
			if (_sorting.Count > 0)
			{
				WriteSortingElementCollection();
			}
			RaiseEvent(CreatedOrderSection);

			// End Query
			RaiseEvent(WroteQuery);
		}

		/// <summary>
		/// Writes the SELECT element.
		/// </summary>
		private void WriteSelectElement(string prefix, Mediachase.Velbero.Data.Sql.Management.TableConfig tableConfig)
		{
			// Select TOP
			if (string.IsNullOrEmpty(prefix))
			{
				InnerBuilder.Append("SELECT ");
				
				// TOP is written only for 1 through int.MaxValue - 1. Zero, negative values and
				// int.MaxValue all mean no limit.
				if (this.MaxCount != int.MaxValue && this.MaxCount > 0)
				{
					InnerBuilder.Append("TOP ");
					InnerBuilder.Append(this.MaxCount);
					InnerBuilder.Append(' ');
				}
			}
            // A custom field list replaces every generated column, including sub configs. It still
            // needs the primary alias (t01 on a fresh builder), which WriteFromElement registers.
            if (this.CustomSelectedField == null)
            {
                // Primary Table
                string primaryTAlias = GetTableAlias(prefix, tableConfig.Primary.Name);
                // Column-list commas are suppressed only for the first column at the top level.
                // Sub levels always start with ", " because they follow the parent's columns.
                bool isFirst = (string.IsNullOrEmpty(prefix));
                foreach (object col in tableConfig.Primary.Columns)
                {
                    Column column = (Column)col;
                    if (isFirst)
                        isFirst = false;
                    else
                        InnerBuilder.Append(", ");
                    InnerBuilder.Append("[");
                    InnerBuilder.Append(primaryTAlias);
                    InnerBuilder.Append("].[");
                    InnerBuilder.Append(column.Name);
                    InnerBuilder.Append("] AS [");
                    InnerBuilder.Append(prefix);
                    InnerBuilder.Append(column.Name);
                    InnerBuilder.Append("]");
                }

                // Extended tables
                foreach (Mediachase.Velbero.Data.Sql.Management.Table extendedTable in tableConfig.Extended)
                {
                    string tableAlias = GetTableAlias(prefix, extendedTable.Name);
                    foreach (object col in extendedTable.Columns)
                    {
                        Column column = (Column)col;
                        if (column.IsPrimaryKey)
                        {
                            // Do not overwrite extended table primary key
                        }
                        else
                        {

                            InnerBuilder.Append(", [");
                            InnerBuilder.Append(tableAlias);
                            InnerBuilder.Append("].[");
                            InnerBuilder.Append(column.Name);
                            InnerBuilder.Append("] AS [");
                            InnerBuilder.Append(prefix);
                            InnerBuilder.Append(column.Name);
                            InnerBuilder.Append("]");
                        }
                    }
                }

                // Joined tables
                for (int i = 0; i < tableConfig.Joined.Count; i++)
                {
                    JoinedTable joinedTable = tableConfig.Joined[i];
                    string tableAlias = GetTableAlias(prefix, joinedTable.Relation);
                    foreach (Mediachase.Velbero.Data.Sql.Management.JoinedColumn joinColumn in joinedTable.Columns)
                    {
                        InnerBuilder.Append(", [");
                        InnerBuilder.Append(tableAlias);
                        InnerBuilder.Append("].[");
                        InnerBuilder.Append(joinColumn.Name);
                        InnerBuilder.Append("] AS [");
                        InnerBuilder.Append(prefix);
                        InnerBuilder.Append(joinColumn.Alias);
                        InnerBuilder.Append(']');
                    }
                }


                // Subs
                foreach (Mediachase.Velbero.Data.Sql.Management.SubTableConfig subConfig in tableConfig.SubConfigs)
                {
                    string newPrefix = CreateNewPrefix(prefix, subConfig);
                    // The sub relationship is registered under the new prefix with the parent's
                    // primary alias. A joined relation inside the sub that equals it, in either
                    // direction, then resolves to the parent table instead of a new alias.
                    // Dictionary.Add throws if the key exists, so this runs once per prefix until
                    // Clear.
                    SetTableAlias(newPrefix, subConfig.Relationship, primaryTAlias);
                    WriteSelectElement(newPrefix, subConfig.TableConfig);
                }

            }
            else
            {
                InnerBuilder.AppendLine(this.CustomSelectedField);
            }

			InnerBuilder.AppendLine();
		}
        
        private static string CreateNewPrefix(string prefix, Mediachase.Velbero.Data.Sql.Management.SubTableConfig subConfig)
		{
			// Prefixes nest by concatenation: sub "A" under the root gives "A_", and sub "B"
			// inside it gives "A_B_". Output columns of a sub are named with this prefix, e.g.
			// "A_City".
			string newPrefix = prefix + subConfig.Prefix + "_";
			return newPrefix;
		}

		/// <summary>
		/// Writes the "FROM" element.
		/// </summary>
		private void WriteFromElement()
		{
			// Built From
			string primaryTableAlias = GetTableAlias(string.Empty, TableConfig.Primary.Name);
			InnerBuilder.Append("FROM [");
			InnerBuilder.Append(TableConfig.Primary.Name);
			InnerBuilder.Append("] AS [");
			InnerBuilder.Append(primaryTableAlias);
			InnerBuilder.Append(']');
			InnerBuilder.AppendLine();

			WriteLeftJoinElements(string.Empty, TableConfig);
		}

		/// <summary>
		/// Writes the left join element.
		/// </summary>
		private void WriteLeftJoinElement(
			string prefix,
			string foreignTableName,
			string foreignTableAlias,
			string primaryTableAlias,
			string primaryKeyColumn,
			string foreignKeyColumn)
		{
			string tableNameFK1 = String.Format(CultureInfo.InvariantCulture, "{4}{0}.{1}={2}.{3}", foreignTableAlias, foreignKeyColumn, primaryTableAlias, primaryKeyColumn, prefix);
			string tableNameFK2 = String.Format(CultureInfo.InvariantCulture, "{4}{2}.{3}={0}.{1}", foreignTableAlias, foreignKeyColumn, primaryTableAlias, primaryKeyColumn, prefix);

			// A join already written, keyed in either direction with the prefix, is not written
			// twice. The map values are unused; only the keys matter.
			if (_leftJoins.ContainsKey(tableNameFK1) ||
				_leftJoins.ContainsKey(tableNameFK2))
				return;

			// Built Left Join
			InnerBuilder.Append("LEFT JOIN ");
			InnerBuilder.Append('[');
			InnerBuilder.Append(foreignTableName);
			InnerBuilder.Append(']');
			InnerBuilder.Append(" AS [");
			InnerBuilder.Append(foreignTableAlias);
			InnerBuilder.Append(']');
			InnerBuilder.Append(" ON [");
			InnerBuilder.Append(primaryTableAlias);
			InnerBuilder.Append("].[");
			InnerBuilder.Append(primaryKeyColumn);
			InnerBuilder.Append("] = [");
			InnerBuilder.Append(foreignTableAlias);
			InnerBuilder.Append("].[");
			InnerBuilder.Append(foreignKeyColumn);
			InnerBuilder.Append(']');
			InnerBuilder.AppendLine();

			_leftJoins.Add(tableNameFK1, null);
			_leftJoins.Add(tableNameFK2, null);
		}

		/// <summary>
		/// Writes the left join elements.
		/// </summary>
		private void WriteLeftJoinElements(string prefix, Mediachase.Velbero.Data.Sql.Management.TableConfig tableConfig)
		{
			string primaryTableAlias = GetTableAlias(prefix, tableConfig.Primary.Name);

			// Process extended sections
			foreach (Mediachase.Velbero.Data.Sql.Management.Table extendedTable in tableConfig.Extended)
			{
				WriteLeftJoinElement(
					prefix,
					extendedTable.Name,
					GetTableAlias(prefix, extendedTable.Name),
					primaryTableAlias,
					tableConfig.Primary.PrimaryKey.Name,
					extendedTable.PrimaryKey.Name);
			}

			// Process joined sections
			for (int i = 0; i < tableConfig.Joined.Count; i++)
			{
				JoinedTable joinedTable = tableConfig.Joined[i];
				string tableAlias = GetTableAlias(prefix, joinedTable.Relation);
				string foreignTableAlias = GetTableAlias(prefix, joinedTable.Relation.ForeignKeyTable);

				// The ON clause reads [alias of FK table].[FK column] = [joined alias].[PK
				// column]. The joined table is the relation's primary-key table.
				WriteLeftJoinElement(
					prefix,
					joinedTable.Relation.PrimaryKeyTable,
					tableAlias,
					foreignTableAlias,
					joinedTable.Relation.ForeignKeyColumns[0],
					joinedTable.Relation.PrimaryKeyColumns[0]);

				// Write optional join condition
				if (!string.IsNullOrEmpty(joinedTable.JoinCondition))
				{
					// JoinCondition is a composite format string: {0} is the joined table alias
					// and {1} is the foreign-key table alias. Literal braces must be doubled, or
					// AppendFormat throws FormatException. The condition is appended right after
					// the ON clause so it extends it.
					InnerBuilder.AppendFormat(joinedTable.JoinCondition, tableAlias, foreignTableAlias);
					InnerBuilder.AppendLine();
				}
			}

			// Process sub sections
			foreach (Mediachase.Velbero.Data.Sql.Management.SubTableConfig subConfig in tableConfig.SubConfigs)
			{
				string newPrefix = CreateNewPrefix(prefix, subConfig);
				WriteLeftJoinElement(
					newPrefix,
					subConfig.Relationship.ForeignKeyTable,
					GetTableAlias(newPrefix, subConfig.Relationship.ForeignKeyTable),
					primaryTableAlias,
					subConfig.Relationship.PrimaryKeyColumns[0],
					subConfig.Relationship.ForeignKeyColumns[0]);

				// Write optional join condition
				if (!string.IsNullOrEmpty(subConfig.AdditionalJoinCondition))
				{
					// AdditionalJoinCondition uses {0} for the sub table alias and {1} for the
					// parent's primary alias.
					InnerBuilder.AppendFormat(subConfig.AdditionalJoinCondition, GetTableAlias(newPrefix, subConfig.Relationship.ForeignKeyTable), primaryTableAlias);
					InnerBuilder.AppendLine();
				}

				// The sub's own joins are written after the join that brings the sub table in, so
				// their ON clauses can reference it.
				WriteLeftJoinElements(newPrefix, subConfig.TableConfig);
			}
		}

		/// <summary>
		/// Writes the WHERE element.
		/// </summary>
		protected virtual void WriteWhereElement()
		{
			InnerBuilder.Append("WHERE ");
			WriteFilterElementCollection(_filters, " AND ");
			InnerBuilder.AppendLine();
		}

		/// <summary>
		/// Writes the filter element collection.
		/// </summary>
		/// <param name="filters">The filters.</param>
		/// <param name="separator">The separator between filter elements.</param>
		protected virtual void WriteFilterElementCollection(FilterElementCollection filters, string separator)
		{
			bool isFirst = true;
			foreach (FilterElement element in filters)
			{
				if (!isFirst)
				{
					InnerBuilder.Append(separator);
				}
				else
					isFirst = false;
				WriteFilterElement(element);
			}
		}

		/// <summary>
		/// Writes the filter element value.
		/// </summary>
		/// <param name="element">The filter element.</param>
		protected virtual void WriteFilterElementValue(FilterElement element)
		{
			// Parameter names are numbered by the script's current parameter count, e.g. @Param0,
			// @Param1. This stays unique only while every parameter of this builder goes into
			// Script.Parameters.
			object filterValue = element.Value;

			// A nested query parameter contributes its text inline and its parameters to this
			// script. Its prefix and postfix are added to Prefixes and Postfixes, which Build
			// places around the whole query.
			if (filterValue is SelectCommandBuilderParameter)
			{
				// Write Query Value
				SelectCommandBuilderParameter builder = (SelectCommandBuilderParameter)filterValue;

				if (!String.IsNullOrEmpty(builder.Prefix))
					this.Prefixes.Add(builder.Prefix);

				if (!String.IsNullOrEmpty(builder.Postfix))
					this.Postfixes.Add(builder.Postfix);

				foreach (SqlParameter param in builder.Parameters)
					this.Script.Parameters.Add(param);

				InnerBuilder.Append(builder.Query);
			}
			else
			{
				// Write Param Value
				string pName = String.Format(CultureInfo.InvariantCulture, "{0}{1}", _parameterPrefix, Script.Parameters.Count);
				
				//handle special cases for string filter types
				if (filterValue is String)
				{
					// Wildcards are added only for string values, e.g. "abc" becomes "%abc%" for
					// Contains, "abc%" for StartsWith and "%abc" for EndsWith.
					if (element.Type == FilterElementType.Contains || element.Type == FilterElementType.NotContains)
						filterValue = String.Format("%{0}%", filterValue);
					else if (element.Type == FilterElementType.StartsWith || element.Type == FilterElementType.NotStartsWith)
						filterValue = String.Format("{0}%", filterValue);
					else if (element.Type == FilterElementType.EndsWith || element.Type == FilterElementType.NotEndsWith)
						filterValue = String.Format("%{0}", filterValue);
				}

				// The PrimaryKeyId wrapper is unwrapped so the parameter carries a plain int or
				// Guid value. Any other inner type throws NotSupportedException.
				if (filterValue is PrimaryKeyId)
				{
					// Need to map each type manually.
					PrimaryKeyId currentValue = (PrimaryKeyId)filterValue;

					if (currentValue.InnerType == PrimaryKeyId.ValueType.Integer)
						this.Script.Parameters.Add(pName, (int)currentValue);
					else if (currentValue.InnerType == PrimaryKeyId.ValueType.Guid)
						this.Script.Parameters.Add(pName, (Guid)currentValue);
					else
						throw new NotSupportedException("Not support unknown PrimaryKey type");
				}
				else
					this.Script.Parameters.Add(pName, filterValue);

				InnerBuilder.Append(pName);
			}
		}

		/// <summary>
		/// Gets the actual instruction of WHERE element (a part of sql query).
		/// </summary>
		/// <param name="element">The element.</param>
		/// <returns>Sql code</returns>
		public static string GetFilterElementString(FilterElement element)
		{
			// The default builder has no TableConfig, so sources are written as [Source] without
			// alias resolution. Parameters stay in this builder's script; only the text is
			// returned.
			SelectCommandBuilder builder = new SelectCommandBuilder();
			builder.WriteFilterElement(element);

			return builder.InnerBuilder.ToString();
		}

		/// <summary>
		/// Gets the actual instruction of WHERE element and adds its parameters, named with the
		/// prefix given instead of "@Param", to the list.
		/// </summary>
		public static string GetFilterElementString(FilterElement element, string parameterPrefix, SqlParameterList parameters)
		{
			SelectCommandBuilder builder = new SelectCommandBuilder();
			// Numbering restarts at 0 for each call, so the prefix must differ between calls whose
			// parameters go into one list. Prefix "@F" gives "@F0", "@F1".
			builder._parameterPrefix = parameterPrefix;
			builder.WriteFilterElement(element);
			foreach (SqlParameter param in builder.Script.Parameters)
				parameters.Add(param);

			return builder.InnerBuilder.ToString();
		}

		/// <summary>
		/// Writes the filter element.
		/// </summary>
		/// <param name="element">The filter element.</param>
		protected virtual void WriteFilterElement(FilterElement element)
		{
			//empty statement
			if (element == FilterElement.Empty)
			{
				InnerBuilder.Append("(1 = 1)");
				return;
			}

			// And block
			if (element.Type == FilterElementType.AndBlock)
			{
				// AND children need no parentheses because AND binds tighter than OR in SQL, and
				// each leaf is wrapped on its own. An empty AND block is always true.
				if (element.HasChildElements)
				{
					WriteFilterElementCollection(element.ChildElements, " AND ");
				}
				else
				{
					InnerBuilder.Append("(1 = 1)");
				}
				return;
			}
			// OR block
			else if (element.Type == FilterElementType.OrBlock)
			{
				if (element.HasChildElements)
				{
					InnerBuilder.Append('(');
					WriteFilterElementCollection(element.ChildElements, " OR ");
					InnerBuilder.Append(')');
				}
				else
				{
					// An empty OR block matches nothing, leaving an enclosing AND false.
					InnerBuilder.Append("(1 = 0)");
				}
				return;
			}
			else if (element.Type == FilterElementType.Exists || element.Type == FilterElementType.NotExists)
			{
				if (element.Type == FilterElementType.NotExists)
					InnerBuilder.Append("NOT ");
				InnerBuilder.Append("EXISTS (");
				// The value is written verbatim as SQL text, not as a parameter. The same applies
				// to Custom below.
				InnerBuilder.Append(element.Value);
				InnerBuilder.Append(")");
				return;
			}
			else if (element.Type == FilterElementType.Custom)
			{
				InnerBuilder.Append(element.Value);
				return;
			}
			// FilterConnector Element
			else
			{
				InnerBuilder.Append('(');
				// Expand Source Column to its full path
				if (TableConfig != null)
				{
					//check do we have constructs in source field to prevent complex transformations
					if (element.Source.IndexOf('[') == -1)
					{


						//simple
						string columnName;
						string alias;
						GetSourceInfo(element.Source, out columnName, out alias);
						InnerBuilder.Append('[');
						InnerBuilder.Append(alias);
						InnerBuilder.Append("].[");
						InnerBuilder.Append(columnName);
						InnerBuilder.Append(']');
					}
					else
					{
						//complex
						string columnName;
						string alias;
						StringBuilder expandedSource = new StringBuilder(element.Source);
						// Each [Name] in the expression is resolved to [alias].[column], e.g.
						// "[Price]*[Qty]" becomes "([t01].[Price]*[t01].[Qty])". An unknown name
						// throws MetaObjectException.
						MatchCollection matches = Regex.Matches(element.Source, @"\[(?<Source>[^\]]+)\]");
						HashSet<string> expandedMatches = new HashSet<string>();
						foreach (Match match in matches)
						{
							// StringBuilder.Replace already rewrites every occurrence of the
							// match, so repeated names are handled once.
							if (!expandedMatches.Add(match.Value))
								continue;
							GetSourceInfo(match.Groups["Source"].Value, out columnName, out alias);
							expandedSource.Replace(match.Value, String.Format(CultureInfo.InvariantCulture, "[{0}].[{1}]", alias, columnName));
						}
						InnerBuilder.Append('(');
						InnerBuilder.Append(expandedSource.ToString());
						InnerBuilder.Append(')');
					}
				}
				else
				{
					InnerBuilder.Append('[');
					InnerBuilder.Append(element.Source);
					InnerBuilder.Append(']');
				}


				// Output Operator
				switch (element.Type)
				{
					case FilterElementType.Equal:
						// "= NULL" is never true in SQL, so a null value is written as IS NULL and
						// no parameter is added.
						if (element.Value != null)
							InnerBuilder.Append('=');
						else
						{
							InnerBuilder.Append("IS NULL)");
							return;
						}
						break;
					case FilterElementType.NotEqual:
						InnerBuilder.Append("<>");
						break;
					case FilterElementType.Less:
						InnerBuilder.Append('<');
						break;
					case FilterElementType.LessOrEqual:
						InnerBuilder.Append("<=");
						break;
					case FilterElementType.Greater:
						InnerBuilder.Append('>');
						break;
					case FilterElementType.GreaterOrEqual:
						InnerBuilder.Append(">=");
						break;
					case FilterElementType.IsNull:
						InnerBuilder.Append(" IS NULL)");
						return;
					case FilterElementType.IsNotNull:
						InnerBuilder.Append(" IS NOT NULL)");
						return;
					case FilterElementType.In:
					case FilterElementType.NotIn:
						if (element.Type == FilterElementType.NotIn)
							InnerBuilder.Append("NOT ");
						InnerBuilder.Append("IN (");
						// A non-string sequence becomes one comma-joined parameter with a trailing
						// comma, e.g. {1, 2, 3} gives "1,2,3,", which the query passes to Split. A
						// string value is written verbatim as the list or subquery. Any other
						// value becomes a single parameter.
						if (!(element.Value is string) && element.Value is IEnumerable)
						{
							StringBuilder builder = new StringBuilder(255);
							foreach (object item in (IEnumerable)element.Value)
							{
								builder.Append(item);
								builder.Append(',');
							}
							string variableName = String.Format("{0}{1}", _parameterPrefix, this.Script.Parameters.Count);
							this.Script.Parameters.Add(new SqlParameter(variableName, builder.ToString()));
							InnerBuilder.Append("SELECT Item FROM Split(");
							InnerBuilder.Append(variableName);
							InnerBuilder.Append(")");
						}
						else if (element.Value is string)
							InnerBuilder.Append(element.Value);
						else
							WriteFilterElementValue(element);
						// One parenthesis closes the IN list and the other closes the one opened
						// before the source column.
						InnerBuilder.Append(')');
						InnerBuilder.Append(')');
						return;
					case FilterElementType.Like:
					case FilterElementType.Contains:
					case FilterElementType.StartsWith:
					case FilterElementType.EndsWith:
						InnerBuilder.Append(" LIKE ");
						break;
					case FilterElementType.NotLike:
					case FilterElementType.NotContains:
					case FilterElementType.NotStartsWith:
					case FilterElementType.NotEndsWith:
						InnerBuilder.Append(" NOT LIKE ");
						break;
					case FilterElementType.Between:
						InnerBuilder.Append(" BETWEEN ");
						// The bounds come from the first two child elements, not from
						// element.Value.
						WriteFilterElementValue(element.ChildElements[0]);
						InnerBuilder.Append(" AND ");
						WriteFilterElementValue(element.ChildElements[1]);
						InnerBuilder.Append(')');
						return;
				}

				WriteFilterElementValue(element);
				InnerBuilder.Append(')');
			}
		}

		/// <summary>
		/// Writes the sorting element.
		/// </summary>
		protected virtual void WriteSortingElementCollection()
		{
			InnerBuilder.Append("ORDER BY ");
			bool isFirst = true;
			string columnName;
			string alias;
			foreach (SortingElement sortElement in _sorting)
			{
				// Empty sorting elements are skipped without affecting comma placement. Ascending
				// is the default, so only DESC is written.
				if (SortingElement.Empty == sortElement)
					continue;

				if (!isFirst)
					InnerBuilder.Append(',');
				else
					isFirst = false;
				// Expand Source Column to its full path
				if (TableConfig != null)
				{

					//check do we have constructs in source field to prevent complex transformations
					if (sortElement.Source.IndexOf('[') == -1)
					{
						// ORDER BY sits outside the derived table AAA when computed columns exist,
						// so only the bare output name is valid there. Alias expansion applies
						// only when there is no wrapper. A source containing '[' is written as
						// given, without the expansion filters get.
						if (TableConfig.ComputedColumns.Count > 0)
						{
							InnerBuilder.Append('[');
							InnerBuilder.Append(sortElement.Source);
							InnerBuilder.Append(']');
						}
						else
						{
							//simple
							GetSourceInfo(sortElement.Source, out columnName, out alias);

							InnerBuilder.Append('[');
							InnerBuilder.Append(alias);
							InnerBuilder.Append("].[");
							InnerBuilder.Append(columnName);
							InnerBuilder.Append(']');
						}
					}
					else
					{
						//complex
						InnerBuilder.Append(sortElement.Source);
					}
				}
				else
				{
					InnerBuilder.Append('[');
					InnerBuilder.Append(sortElement.Source);
					InnerBuilder.Append(']');
				}
				// Sort direction
				if (sortElement.Type == SortingElementType.Desc)
				{
					InnerBuilder.Append(" DESC");
				}
			}
			InnerBuilder.AppendLine();
		}

		#endregion

		#region IDisposable Members

		/// <summary>
		/// Disposes the current instance
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			// Fields are set to null, so the builder cannot be used after disposal.
			if (disposing)
			{
				_config = null;
				_filters = null;
				_sorting = null;
				_tableAlias = null;
				_leftJoins = null;
			}
		}

		/// <summary>
		/// Disposes the current instance
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		#endregion

	}
}
