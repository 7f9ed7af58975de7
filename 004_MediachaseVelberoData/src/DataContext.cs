using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Web;
using Mediachase.Velbero.Data.Meta.Management;
using Mediachase.Velbero.Data.Meta.Management.SqlSerialization;
using Mediachase.Velbero.Data.Sql;
using Mediachase.Velbero.Data.Sql.Management;

namespace Mediachase.Velbero.Data
{
	/// <summary>
	/// Introduces incapsuled data source with possible instumentality of SqlContext and MetaClassManager.
	/// </summary>
	public class DataContext : IDisposable
	{
		#region static properties
		/// <summary>
		/// Holds the value of 'System' userId.
		/// </summary>
		public static readonly object SystemUser = -1;

		/// <summary>
		/// Used only outside ASP.NET. Inside a request, the context lives in HttpContext.Items, so
		/// it is per request and not per thread.
		/// </summary>
		[ThreadStatic]
		static DataContext _current;
		#endregion

		#region fields
		SqlContext _sqlContext; 
		MetaClassManager _metaClassManager = null;	
		AttributeCollection _attributes = new AttributeCollection();

		// Security
		object _currentUserId = SystemUser;
		/// <summary>
		/// A user with no time zone set falls back to the server's local zone.
		/// </summary>
		TimeZone _currentUserTimeZone = TimeZone.CurrentTimeZone;

		DataContextCache _cache = new DataContextCache();
		#endregion

		#region events
		/// <summary>
		/// Occurs when a new MetaModel has been created.
		/// </summary>
		public static event MetaModelLoadEventHandler MetaModelLoad;
		internal static void RaiseMetaModelLoaded(MetaClassManager metaModel)
		{
			if (metaModel == null)
				throw new ArgumentNullException("metaModel");

			if (MetaModelLoad != null)
				MetaModelLoad(null, new MetaModelLoadEventArgs(metaModel));
		}
		#endregion

		#region constructors
		/// <summary>
		/// Creates new DataContext instance with specified connection string.
		/// </summary>
		/// <param name="ConnectionString">The connection string.</param>
		public DataContext(string ConnectionString)
		{
			_sqlContext = new SqlContext(ConnectionString);
		}
		#endregion

		#region protected methods
		/// <summary>
		/// Initializes a new instance of the <see cref="T:Mediachase.Velbero.Data.Meta.Management.MetaClassManager"></see> class.
		/// </summary>
		protected void InitMetaModel()
		{
			// The meta model is loaded from the database on first access. Nothing here locks, so
			// concurrent first access on one context can deserialize twice.
			_metaClassManager = SqlSerializer.Deserialize();
		}
		#endregion

		#region internal methods
		/// <summary>
		/// Registers callback to reset meta model.
		/// </summary>
		/// <param name="scope">The transaction scope.</param>
		internal void RegisterResetMetaModelCallback(TransactionScope scope)
		{
			// Both caches register with the scope, so a rolled-back transaction does not leave a
			// stale meta model in memory.
			SqlSerializer.RegisterResetCallback(scope);
			Database.RegisterResetCallback(scope);
		}

		/// <summary>
		/// Saves MetaModel to database.
		/// </summary>
		internal void SaveMetaModel()
		{
			SqlSerializer.Serialize(_metaClassManager);
		}
		#endregion

		#region public static properties
		/// <summary>
		/// Gets or sets the current instance of DataContext.
		/// If the value was not specified explicitly, null is returned.
		/// </summary>
		/// <value>DataContext current.</value>
		public static DataContext Current
		{
			get
			{
				if (HttpContext.Current != null)
					return HttpContext.Current.Items[typeof(DataContext).FullName] as DataContext;
				else
					return _current;
			}
			set
			{
				if (HttpContext.Current != null)
					HttpContext.Current.Items[typeof(DataContext).FullName] = value;
				else
					_current = value;

				// Setting Current to null also clears the current SqlContext.
				SqlContext.Current = value == null ? null : value.SqlContext;
			}
		}
		#endregion

		#region public properties
		/// <summary>
		/// Gets context's <see cref="MetaClassManager"/> metadata repository.
		/// </summary>
		/// <value>The meta model.</value>
		public MetaClassManager MetaModel
		{
			get
			{
				if (_metaClassManager == null)
					InitMetaModel();
				return _metaClassManager;
			}
		}

		/// <summary>
		/// Gets current <see cref="SqlContext"/> for data context.
		/// </summary>
		public SqlContext SqlContext
		{
			get
			{
				return _sqlContext;
			}
		}

		/// <summary>
		/// Gets the cache that shared between different <see cref="BusinessManagers"/> instances.
		/// </summary>
		/// <value>The cache.</value>
		public DataContextCache Cache
		{
			get
			{
				return _cache;
			}
		}
		
