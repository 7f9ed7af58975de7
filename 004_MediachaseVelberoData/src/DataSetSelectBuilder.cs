/*
 * Turns a table configuration plus filter and sorting collections into a filter string and a sort
 * string for DataTable.Select, and checks in memory any condition those strings cannot express.
 * The constructor first maps each column name to the relation of the table holding it, and every
 * later lookup depends on that map. Select then builds the filter, which also fills
 * _externalFilters as it goes, so the filter must be built before rows are checked. Next it runs
 * DataTable.Select, keeps only rows that pass the external filters together with their joined
 * rows, and sorts in memory when the sort string came back empty.
 */
using System;
using System.Collections.Generic;
using System.Text;

using System.Data;
using Mediachase.Velbero.Data.Sql;

using Mediachase.Velbero.Data.Sql.Management;
using System.Collections;

namespace Mediachase.Velbero.Data
{
	[Obsolete()]
	public class DataSetSelectBuilder
	{
		TableConfig _config = null;
		FilterElementCollection _filters = null;

		SortingElementCollection _sorting = null;

		// External filters should be processed in memory
		List<FilterElement> _externalFilters = new List<FilterElement>();

		/// <summary>
		/// Maps each primary and extended column name to the relation leading to its extended
		/// table; null marks a primary-table column. The filter, sort and row checks all use this
		/// null test to choose the plain column form or the child-row form.
		/// </summary>
		Dictionary<string, DataRelation> _columns = new Dictionary<string, DataRelation>();
		Dictionary<string, JoinedColumnInfo> _joined = new Dictionary<string, JoinedColumnInfo>();

		public DataSetSelectBuilder(TableConfig config, FilterElementCollection filters, SortingElementCollection sorting)
		{
			_config = config;
			_filters = filters;
			_sorting = sorting;

			// An empty sorting collection counts as no sorting, so no in-memory sort runs later.
			if (_sorting != null && _sorting.Count == 0)
				_sorting = null;

			FillColumnMappings();
		}

		void FillColumnMappings()
		{
			// Add primary columns
			foreach (Column col in _config.Primary.Columns)
				_columns.Add(col.Name, null);

			// Add extended columns
			foreach (Table table in _config.Extended)
			{
				DataTable dataTable = null;
				DataRelation rel = null;
				// rel ends up as the last relation whose parent is the primary table, and it stays
				// null if there is none.
				foreach (DataRelation r in dataTable.ParentRelations)
					if (r.ParentTable.TableName == _config.Primary.Name)
					{
						rel = r;
					}

				// Key columns of extended tables are skipped, and any other name already in the
				// map makes Dictionary.Add throw ArgumentException.
				foreach (Column col in table.Columns)
					if (!col.IsPrimaryKey)
						_columns.Add(col.Name, rel);
			}

			// Add joined columns
			foreach (JoinedTable table in _config.Joined)
			{
				foreach (JoinedColumn col in table.Columns)
					_joined.Add(col.Alias, new JoinedColumnInfo(col, table));
			}
		}

		string GetFilter()
		{
			if (_filters != null)
			{
				StringBuilder sb = new StringBuilder();
				CreateFilter(sb);
				return sb.ToString();
			}
			return string.Empty;
		}

		void CreateFilter(StringBuilder builder)
		{
			FilterElements2DSString(_filters, builder, " AND ");
		}

