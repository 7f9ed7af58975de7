/*
 * Holds one TransactionCallback with a state object, invoking it with true from InvokeOnCommit and
 * with false from InvokeOnRollback, passing the stored state each time.
 */
using System.Transactions;
using System.Data.Common;
using System.Data.SqlClient;

namespace Mediachase.Velbero.Data.Sql
{
	public class SqlTransactionCallback
	{
		private event TransactionCallback _callback;

		private object _state = null;

		public SqlTransactionCallback(TransactionCallback callback, object state)
		{
			_callback += callback;
			_state = state;
		}

		public void InvokeOnCommit(SqlTransactionScope scope)
		{
			_callback(true, _state);
		}

		/// <summary>
		/// Invokes on rollback.
		/// </summary>
		public void InvokeOnRollback(SqlTransactionScope scope)
		{
			_callback(false, _state);
		}
	}
}
