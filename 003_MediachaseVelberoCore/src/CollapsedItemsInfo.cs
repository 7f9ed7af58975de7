using System;
using System.Collections;

namespace Mediachase.Velbero.Core
{
	/// <summary>
	/// Expanded/Collapsed result information.
	/// </summary>
	[Serializable]
	public class CollapsedItemsInfo
	{
		/// <summary>
		/// A new instance is Expanded, with an empty Exceptions list.
		/// </summary>
		CollapsedItemsMode _mode = CollapsedItemsMode.Expanded;
		ArrayList _exceptions = new ArrayList();

		public CollapsedItemsInfo()
		{
		}

		/// <summary>
		/// Gets or sets the mode.
		/// </summary>
		/// <value>The mode.</value>
		public CollapsedItemsMode Mode
		{
			get { return _mode; }
			set { _mode = value; }
		}

		/// <summary>
		/// Gets or sets the exceptions.
		/// </summary>
		/// <value>The exceptions.</value>
		public ArrayList Exceptions
		{
			get { return _exceptions; }
			set { _exceptions = value; }
		}
	}
}