		/// <summary>
		/// Builds condition to be added to query.
		/// </summary>
		/// <param name="filters">Represents condition expressions in the data table columns.</param>
		/// <param name="builder">The string builder to append the filter to</param>
		public virtual bool FilterElements2DSString(
			FilterElementCollection filters, StringBuilder builder, string separator)
		{
			// firstColFilter puts the separator only between conditions that were written. The
			// method returns false when any element at this level was moved to _externalFilters.
			// For example, [A=1 on the primary table, X=2 where X is not mapped] writes "(A=1)",
			// queues X, and returns false.
			bool firstColFilter = true;
			bool external = false;

			DataRelation templRel = null;

			foreach (FilterElement tempFE in filters)
			{
				if (tempFE.Type == FilterElementType.Abstract)
				{
					StringBuilder sbAbstract = new StringBuilder();
					// The group's return value is not used, because its external children were
					// already queued one by one; the parentheses are added only if some text was
					// written.
					FilterElements2DSString(tempFE.ChildElements, sbAbstract, " AND ");
					if (sbAbstract.Length > 0)
					{
						if (!firstColFilter) builder.Append(separator); else firstColFilter = false;
						builder.Append('(').Append(sbAbstract.ToString()).Append(')');
					}
				}
				else if (tempFE.Type == FilterElementType.OrBlock)
				{
					StringBuilder sb = new StringBuilder();
					sb.Append('(');
					// If any child of an OR block is external, the whole block is queued for the
					// in-memory check and its text is thrown away.
					bool orExternal = !FilterElements2DSString(tempFE.ChildElements, sb, " OR ");
					sb.Append(')');

					if (orExternal)
					{
						external = true; _externalFilters.Add(tempFE);
					}
					else
					{
						if (!firstColFilter) builder.Append(separator); else firstColFilter = false;
						builder.Append(sb.ToString());
					}
				}
				else
				{
					// Names missing from _columns, such as joined aliases, cannot go into the
					// expression and are checked in memory.
					if (!_columns.TryGetValue(tempFE.Source, out templRel))
					{
						_externalFilters.Add(tempFE); external = true;
					}
					else
					{
						if (!firstColFilter)
						{
							builder.Append(separator);
						}
						else
							firstColFilter = false;
						FilterElement2DSString(tempFE, builder, templRel == null ? string.Empty : templRel.ChildTable.TableName);
					}
				}
			}

			return !external;
		}

		/// <summary>
		/// Formats a literal for a DataColumn expression. Strings and Guids are quoted with inner
		/// quotes doubled, so it's becomes 'it''s'. A bool becomes 1 or 0. A DateTime becomes
		/// #MM/dd/yyyy# with the time dropped, and the '/' takes the current culture's date
		/// separator.
		/// </summary>
		static void ValueToDSString(StringBuilder s, object value)
		{
			if (value is string || value is Guid)
			{
				s.Append('\'');
				s.Append(value.ToString().Replace("'", "''"));
				s.Append('\'');
			}
			else if (value is bool)
			{
				s.Append((bool)value ? "1" : "0");
			}
			else if (value is DateTime)
			{
				s.Append('#');
				s.Append(((DateTime)value).ToString("MM/dd/yyyy"));
				s.Append('#');
			}
			else
			{
				s.Append(value.ToString());
			}
		}

		void FilterElement2DSString(FilterElement fe, StringBuilder builder, string TableName)
		{
			if (fe.Type == FilterElementType.Abstract)
			{
				FilterElements2DSString(fe.ChildElements, builder, " AND ");
			}
			else if (fe.Type == FilterElementType.OrBlock)
			{
				builder.Append('(');
				FilterElements2DSString(fe.ChildElements, builder, " OR ");
				builder.Append(')');
			}
			else
			{
				builder.Append('(');
				// An extended column is written as an aggregate over child rows, for example
				// "(Min(Child.Price)=5)", while a primary column gives "(Price=5)".
				if (TableName != string.Empty)
				{
					builder.Append("Min(Child.");
					builder.Append(fe.Source);
					builder.Append(')');
				}
				else
					builder.Append(fe.Source);

				switch (fe.Type)
				{
					case FilterElementType.Equal:
						builder.Append('=');
						break;
					case FilterElementType.NotEqual:
						builder.Append("<>");
						break;
					case FilterElementType.Less:
						builder.Append('<');
						break;
					case FilterElementType.LessOrEqual:
						builder.Append("<=");
						break;
					case FilterElementType.Greater:
						builder.Append('>');
						break;
					case FilterElementType.GreaterOrEqual:
						builder.Append(">=");
						break;
					case FilterElementType.IsNull:
						throw new NotSupportedException();
					case FilterElementType.IsNotNull:
						throw new NotSupportedException();
					case FilterElementType.In:
						builder.Append(" IN (");
						// Enumerable values are joined with commas, so {1,2} gives "(Col IN
						// (1,2))". Any other value is appended raw.
						if (fe.Value is IEnumerable)
						{
							bool first = true;
							foreach (object obj in (IEnumerable)fe.Value)
							{
								if (!first) builder.Append(','); else first = false;
								ValueToDSString(builder, obj);
							}
						}
						else
							builder.Append(fe.Value);

						builder.Append(')');
						break;
					case FilterElementType.Like:
						builder.Append(" LIKE ");
						break;
					case FilterElementType.NotLike:
						builder.Append(" NOT LIKE ");
						break;
				}

				// For In, the values were already written inside the parentheses.
				if (fe.Type != FilterElementType.In)
					ValueToDSString(builder, fe.Value);
				builder.Append(')');
			}
		}

