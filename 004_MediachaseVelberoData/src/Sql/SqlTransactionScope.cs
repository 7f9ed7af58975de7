using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace Mediachase.Velbero.Data.Sql
{
	/// <summary>
	/// Opens a transaction on a <see cref="SqlContext"/>, or joins the one already open there.
	/// Only the outermost scope commits; disposing any scope that was not committed rolls the
	/// whole transaction back. Callbacks run once the transaction has completed.
	/// </summary>
	public class SqlTransactionScope : IDisposable
	{
		#region fields
		private SqlContext _context;
		/// <summary>
		/// The outermost scope when this scope joined an open transaction; null for the outermost
		/// scope itself.
		/// </summary>
		private SqlTransactionScope _owner;
		private SqlConnection _connection = null;
		private SqlTransaction _transaction = null;
		private Guid _transactionId = Guid.Empty;
		private List<SqlTransactionCallback> _callbacks = null;
		private bool _completed = false;
		#endregion

		#region constructors
		/// <summary>
		/// Initializes a new instance of the <see cref="SqlTransactionScope"/> class.
		/// </summary>
		/// <param name="context">The context.</param>
		internal SqlTransactionScope(SqlContext context)
		{
			if (context == null)
				throw new ArgumentNullException("context");

			_context = context;
			_owner = context.TransactionScope;

			if (_owner == null)
			{
				_connection = new SqlConnection(context.ConnectionString);
				_connection.Open();
				try
				{
					_transaction = _connection.BeginTransaction();
				}
				catch
				{
					_connection.Dispose();
					throw;
				}

				_transactionId = Guid.NewGuid();
				_callbacks = new List<SqlTransactionCallback>();
				context.TransactionScope = this;
			}
		}
		#endregion

		#region public properties
		/// <summary>
		/// Gets the transaction, or null once it has completed.
		/// </summary>
		/// <value>The transaction.</value>
		public SqlTransaction Transaction
		{
			get { return _owner != null ? _owner.Transaction : _transaction; }
		}

		/// <summary>
		/// Gets the id of the transaction; scopes that joined one transaction share its id.
		/// </summary>
		/// <value>The transaction id.</value>
		public Guid TransactionId
		{
			get { return _owner != null ? _owner.TransactionId : _transactionId; }
		}

		/// <summary>
		/// Gets a value indicating whether this scope joined a transaction opened by an outer scope.
		/// </summary>
		internal bool IsNested
		{
			get { return _owner != null; }
		}
		#endregion

		#region public methods
		/// <summary>
		/// Adds a callback that is called with true after the commit and with false after the
		/// rollback of the transaction.
		/// </summary>
		/// <param name="callback">The callback.</param>
		/// <param name="state">The state passed to the callback.</param>
		public void AddCallback(TransactionCallback callback, object state)
		{
			if (_owner != null)
				_owner.AddCallback(callback, state);
			else
				_callbacks.Add(new SqlTransactionCallback(callback, state));
		}

		/// <summary>
		/// Commits the transaction. In a nested scope this only marks the scope as completed.
		/// </summary>
		public void Commit()
		{
			_completed = true;

			if (_owner == null)
				Complete(true);
		}
		#endregion

		#region private methods
		private void Rollback()
		{
			_completed = true;

			if (_owner != null)
				_owner.Rollback();
			else
				Complete(false);
		}

		/// <summary>
		/// Ends the transaction, releases the connection, then calls the callbacks.
		/// </summary>
		private void Complete(bool commit)
		{
			if (_transaction == null)
			{
				// A nested scope has rolled the transaction back already.
				if (commit)
					throw new InvalidOperationException("The transaction has already been rolled back.");
				return;
			}

			SqlTransaction transaction = _transaction;
			_transaction = null;
			_context.TransactionScope = null;

			bool committed = false;
			try
			{
				if (commit)
				{
					transaction.Commit();
					committed = true;
				}
				else if (transaction.Connection != null)
				{
					// Connection is null when the server has rolled the transaction back already.
					transaction.Rollback();
				}
			}
			finally
			{
				_connection.Dispose();

				foreach (SqlTransactionCallback callback in _callbacks)
				{
					if (committed)
						callback.InvokeOnCommit(this);
					else
						callback.InvokeOnRollback(this);
				}
			}
		}
		#endregion

		#region IDisposable Members
		/// <summary>
		/// Rolls the transaction back unless this scope was committed.
		/// </summary>
		public void Dispose()
		{
			if (!_completed)
				Rollback();
		}
		#endregion
	}
}
