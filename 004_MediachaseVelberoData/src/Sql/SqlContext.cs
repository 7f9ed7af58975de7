using System;
using System.Data.SqlClient;
using System.Web;
using Mediachase.Velbero.Data.Sql.Management;

namespace Mediachase.Velbero.Data.Sql
{
	/// <summary>
	/// Holds the connection string of one database, its <see cref="Management.Database"/> schema
	/// and the transaction currently open on it. Without an open transaction each command runs
	/// on a connection of its own.
	/// </summary>
	public class SqlContext : IDisposable
	{
		#region static fields
		/// <summary>
		/// Used only outside ASP.NET. Inside a request, the context lives in HttpContext.Items, so
		/// it is per request and not per thread.
		/// </summary>
		[ThreadStatic]
		static SqlContext _current;
		#endregion

		#region fields
		string _connectionString;
		Database _database = null;
		SqlTransactionScope _transactionScope = null;
		#endregion

		#region constructors
		/// <summary>
		/// Initializes a new instance of the <see cref="SqlContext"/> class.
		/// </summary>
		/// <param name="connectionString">The connection string.</param>
		public SqlContext(string connectionString)
		{
			_connectionString = connectionString;
		}
		#endregion

		#region public static properties
		/// <summary>
		/// Gets or sets the current instance of SqlContext.
		/// If the value was not specified explicitly, null is returned.
		/// </summary>
		/// <value>SqlContext current.</value>
		public static SqlContext Current
		{
			get
			{
				if (HttpContext.Current != null)
					return HttpContext.Current.Items[typeof(SqlContext).FullName] as SqlContext;
				else
					return _current;
			}
			set
			{
				if (HttpContext.Current != null)
					HttpContext.Current.Items[typeof(SqlContext).FullName] = value;
				else
					_current = value;
			}
		}
		#endregion

		#region public properties
		/// <summary>
		/// Gets the connection string.
		/// </summary>
		/// <value>The connection string.</value>
		public string ConnectionString
		{
			get { return _connectionString; }
		}

		/// <summary>
		/// Gets or sets the database schema. It is created on first access for the database that
		/// the connection string names.
		/// </summary>
		/// <value>The database.</value>
		public Database Database
		{
			get
			{
				if (_database == null)
					_database = new Database();
				return _database;
			}
			set
			{
				_database = value;
			}
		}

		/// <summary>
		/// Gets the open transaction, or null when no transaction is open.
		/// </summary>
		/// <value>The transaction.</value>
		public SqlTransaction Transaction
		{
			get { return _transactionScope == null ? null : _transactionScope.Transaction; }
		}

		/// <summary>
		/// Gets the outermost scope of the open transaction, or null when no transaction is open.
		/// </summary>
		/// <value>The transaction scope.</value>
		public SqlTransactionScope TransactionScope
		{
			get { return _transactionScope; }
			internal set { _transactionScope = value; }
		}
		#endregion

		#region public methods
		/// <summary>
		/// Gets the table with the specified name from <see cref="Database"/>, or null.
		/// </summary>
		/// <param name="tableName">Name of the table.</param>
		/// <returns></returns>
		public Table GetTable(string tableName)
		{
			return Database.Tables[tableName];
		}

		/// <summary>
		/// Begins the transaction. While one is open, the new scope joins it.
		/// </summary>
		/// <returns>Transaction scope.</returns>
		public SqlTransactionScope BeginTransaction()
		{
			// The caller must dispose the returned scope; disposing it without Commit rolls back.
			return new SqlTransactionScope(this);
		}
		#endregion

		#region IDisposable Members
		/// <summary>
		/// Rolls back the transaction that is still open.
		/// </summary>
		/// <param name="disposing"></param>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (_transactionScope != null)
					_transactionScope.Dispose();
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
	}
}