		/// <summary>
		/// Gets collection of attributes for data context.
		/// </summary>
		/// <value>The attributes.</value>
		public AttributeCollection Attributes
		{
			get
			{
				return _attributes;
			}
		}

		/// <summary>
		/// Quick access to <see cref="Attributes"/> collection.
		/// </summary>
		/// <value></value>
		public object this[string attributeKey]
		{
			get
			{
				return Attributes[attributeKey];
			}
			set
			{
				Attributes[attributeKey] = value;
			}
		}

		/// <summary>
		/// Gets or sets current user.
		/// If value was not set explicitly SystemUser is returned.
		/// </summary>
		/// <value>The current user id.</value>
		public object CurrentUserId
		{
			get
			{
				return _currentUserId;
			}
			set
			{
				_currentUserId = value;
			}
		}

		/// <summary>
		/// Gets or sets current user time zone.
		/// If value was not set explicitly TimeZone.CurrentTimeZone is returned.
		/// </summary>
		/// <value>The current user time zone.</value>
		public TimeZone CurrentUserTimeZone
		{
			get
			{
				return _currentUserTimeZone;
			}
			set
			{
				_currentUserTimeZone = value;
			}
		}

		#endregion

		/// <summary>
		/// Instantiates the data context based upon application settings.
		/// </summary>
		/// <returns>DataContext.</returns>
		public static DataContext FromConfig()
		{
			// A missing ConnectionString setting passes null to SqlContext.
			return new DataContext(ConfigurationManager.AppSettings["ConnectionString"]);
		}

		#region public methods
		/// <summary>
		/// Begins the transaction.
		/// </summary>
		/// <returns>Transaction scope.</returns>
		public virtual TransactionScope BeginTransaction()
		{
			// The caller must dispose the returned scope, which wraps the SQL transaction.
			return new TransactionScope(_sqlContext.BeginTransaction());
		}

		/// <summary>
		/// Substitutes default data context with specified one.
		/// </summary>
		/// <param name="newContext">New DataContext.</param>
		/// <returns>Provides automatic switch back to available context instance.</returns>
		public DataContextSwitcher Switch(DataContext newContext)
		{
			if (newContext == null)
				throw new ArgumentNullException("newContext");

			// The switcher is expected to restore the previous context when disposed, so use it in
			// a using block.
			return new DataContextSwitcher(newContext);
		}

		#endregion
		#region IDisposable Members

