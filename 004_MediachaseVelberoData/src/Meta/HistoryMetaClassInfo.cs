using System;

namespace Mediachase.Velbero.Data.Meta
{
	/// <summary>
	/// Represents history information for meta class.
	/// </summary>
	[Serializable]
	public class HistoryMetaClassInfo
	{
		/// <summary>
		/// Collection&lt;string&gt; is not the BCL generic here, because
		/// System.Collections.ObjectModel is not imported; it resolves within this namespace.
		/// </summary>
		Collection<string> _selectedFields = new Collection<string>();

		/// <summary>
		/// Initializes a new instance of the <see cref="HistoryMetaClassInfo"/> class.
		/// </summary>
		public HistoryMetaClassInfo()
		{ }

		/// <summary>
		/// Gets a list of fields, that user want to track changes for.
		/// </summary>
		public Collection<string> SelectedFields
		{
			get
			{
				return _selectedFields;
			}
		}
	}
}
