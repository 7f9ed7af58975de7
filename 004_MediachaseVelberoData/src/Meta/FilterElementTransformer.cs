/*
 * Rewrites filters written against meta-class field names into filters over database column names.
 * Callers fill MetaClassFilters and set OwnerMetaClass, then call Transform, which clears
 * RowFilters and refills it with one rewritten element per input filter. Rewriting recurses
 * through Between, Or and And blocks. Each leaf comparison maps its field to a column, expands
 * multivalue-enum values into a subquery on selected enum values, and turns a link path into a
 * subquery on meta links. Date-range templates in Between filters become concrete start and end
 * dates.
 */
using System;
using System.Text;
using System.Collections;
using System.Data.SqlClient;
using Mediachase.Velbero.Data.Meta.Management;
using Mediachase.Velbero.Data.Sql;

namespace Mediachase.Velbero.Data.Meta
{
	public class FilterElementTransformer
	{
		/// <summary>
		/// Needed by every leaf filter, because its Fields resolve sources to columns. The
		/// parameterless constructor leaves it null.
		/// </summary>
		MetaClass _ownerMetaClass = null;
		FilterElementCollection _mcFilters = new FilterElementCollection();
		FilterElementCollection _rowFilters = new FilterElementCollection();
		/// <summary>
		/// Numbers the link subquery parameters. It is never reset, so names stay distinct across
		/// repeated Transform calls on one instance.
		/// </summary>
		int _linkFilterCount = 0;

		public FilterElementTransformer()
		{
		}

		public FilterElementTransformer(MetaClass ownerMetaClass)
		{
			_ownerMetaClass = ownerMetaClass;
		}

		public FilterElementTransformer(MetaClass ownerMetaClass, FilterElement[] metaClassFilters)
		{
			_ownerMetaClass = ownerMetaClass;
			this.MetaClassFilters.AddRange(metaClassFilters);
		}


		public MetaClass OwnerMetaClass
		{
			get
			{
				return _ownerMetaClass;
			}
			set
			{
				_ownerMetaClass = value;
			}
		}

		public FilterElementCollection MetaClassFilters
		{
			get
			{
				return _mcFilters;
			}
		}

		public FilterElementCollection RowFilters
		{
			get
			{
				return _rowFilters;
			}
		}

		public void Transform()
		{
			// The output is rebuilt from scratch, so repeated calls do not pile up elements.
			this.RowFilters.Clear();
			foreach (FilterElement mcFilter in this.MetaClassFilters)
			{
				if(mcFilter == null)
					throw new ArgumentNullException("srcItem");
				this.RowFilters.Add(PushMetaClassFilterElement(mcFilter));
			}
		}
		 
		/// <summary>
		/// Unknown templates leave both ends null. On a Wednesday, DayOfWeek 3 gives (3 + 6) % 7 =
		/// 2, so this week starts two days back on Monday; a Sunday gives 6. The current week,
		/// month and year run up to tomorrow's midnight, and each previous range ends where the
		/// current one starts.
		/// </summary>
		static void GetBetweenValueByTemplate(string templateValue, out object start, out object finish)
		{
			start = null;
			finish = null;
			switch (templateValue)
			{
				case "[DateTimeToday]":
					start = DateTime.Today;
					finish = DateTime.Today.AddDays(1);
					break;
				case "[DateTimeYesterday]":
					start = DateTime.Today.AddDays(-1);
					finish = DateTime.Today;
					break;
				case "[DateTimeThisWeek]":
					// The week begins on Monday and ends on Sunday, which is 0 in DayOfWeek.
					start = DateTime.Today.AddDays(-(((int)DateTime.Now.DayOfWeek + 6) % 7));
					finish = DateTime.Today.AddDays(1);
					break;
				case "[DateTimeLastWeek]":
					start = DateTime.Today.AddDays(-(((int)DateTime.Now.DayOfWeek + 6) % 7) -7);
					finish = DateTime.Today.AddDays(-(((int)DateTime.Now.DayOfWeek + 6) % 7));
					break;
				case "[DateTimeThisMonth]":
					// Day 15 gives AddDays(-14), which is the first of the month.
					start = DateTime.Today.AddDays(1 - DateTime.Now.Day);
					finish = DateTime.Today.AddDays(1);
					break;
				case "[DateTimeLastMonth]":
					start = DateTime.Today.AddDays(1 - DateTime.Now.Day).AddMonths(-1);
					finish = DateTime.Today.AddDays(1 - DateTime.Now.Day);
					break;
				case "[DateTimeThisYear]":
					start = DateTime.Today.AddDays(1 - DateTime.Now.DayOfYear);
					finish = DateTime.Today.AddDays(1);
					break;
				case "[DateTimeLastYear]":
					start = DateTime.Today.AddDays(1 - DateTime.Now.DayOfYear).AddYears(-1);
					finish = DateTime.Today.AddDays(1 - DateTime.Now.DayOfYear);
					break;
				default:
					break;
			}
		}

