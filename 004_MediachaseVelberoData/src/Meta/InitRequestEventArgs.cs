using System;

namespace Mediachase.Velbero.Data.Meta
{
	/// <summary>
	/// Carries the business object request that <see cref="BusinessObjectBuilder"/> has just created,
	/// so handlers can fill it before it is shown.
	/// </summary>
	public class InitRequestEventArgs : EventArgs
	{
		private BusinessObjectRequest _request;

		/// <summary>
		/// Initializes a new instance of the <see cref="InitRequestEventArgs"/> class.
		/// </summary>
		/// <param name="request">The request.</param>
		public InitRequestEventArgs(BusinessObjectRequest request)
		{
			_request = request;
		}

		/// <summary>
		/// Gets the request.
		/// </summary>
		/// <value>The request.</value>
		public BusinessObjectRequest Request
		{
			get { return _request; }
		}
	}
}
