using System;

namespace Mediachase.Velbero.Data.Services
{
	/// <summary>
	/// Turns the read filter of secured queries off on this thread until the scope is disposed.
	/// Scopes may be nested; the filter comes back when the last one is disposed.
	/// </summary>
	public class SkipSecurityCheckScope : IDisposable
	{
		/// <summary>
		/// Number of scopes open on this thread.
		/// </summary>
		[ThreadStatic]
		private static int _openScopes;

		private bool _disposed;

		/// <summary>
		/// Initializes a new instance of the <see cref="SkipSecurityCheckScope"/> class.
		/// </summary>
		public SkipSecurityCheckScope()
		{
			_openScopes++;
		}

		/// <summary>
		/// Gets a value indicating whether a scope is open on this thread.
		/// </summary>
		/// <value><c>true</c> if the security check is skipped; otherwise, <c>false</c>.</value>
		public static bool IsActive
		{
			get { return _openScopes > 0; }
		}

		#region IDisposable Members
		/// <summary>
		/// Closes the scope; a second call does nothing.
		/// </summary>
		public void Dispose()
		{
			if (!_disposed)
			{
				_disposed = true;
				_openScopes--;
			}
		}
		#endregion
	}
}
