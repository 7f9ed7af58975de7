using System;

using Mediachase.Velbero.Data.Meta.Management;

namespace Mediachase.Velbero.Data.Services
{
	/// <summary>
	/// Carries the inputs for building the read condition of a secured query; a handler may set
	/// Condition, which stays null until one does.
	/// </summary>
	public class SecurityQueryConditionCreatingEventArgs : EventArgs
	{
		private MetaClass _metaClass;
		/// <summary>
		/// Holds the SQL that selects the current principal and its groups.
		/// </summary>
		private string _currentPrincipalAllGroup;

		private string _condition = null;

		/// <summary>
		/// Initializes a new instance of the <see cref="SecurityQueryConditionCreatingEventArgs"/> class.
		/// </summary>
		/// <param name="metaClass">The meta class.</param>
		/// <param name="currentPrincipalAllGroup">The current principal groups.</param>
		public SecurityQueryConditionCreatingEventArgs(MetaClass metaClass, string currentPrincipalAllGroup)
		{
			_metaClass = metaClass;
			_currentPrincipalAllGroup = currentPrincipalAllGroup;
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

		/// <summary>
		/// Gets the current principal all groups.
		/// </summary>
		/// <value>The current principal all groups.</value>
		public string CurrentPrincipalAllGroup
		{
			get
			{
				return _currentPrincipalAllGroup;
			}
		}

		/// <summary>
		/// Gets or sets the condition.
		/// </summary>
		/// <value>The condition.</value>
		public string Condition
		{
			get
			{
				return _condition;
			}
			set
			{
				_condition = value;
			}
		}
	}
}
