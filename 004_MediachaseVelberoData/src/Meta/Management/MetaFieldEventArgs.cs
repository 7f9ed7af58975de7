using System;

namespace Mediachase.Velbero.Data.Meta.Management
{
	/// <summary>
	/// Event data carrying a meta class and one of its meta fields.
	/// </summary>
	public class MetaFieldEventArgs : EventArgs
	{
		#region Properties
		private MetaClass _mc = null;
		private MetaField _mf = null;

		/// <summary>
		/// Initializes a new instance of the <see cref="MetaFieldEventArgs"/> class.
		/// </summary>
		public MetaFieldEventArgs(MetaClass mc, MetaField mf)
		{
			// Both values are stored as given, so either may be null.
			_mc = mc;
			_mf = mf;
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

		/// <summary>
		/// Gets the meta field.
		/// </summary>
		/// <value>The meta field.</value>
		public MetaField MetaField
		{
			get
			{
				return _mf;
			}
		}
		#endregion
	}
}
