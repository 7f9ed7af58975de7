using System;
using System.Xml.Serialization;

namespace Mediachase.Velbero.Data.Meta.Schema
{
	/// <summary>
	/// Represents elements of Ignore elements list of SchemaManager
	/// </summary>
	[XmlType("Ignore")]
	public class IgnoreElement
	{
		/// <summary>
		/// One ignore rule. Name patterns use '*' for any run of characters and '?' for at most
		/// one. Parent keys are a ';'-separated list of patterns.
		/// </summary>
		private string _id;
		private string _keyPattern;
		private string _parentKeys;
		private string[] _tmpParentKeys = null;

		public IgnoreElement()
		{
		}

		[XmlAttribute("id")]
		public string Id
		{
			set
			{
				_id = value;
			}
			get
			{
				return _id;
			}
		}

		/// <summary>
		/// Gets or sets the name pattern.
		/// </summary>
		/// <value>The name pattern.</value>
		/// <remarks>
		/// Support '*' - means zero or more any chars.
		/// Support '?' - means zero or one any chars.
		/// </remarks>
		[XmlAttribute("name")]
		public string NamePattern
		{
			set { _keyPattern = value; }
			get { return _keyPattern; }
		}

		/// <summary>
		/// Gets or sets the parent keys.
		/// </summary>
		/// <value>The parent keys.</value>
		/// <remarks>
		/// Use ';' to split.
		/// </remarks>
		[XmlAttribute("parentKeys")]
		public string ParentKeys
		{
			set
			{	// Reset cached patterns
				// Clearing the cache here makes sure GetParentKeyPatterns reflects the new value.
				_tmpParentKeys = null;
				_parentKeys = value;
			}
			get { return _parentKeys; }
		}

		/// <summary>
		/// Gets the parent key patterns.
		/// </summary>
		public string[] GetParentKeyPatterns()
		{
			// The same array is handed to every caller, so changing its elements changes the
			// cached patterns until ParentKeys is set again.
			if (_tmpParentKeys != null)
				return _tmpParentKeys;

			// Perform split
			if (String.IsNullOrEmpty(ParentKeys))
				_tmpParentKeys = new string[0];
			else
				_tmpParentKeys = ParentKeys.Split(';');

			return _tmpParentKeys;
		}
	}
}
