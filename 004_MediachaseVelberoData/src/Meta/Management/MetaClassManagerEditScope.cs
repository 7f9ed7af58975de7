using System;
using Mediachase.Velbero.Data.Sql;

namespace Mediachase.Velbero.Data.Meta.Management
{
    /// <summary>
    /// Represents transactional scope for editing Meta Model. 
    /// All changes will be saved inside transaction. 
    /// If changes were not submitted then transaction will be rolled back. 
    /// </summary>
    public class MetaClassManagerEditScope : IDisposable
    {
        /// <summary>
        /// One top-level scope per thread; nested scopes open their own transactions but do not
        /// become Current.
        /// </summary>
        [ThreadStatic]
        static MetaClassManagerEditScope _topEditScope;

        TransactionScope _transaction;

        /// <summary>
        /// Disposing without SaveChanges clears Current and disposes the transaction, which rolls
        /// it back when it was not committed. Only the scope that is Current clears Current here.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_transaction != null)
                {
                    try
                    {
                        if (Current == this)
                            Current = null;
                        ((IDisposable)_transaction).Dispose();
                    }
                    finally
                    {
                        _transaction = null;
                    }
                }
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
        }

        #endregion

        public static MetaClassManagerEditScope Current
        {
            get { return _topEditScope; }
            protected set
            {
                _topEditScope = value;
            }
        }

        /// <summary>
        /// Only the outermost scope registers the reset callback, so the meta model is reset if the
        /// transaction is not committed.
        /// </summary>
        internal MetaClassManagerEditScope()
        {
            _transaction = DataContext.Current.BeginTransaction();
            if (Current == null)
            {
                Current = this;
                DataContext.Current.RegisterResetMetaModelCallback(_transaction);
            }
        }

        /// <summary>
        /// Submits changes. 
        /// </summary>
        public void SaveChanges()
        {
            if (_transaction != null)
            {
                try
                {
                    // Only the top-level scope saves the schema and commits. A nested scope drops
                    // its transaction reference here and leaves the commit to the outermost scope.
                    if (Current == this)
                    {
                        Current = null;
                        // Save schema
                        DataContext.Current.SaveMetaModel();
                        // Submit transaction
                        _transaction.Commit();
                    }
                }
                catch
                {
                    ((IDisposable)_transaction).Dispose();
                    throw;
                }
                finally
                {
                    // Once the reference is cleared, Dispose does nothing, so calling SaveChanges
                    // twice or disposing afterwards is harmless.
                    _transaction = null;
                }
            }
        }

        /// <summary>
        /// Returns transaction that is current in current scope
        /// </summary>
        public TransactionScope Transaction
        {
            get
            {
                return _transaction;
            }
        }
    }
}