		/// <summary>
		/// Releases unmanaged resources and performs other cleanup operations before the
		/// <see cref="DataContext"/> is reclaimed by garbage collection.
		/// </summary>
		/// <param name="disposing"></param>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				// The meta model and cache are not released here; only the SQL connection context
				// is disposed.
				_sqlContext.Dispose();
			}
		}

		/// <summary>
		/// Performs application-defined tasks associated with freeing,
		/// releasing, or resetting unmanaged resources.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		#endregion
		#region public methods

		/// <summary>
		/// Gets the meta class for specific data context.
		/// </summary>
		/// <param name="metaClassName">Name of the meta class.</param>
		/// <returns></returns>
		public MetaClass GetMetaClass(string metaClassName)
		{
			if (metaClassName == null)
				throw new ArgumentNullException("metaClassName");

			MetaClass mc = MetaModel.MetaClasses[metaClassName];

			if (mc == null)
				throw new ArgumentException ("Invalid meta class name = " + metaClassName);
			return mc;
		}

		/// <summary>
		/// Gets the meta view for specific data context.
		/// </summary>
		/// <param name="metaViewName">Name of the meta view.</param>
		/// <returns></returns>
		public MetaView GetMetaView(string metaViewName)
		{
			if (metaViewName == null)
				throw new ArgumentNullException("metaViewName");

			MetaView mc = MetaModel.MetaViews[metaViewName];

			if (mc == null)
				throw new ArgumentException("Invalid meta view name = " + metaViewName);
			return mc;
		}

		/// <summary>
		/// Gets the meta field type.
		/// </summary>
		/// <param name="metaFieldTypeName">Name of the meta field type name.</param>
		/// <returns></returns>
		public MetaFieldType GetMetaFieldType(string metaFieldTypeName)
		{
			if (metaFieldTypeName == null)
				throw new ArgumentNullException("metaFieldTypeName");

			MetaFieldType mc = MetaModel.RegisteredTypes[metaFieldTypeName];

			if (mc == null)
				throw new ArgumentException("Invalid meta field type name = " + metaFieldTypeName);
			return mc;
		}
		#endregion

	}

	#region DataRowComparer

	/// <summary>
	/// Compares rows by index so that an index array can be sorted without moving the DataRows
	/// themselves.
	/// </summary>
	internal class DataRowComparer : System.Collections.Generic.IComparer<int>
	{
		McTableConfigRows _rows;
		private SortingElementCollection _sorting = null;
		internal DataRowComparer(SortingElementCollection sorting, McTableConfigRows rows)
		{
			_sorting = sorting;
			_rows = rows;
		}

		#region IComparer<int> Members

		/// <summary>
		/// Compares the rows at the specified indexes.
		/// </summary>
		/// <param name="xIndex">The index of the first row.</param>
		/// <param name="yIndex">The index of the second row.</param>
		/// <returns></returns>
		public int Compare(int xIndex, int yIndex)
		{
			System.Data.DataRow x = _rows.PrimaryRows[xIndex];
			System.Data.DataRow y = _rows.PrimaryRows[yIndex];

			// Result defaults to 1, so rows equal on every key never compare as equal: the
			// SortedDictionary in DataSetSelectBuilder.Select would refuse the second as a
			// duplicate key.
			int result = 1;
			int compareResult = 0;
			
			System.Data.DataRelation dr;
			JoinedColumnInfo colInfo;

			System.Data.DataRow[] rowsX;
			System.Data.DataRow[] rowsY;

			System.Data.DataRow subRowX;
			System.Data.DataRow subRowY;

			string pkName;

			foreach (SortingElement se in _sorting)
			{
				dr = null;

				if (_rows.Columns.TryGetValue(se.Source, out dr))
				{
					// A null relation means the column is on the primary row itself. Otherwise the
					// value comes from the first child row, and throws if there is none.
					if (dr == null)
					{
						compareResult = Compare(x[se.Source], y[se.Source], se.Type);
					}
					else
					{
						compareResult = Compare((x.GetChildRows(dr)[0])[se.Source], (y.GetChildRows(dr)[0])[se.Source], se.Type);
					}
				}
				else
				{
					colInfo = _rows.JoinedColumns[se.Source];

					// The key column must hold an int, and every row must have an entry in
					// JoinedRows, or the indexer throws.
					rowsX = _rows.JoinedRows[(int)x[_rows.Key]];
					rowsY = _rows.JoinedRows[(int)y[_rows.Key]];

					pkName = colInfo.table.Relation.PrimaryKeyTable;

					subRowX = FindSubRow(rowsX, pkName);
					subRowY = FindSubRow(rowsY, pkName);

					if (subRowX == null && subRowY == null)
					{
						compareResult = 0;
					}
					else if (subRowX == null)
					{
						// A missing joined row sorts like a null value, first when ascending.
						compareResult = se.Type == SortingElementType.Asc ? -1 : 1;
					}
					else if (subRowY == null)
					{
						compareResult = se.Type == SortingElementType.Asc ? 1 : -1;
					}
					else
						compareResult = Compare(subRowX[colInfo.column.Name], subRowY[colInfo.column.Name], se.Type);
				}

				if (compareResult != 0)
				{
					result = compareResult;
					break;
				}
			}


			return result;
		}

		#endregion
		/// <summary>
		/// Returns the first joined row that comes from the given primary key table, or null when
		/// there are no joined rows.
		/// </summary>
		System.Data.DataRow FindSubRow(System.Data.DataRow[] joinedRows, string pkTableName)
		{
			if (joinedRows != null)
				foreach (System.Data.DataRow subRow in joinedRows)
				{
					if (subRow.Table.TableName == pkTableName)
					{
						return subRow;
					}
				}
			return null;
		}

		private int Compare(object x, object y, SortingElementType sortingElementType)
		{
			// Nulls come first when ascending and last when descending.
			if (x == DBNull.Value && y == DBNull.Value)
			{
				return 0;
			}
			else if (sortingElementType == SortingElementType.Asc)
			{
				if (x == DBNull.Value)
				{
					return -1;
				}
				else if (y == DBNull.Value)
				{
					return 1;
				}
				else if (x is string) // special sorting of strings

				{
					// Strings compare case-insensitively with the current culture.
					return String.Compare((string)x, (string)y, true);
				}
				else
					return ((IComparable)x).CompareTo(y);
			}
			else 
			{
				if (x == DBNull.Value)
				{
					return 1;
				}
				else if (y == DBNull.Value)
				{
					return -1;
				}
				else if (x is string) // special sorting of strings

				{
					// Descending order comes from swapping the arguments, not from negating, which
					// avoids negating int.MinValue.
					return String.Compare((string)y, (string)x, true);
				}
				else
					return ((IComparable)y).CompareTo(x);
			}
		}

	}
	#endregion
}