		internal McTableConfigRows Select()
		{
			DataTable primaryTable = null;

			if (primaryTable == null)
				throw new Exception(string.Format("Table {0} not found.", _config.Primary.Name));

			// The filter must be built first, because building it fills _externalFilters.
			string filter = GetFilter();
			string sorting = GetSorting();

			bool externalSorting = sorting != string.Empty;

			DataRow[] rows = primaryTable.Select(filter, sorting);
			McTableConfigRows goodRows = new McTableConfigRows(_config, 
				primaryTable.PrimaryKey[0].ColumnName, _columns, _joined);

			if (_externalFilters.Count == 0)
			{
				// no hard filters, just assign all of it
				goodRows.PrimaryRows = rows;
				if (_joined.Count > 0)
					goodRows.JoinedRows = AddJoinedRows(goodRows.Key, goodRows.PrimaryRows);
			}
			else
			{
				// some external filters found, so we need to verify each row
				List<DataRow> checkedRows = new List<DataRow>();

				// Joined rows for every selected row are keyed by the primary key cast to int, so
				// a key column of another type throws InvalidCastException.
				Dictionary<int, DataRow[]> checkedJoinedRows = AddJoinedRows(goodRows.Key, rows);
				foreach (DataRow row in rows)
				{
					if (IsFiltered(row, checkedJoinedRows[(int)row[goodRows.Key]]))
						checkedRows.Add(row);
					else
						checkedJoinedRows.Remove((int)row[goodRows.Key]);
				}

				goodRows.PrimaryRows = checkedRows.ToArray();
				goodRows.JoinedRows = checkedJoinedRows;
			}

			// The in-memory sort runs only when sorting was given but GetSorting returned an empty
			// string, that is, when some sort column is not a primary column.
			if (!externalSorting && _sorting != null)
			{
				// external sorting
				SortedDictionary<int, DataRow> sortedDic =
					 new SortedDictionary<int, DataRow>(new DataRowComparer(_sorting, goodRows));

				int i = 0;
				// Rows are keyed by position 0..n-1, the comparer sets their order, and CopyTo
				// writes them back over PrimaryRows in that order.
				foreach (DataRow row in goodRows.PrimaryRows) { sortedDic.Add(i++, row); }

				sortedDic.Values.CopyTo(goodRows.PrimaryRows, 0);
			}

			return goodRows;
		}

		/// <summary>
		/// Checks if row correponds to the filter condition.
		/// </summary>
		/// <param name="fe">Filter element which contains condition information.</param>
		/// <param name="value">Value to verify.</param>
		/// <returns>True if row corresponds to condition, otherwise False.</returns>
		private bool IsFiltered(FilterElement fe, object value)
		{
			switch (fe.Type)
			{
				case FilterElementType.Equal:
					// object.Equals needs the boxed types to match, so a boxed int 5 compared with
					// a long 5 gives false.
					return value.Equals(fe.Value);
				case FilterElementType.NotEqual:
					return !value.Equals(fe.Value);

				case FilterElementType.Less:
					return ((IComparable)value).CompareTo(fe.Value) < 0;

				case FilterElementType.LessOrEqual:
					return ((IComparable)value).CompareTo(fe.Value) <= 0;

				case FilterElementType.Greater:
					return ((IComparable)value).CompareTo(fe.Value) > 0;

				case FilterElementType.GreaterOrEqual:
					return ((IComparable)value).CompareTo(fe.Value) >= 0;

				case FilterElementType.IsNull:
					return value == DBNull.Value;

				case FilterElementType.IsNotNull:
					return value != DBNull.Value;

				case FilterElementType.Like:
					throw new NotSupportedException();

				case FilterElementType.NotLike:
					throw new NotSupportedException();

				case FilterElementType.In:
					throw new NotSupportedException();

				default:
					throw new NotSupportedException();
			}
		}