		private FilterElement PushMetaClassFilterElement(FilterElement srcItem)
		{
			FilterElement retVal;
			// The shared Empty element passes through unchanged.
			if(srcItem == FilterElement.Empty)
				retVal = FilterElement.Empty;
			else
				switch (srcItem.Type)
				{
					case FilterElementType.Between:
						if (srcItem.ValueIsTemplate)
						{
							IntervalFilterElement tFe = new IntervalFilterElement(this.PushMetaClassFilterElement(srcItem.ChildElements[0]), this.PushMetaClassFilterElement(srcItem.ChildElements[1]));
							// A start value beginning with "[" names a date range that sets both
							// ends. Otherwise each end is resolved on its own.
							if (tFe.StartOfInterval.ToString().StartsWith("["))
							{
								object start, finish;
								GetBetweenValueByTemplate((string)tFe.StartOfInterval, out start, out finish);
								tFe.StartOfInterval = start;
								tFe.EndOfInterval = finish;
							}
							else
							{
								tFe.StartOfInterval = TemplateResolver.Resolve(tFe.StartOfInterval.ToString());
								tFe.EndOfInterval = TemplateResolver.Resolve(tFe.EndOfInterval.ToString());
							}
							retVal = tFe;
						}
						else
							retVal = new IntervalFilterElement(this.PushMetaClassFilterElement(srcItem.ChildElements[0]), this.PushMetaClassFilterElement(srcItem.ChildElements[1]));
						break;
					case FilterElementType.OrBlock:
						FilterElementCollection orBlockElements = new FilterElementCollection();
						if (srcItem.HasChildElements)
						{
							foreach (FilterElement srcFe in srcItem.ChildElements)
								orBlockElements.Add(this.PushMetaClassFilterElement(srcFe));
						}
						// A block with no children becomes an empty block of the same kind.
						retVal = new OrBlockFilterElement(orBlockElements.ToArray());
						break;
					case FilterElementType.AndBlock:
						FilterElementCollection andBlockElements = new FilterElementCollection();
						if (srcItem.HasChildElements)
						{
							foreach (FilterElement srcFe in srcItem.ChildElements)
								andBlockElements.Add(this.PushMetaClassFilterElement(srcFe));
						}
						retVal = new AndBlockFilterElement(andBlockElements.ToArray());
						break;
					case FilterElementType.Equal:
					case FilterElementType.NotEqual:
					case FilterElementType.Less:
					case FilterElementType.LessOrEqual:
					case FilterElementType.Greater:
					case FilterElementType.GreaterOrEqual:
					case FilterElementType.IsNull:
					case FilterElementType.IsNotNull:
					case FilterElementType.In:
					case FilterElementType.NotIn:
					case FilterElementType.Like:
					case FilterElementType.NotLike:
					case FilterElementType.Exists:
					case FilterElementType.NotExists:
					case FilterElementType.Custom:
					case FilterElementType.Contains:
					case FilterElementType.NotContains:
					case FilterElementType.StartsWith:
					case FilterElementType.NotStartsWith:
					case FilterElementType.EndsWith:
					case FilterElementType.NotEndsWith:
						retVal = this.CreateFilterElement(srcItem);
						break;
					default:
						// Any other type throws, and the message names the element's CLR type.
						throw new NotSupportedException(string.Format("Filter Element '{0}' doesn't supported.", srcItem.GetType()));
				}
			return retVal;
		}

