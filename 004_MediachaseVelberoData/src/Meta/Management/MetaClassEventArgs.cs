using System;

namespace Mediachase.Velbero.Data.Meta.Management
{
	/// <summary>
	/// Event data carrying a meta class.
	/// </summary>
	public class MetaClassEventArgs : EventArgs
	{
		#region Properties
		private MetaClass _mc = null;

		/// <summary>
		/// Initializes a new instance of the <see cref="MetaClassEventArgs"/> class.
		/// </summary>
		/// <param name="mc">The meta class.</param>
		public MetaClassEventArgs(MetaClass mc)
		{
			_mc = mc;
		}

		/// <summary>
		/// Gets the meta class.
		/// </summary>
		/// <value>The meta class.</value>
		public MetaClass MetaClass
		{
			get
			{
				return _mc;
			}
		}
		#endregion
	}
}
