using System;
using Mediachase.Velbero.Data.Meta.Management;
using Mediachase.Velbero.Data.Sql;

namespace Mediachase.Velbero.Data
{
	/// <summary>
	/// Transaction of a <see cref="DataContext"/>, wrapping a <see cref="Sql.SqlTransactionScope"/>.
	/// The outermost scope runs the triggers registered with <see cref="TriggerManager"/> after
	/// its commit.
	/// </summary>
	public class TransactionScope : IDisposable
	{
		SqlTransactionScope _sqlTransactionScope;

		/// <summary>
		/// Initializes a new instance of the <see cref="TransactionScope"/> class.
		/// </summary>
		/// <param name="sqlTransactionScope">The SQL transaction scope.</param>
		public TransactionScope(SqlTransactionScope sqlTransactionScope)
		{
			if (sqlTransactionScope == null)
				throw new ArgumentNullException("sqlTransactionScope");

			_sqlTransactionScope = sqlTransactionScope;

			// Nested scopes share the outermost scope's callbacks, so triggers are hooked once.
			if (!sqlTransactionScope.IsNested)
				TriggerManager.AssignTransactionScope(this);
		}

		/// <summary>
		/// Gets the wrapped SQL transaction scope.
		/// </summary>
		/// <value>The SQL transaction scope.</value>
		public SqlTransactionScope SqlTransactionScope
		{
			get { return _sqlTransactionScope; }
		}

		/// <summary>
		/// Adds a callback that is called when the transaction completes.
		/// </summary>
		/// <param name="callback">The callback.</param>
		/// <param name="state">The state passed to the callback.</param>
		public void AddCallback(TransactionCallback callback, object state)
		{
			_sqlTransactionScope.AddCallback(callback, state);
		}

		/// <summary>
		/// Commits the transaction.
		/// </summary>
		public void Commit()
		{
			_sqlTransactionScope.Commit();
		}

		#region IDisposable Members
		/// <summary>
		/// Rolls the transaction back unless it was committed.
		/// </summary>
		public void Dispose()
		{
			_sqlTransactionScope.Dispose();
		}
		#endregion
	}
}