		private FilterElement CreateFilterElement(FilterElement srcItem)
		{
			MetaField mi;
			string objectSource;
			string valueSource;
			FilterElementType type = srcItem.Type;
			FilterElementType retValType;
			object retValOp = srcItem.Value;
			retValType = srcItem.Type;
			object valueOperand = srcItem.Value;
			// Template values are resolved here, before the enum or link rewriting below uses the
			// value.
			if (srcItem.ValueIsTemplate)
				valueOperand = TemplateResolver.Resolve(valueOperand.ToString());

			// Only the first colon splits the source, so "Owner:Title" gives object source "Owner"
			// and value source "Title".
			int sepIndex = srcItem.Source.IndexOf(':');
			if (sepIndex != -1)
			{
				objectSource = srcItem.Source.Substring(0, sepIndex);
				valueSource = srcItem.Source.Substring(sepIndex + 1);
			}
			else
			{
				objectSource = srcItem.Source;
				valueSource = null;
			}

			// The alias PrimaryKeyId maps to the first field whose data source is in the primary
			// key. If no such field exists, the alias stays as it is.
			if (objectSource == "PrimaryKeyId")
			{
				foreach (MetaField field in this.OwnerMetaClass.Fields)
				{
					if (field.DataSource.InPrimaryKey)
					{
						objectSource = field.Name;
						break;
					}
				}
			}

			// get source
			mi = this.OwnerMetaClass.Fields[objectSource];
			
			string retValOb;
			// An unknown field keeps the whole original source as its column, including any colon
			// part.
			if (mi != null)
				retValOb = GetColumnNameByField(mi);
			else
				retValOb = srcItem.Source;
			if (mi != null && mi.IsMultivalueEnum)
			{
				// Multivalue enums are matched with In, except that NotIn is kept.
				if (retValType != FilterElementType.In && retValType != FilterElementType.NotIn)
					retValType = FilterElementType.In;

				// Strings are enumerable, so they are excluded here and treated as a single value.
				// Values 3 and 5 give "SELECT [Key] FROM mcmd_SelectedEnumValue WHERE [Id] = '3'
				// OR [Id] = '5'".
				if (!(srcItem.Value is string) && srcItem.Value is IEnumerable)
				{
					bool first = true;
					StringBuilder sb = new StringBuilder(256);
					sb.Append("SELECT [Key] FROM mcmd_SelectedEnumValue WHERE ");
					foreach (object o in (IEnumerable)srcItem.Value)
					{
						if (!first)
							sb.Append(" OR ");
						else
							first = false;
						sb.AppendFormat("[Id] = {0}", ToSqlLiteral(o));
					}
					valueOperand = sb.ToString();
				}
				else
					valueOperand = string.Format("SELECT [Key] FROM mcmd_SelectedEnumValue WHERE [Id] = {0}", ToSqlLiteral(srcItem.Value));
				// If current filter element is NOT IN, than we need to correct filter element to be (A NOT IN B OR A IS NULL)
				if (retValType == FilterElementType.NotIn)
				{
					OrBlockFilterElement lfe = new OrBlockFilterElement(
							new FilterElement(retValOb, retValType, valueOperand),
							new FilterElement(retValOb, FilterElementType.IsNull, string.Empty)
						);
					// Returns at once, so the link handling below is skipped.
					return lfe;
				}
			}

			// Get filter element for link
			if (mi != null && mi.IsLink && !string.IsNullOrEmpty(valueSource))
			{
				// The original operator and value apply to the linked field inside the subquery;
				// the outer filter is always In. The value stays a parameter, named apart from the
				// outer builder's, which takes it with the subquery.
				retValType = FilterElementType.In;
				FilterElement fe = new FilterElement(valueSource, type, retValOp);
				SelectCommandBuilderParameter subquery = new SelectCommandBuilderParameter();
				// The counter yields "@Link0Param", then "@Link1Param", and so on.
				subquery.Query = string.Format("SELECT [LinkId] FROM mcmd_MetaLink WHERE {0}", SelectCommandBuilder.GetFilterElementString(fe, "@Link" + _linkFilterCount++ + "Param", subquery.Parameters));
				valueOperand = subquery;
			}


			return new FilterElement(retValOb, retValType, valueOperand);
		}

		private static string ToSqlLiteral(object value)
		{
			// Null becomes NULL. Anything else is quoted with inner quotes doubled, so O'Neil
			// becomes 'O''Neil' and the number 3 becomes '3'.
			if (value == null)
				return "NULL";
			return "'" + value.ToString().Replace("'", "''") + "'";
		}

		private string GetColumnNameByField(MetaField mf)
		{
			// A non-empty expression wins, with every "AAA." prefix removed. Referenced fields use
			// the field name. Otherwise the field must map to exactly one column, and zero or
			// several columns throw.
			if (mf.Expression != string.Empty)
				return mf.Expression.Replace("AAA.", "");
			else if (mf.GetOriginalMetaType().McDataType == McDataType.ReferencedField)
				return mf.Name;
			else
			{
				if(mf.DataSource.Columns.Count == 0)
					throw new NotSupportedException(string.Format("Column data source of '{0}' field is empty.", mf.Name));
				if(mf.DataSource.Columns.Count > 1)
					throw new NotSupportedException(string.Format("Multi-column field '{0}' doesn't supported.", mf.Name));
				return mf.DataSource.Columns[0];
			}
		}
	}
}