		private bool IsFiltered(FilterElement fe, DataRow row, DataRow[] joinedRow)
		{
			DataRelation rel = null;
			// A null relation means the value is read from the row itself; otherwise it is read
			// from the first child row through the relation.
			if (_columns.TryGetValue(fe.Source, out rel))
			{
				if (rel == null)
					return IsFiltered(fe, row[fe.Source]);
				else
					return IsFiltered(fe, row.GetChildRows(rel)[0][fe.Source]);
			}
			else
			{
				// joined
				JoinedColumnInfo info = _joined[fe.Source];
				if (joinedRow != null)
				{
					string joinedName = info.table.Relation.PrimaryKeyTable;
					foreach (DataRow dr in joinedRow)
						if (dr.Table.TableName == joinedName)
							return IsFiltered(fe, dr[info.column.Name]);
				}
			}

			// When no joined value is found, the value counts as null, so only IsNull passes.
			return fe.Type == FilterElementType.IsNull;
		}

		/// <summary>
		/// Checks if row correponds to the filter condition.
		/// </summary>
		/// <param name="row">Row to verify.</param>
		/// <returns>True if row corresponds to condition, otherwise False.</returns>
		private bool IsFiltered(DataRow row, DataRow[] joinedRow)
		{
			// Every queued element must pass. An OrBlock passes when any one of its children
			// passes, and an empty queue accepts the row.
			foreach (FilterElement element in _externalFilters)
			{
				if (element.Type == FilterElementType.OrBlock)
				{
					// OR
					bool any = false;
					foreach (FilterElement fe in element.ChildElements)
					{
						if (IsFiltered(fe, row, joinedRow))
						{
							any = true;
							break;
						}
					}

					if (!any) return false;
				}
				else
					if (!IsFiltered(element, row, joinedRow)) return false;
			}

			return true;
		}

		/// <summary>
		/// Gets the joined rows for 1 row
		/// </summary>
		/// <param name="row"></param>
		/// <returns></returns>
		private DataRow[] GetJoinedRows(DataRow row)
		{
			// For each joined table, reads the foreign key from the primary row, or from its first
			// child row when the key column is extended. A value of 7 selects "PK=7" and keeps the
			// first match, and DBNull keys are skipped. Returns null when nothing is found, which
			// IsFiltered treats as a missing value.
			List<DataRow> data = new List<DataRow>();

			DataTable dataTable = null;
			foreach (JoinedTable table in _config.Joined)
			{
				DataRelation rel = _columns[table.Relation.ForeignKeyColumns[0]];
				if (rel == null)
				{
					// base row
					object obj = row[table.Relation.ForeignKeyColumns[0]];
					if (obj != DBNull.Value)
						data.Add(dataTable.Select(table.Relation.PrimaryKeyColumns[0] + "=" + obj.ToString())[0]);
				}
				else
				{
					DataRow parentRow = row.GetChildRows(rel)[0];

					object obj = parentRow[table.Relation.ForeignKeyColumns[0]];
					if (obj != DBNull.Value)
						data.Add(dataTable.Select(table.Relation.PrimaryKeyColumns[0] + "=" + obj.ToString())[0]);
				}
			}

			return data.Count > 0 ? data.ToArray() : null;
		}

		/// <summary>
		/// Gets joined rows for all rows
		/// </summary>
		/// <param name="key"></param>
		/// <param name="rows"></param>
		/// <returns></returns>
		Dictionary<int, DataRow[]> AddJoinedRows(string key, DataRow[] rows)
		{
			Dictionary<int, DataRow[]> collection = new Dictionary<int, DataRow[]>();

			foreach (DataRow row in rows)
			{
				// A repeated key value throws from Dictionary.Add.
				collection.Add((int)row[key], GetJoinedRows(row));
			}

			return collection;
		}

		string GetSorting()
		{
			if (_sorting != null)
			{
				DataRelation templRel = null;

				StringBuilder sb = new StringBuilder();

				// Builds a string such as "Name, Date DESC". If any sort column is not a primary
				// column, the whole sort is dropped to empty so that the comparer in Select does
				// all the sorting.
				foreach (SortingElement tempSE in _sorting)
				{
					if (_columns.TryGetValue(tempSE.Source, out templRel))
					{
						if (templRel == null)
						{
							if (sb.Length > 0)
								sb.Append(", ");
							sb.Append(tempSE.Source);
							if (tempSE.Type == SortingElementType.Desc)
								sb.Append(" DESC");
						}
						else
							return string.Empty;
					}
					else
						return string.Empty;
				}

				return sb.ToString();
			}

			return string.Empty;
		}

		internal System.Data.IDataReader CreateReader()
		{
			return new DataRowReader(Select());
		}
	}
}
