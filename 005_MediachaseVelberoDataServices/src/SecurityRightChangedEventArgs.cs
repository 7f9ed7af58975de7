using System;

using Mediachase.Velbero.Data.Meta.Management;

namespace Mediachase.Velbero.Data.Services
{
	/// <summary>
	/// Security event arguments that contains info about changed security rights in meta class
	/// </summary>
	[Serializable()]
	public class SecurityRightChangedEventArgs : EventArgs
	{
		private string _rightName;
		private string _rightFriendlyName;
		private MetaClass _metaClass;

		/// <summary>
		/// Initializes a new instance of the <see cref="SecurityRightChangedEventArgs"/> class.
		/// </summary>
		/// <param name="metaClass">The meta class.</param>
		/// <param name="rightName">The right name.</param>
		/// <param name="rightFriendlyName">The right friendly name.</param>
		public SecurityRightChangedEventArgs(MetaClass metaClass, string rightName, string rightFriendlyName)
		{
			_metaClass = metaClass;
			_rightName = rightName;
			_rightFriendlyName = rightFriendlyName;
		}

		/// <summary>
		/// Gets the name.
		/// </summary>
		/// <value>The name.</value>
		public string RightName
		{
			get
			{
				return _rightName;
			}
		}

		/// <summary>
		/// Gets the name of the friendly.
		/// </summary>
		/// <value>The name of the friendly.</value>
		public string RightFriendlyName
		{
			get
			{
				return _rightFriendlyName;
			}
		}

		/// <summary>
		/// Gets the meta class.
		/// </summary>
		/// <value>The meta class.</value>
		public MetaClass MetaClass
		{
			get
			{
				return _metaClass;
			}
		}
	}
}
