using System;

namespace Mediachase.Velbero.Data.Meta
{
	/// <summary>
	/// Specifies the options for data loading operations
	/// </summary>
	[Flags]
	public enum MetaObjectOptions
	{
		/// <summary>
		/// Don't include any additional data storages, when MetaObject loading
		/// </summary>
		None = 0,

		/// <summary>
		/// Include Card Properties in LoadObjects method.
		/// </summary>
		LoadCardProperties = 0x00000001,

		/// <summary>
		/// Default load options.
		/// </summary>
		Default = LoadCardProperties
	}
}
