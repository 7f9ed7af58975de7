using System;

using Mediachase.Velbero.Data.Meta;
using Mediachase.Velbero.Data.Meta.Management;

namespace Mediachase.Velbero.Data.Services
{
	/// <summary>
	/// Carries the secured meta class and the role or role principal object that a
	/// <see cref="RoleManager"/> event is about.
	/// </summary>
	public class RoleChangedEventArgs : EventArgs
	{
		private MetaClass _metaClass;
		private MetaObject _object;

		/// <summary>
		/// Initializes a new instance of the <see cref="RoleChangedEventArgs"/> class.
		/// </summary>
		/// <param name="metaClass">The secured meta class.</param>
		/// <param name="metaObject">The role or role principal object.</param>
		public RoleChangedEventArgs(MetaClass metaClass, MetaObject metaObject)
		{
			_metaClass = metaClass;
			_object = metaObject;
		}

		/// <summary>
		/// Gets the secured meta class.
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
		/// Gets the role or role principal object.
		/// </summary>
		/// <value>The object.</value>
		public MetaObject Object
		{
			get
			{
				return _object;
			}
		}
	}
}
