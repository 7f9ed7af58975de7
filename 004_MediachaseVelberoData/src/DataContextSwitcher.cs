/*
 * Makes the given DataContext current for the lifetime of this object and puts the previous one
 * back on RestoreContex or Dispose, so a using block scopes the switch.
 */
using System;

namespace Mediachase.Velbero.Data
{
	public class DataContextSwitcher : IDisposable
	{
		DataContext _prevContext = null;
		bool _restored = false;

		public DataContextSwitcher(DataContext newContext)
		{
			if (newContext == null)
				throw new ArgumentNullException("newContext");

			_prevContext = DataContext.Current;
			DataContext.Current = newContext;
		}

		public DataContext PreviousContext
		{
			get { return _prevContext; }
		}

		public DataContext CurrentContext
		{
			get { return DataContext.Current; }
		}

		/// <summary>
		/// Runs at most once, so later calls, including Dispose, leave the current context alone.
		/// PreviousContext returns null afterward.
		/// </summary>
		public void RestoreContex()
		{
			if (!_restored)
			{
				DataContext.Current = PreviousContext;
				_prevContext = null;
				_restored = true;
			}
		}

		#region IDisposable Members
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				RestoreContex();
			}
		}
		#endregion
	}
}
