using System;

using Mediachase.Velbero.Data.Meta;
using Mediachase.Velbero.Data.Meta.Management;

namespace Mediachase.Velbero.Data.Services
{
	/// <summary>
	/// Carries the inputs for building a security query; a handler may set Query, which stays null
	/// until one does.
	/// </summary>
	public class SecurityQueryCreatingEventArgs : EventArgs
	{
		private MetaClass _metaClass;
		/// <summary>
		/// Holds the current principal's groups as a single string.
		/// </summary>
		private string _currentPrincipalAllGroup;
		private string[] _rights;
		private MetaObject _metaObject;

		private string _query = null;

		/// <summary>
		/// Initializes a new instance of the <see cref="SecurityQueryCreatingEventArgs"/> class.
		/// </summary>
		/// <param name="metaClass">The meta class.</param>
		/// <param name="currentPrincipalAllGroup">The current principal groups.</param>
		/// <param name="rights">The rights.</param>
		/// <param name="metaObject">The meta object.</param>
		public SecurityQueryCreatingEventArgs(MetaClass metaClass, string currentPrincipalAllGroup, string[] rights, MetaObject metaObject)
		{
			_metaClass = metaClass;
			_currentPrincipalAllGroup = currentPrincipalAllGroup;
			_rights = rights;
			_metaObject = metaObject;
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
		/// Gets the rights.
		/// </summary>
		/// <value>The rights.</value>
		public string[] Rights
		{
			get
			{
				return _rights;
			}
		}

		/// <summary>
		/// Gets the object.
		/// </summary>
		/// <value>The object.</value>
		public MetaObject Object
		{
			get
			{
				return _metaObject;
			}
		}
		/// <summary>
		/// Gets or sets the query.
		/// </summary>
		/// <value>The query.</value>
		public string Query
		{
			get
			{
				return _query;
			}
			set
			{
				_query = value;
			}
		}
	}
}
