using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Mediachase.Velbero.Data.Meta.Management
{
	/// <summary>
	/// Describes grouping on one field, with optional field lists shown before and after each
	/// group.
	/// </summary>
	[Serializable]
	public class GroupByElement
	{
		private string _fieldName;
		private SortingElementType _defaultSorting = SortingElementType.Asc;
		private bool _isPreGroupObjectVisible = false;
		private bool _isPostGroupObjectVisible = false;

		// children section
		private List<GroupByObjectField> _preGroupObjectFields = new List<GroupByObjectField>();
		private List<GroupByObjectField> _postGroupObjectFields = new List<GroupByObjectField>();

		/// <summary>
		/// Parameterless constructor is needed for XML serialization.
		/// </summary>
		public GroupByElement()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="GroupByElement"/> class.
		/// </summary>
		/// <param name="fieldName">Name of the field.</param>
		public GroupByElement(string fieldName)
		{
			_fieldName = fieldName;
		}

		/// <summary>
		/// Gets or sets the name of the field.
		/// </summary>
		/// <value>The name of the field.</value>
		public string FieldName
		{
			get { return _fieldName; }
			set { _fieldName = value; }
		}

		/// <summary>
		/// Gets or sets the default sorting.
		/// </summary>
		/// <value>The default sorting.</value>
		public SortingElementType DefaultSorting
		{
			get { return _defaultSorting; }
			set { _defaultSorting = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether this instance is pre group bar visible.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if this instance is pre group bar visible; otherwise, <c>false</c>.
		/// </value>
		public bool IsPreGroupObjectVisible
		{
			get { return _isPreGroupObjectVisible; }
			set { _isPreGroupObjectVisible = value; }
		}

		// <summary>
		// Gets the pre group object fields.
		// </summary>
		// <value>The pre group object fields.</value>
		public List<GroupByObjectField> PreGroupObjectFields
		{
			get { return _preGroupObjectFields; }
			set { _preGroupObjectFields = value; }
		}

		/// <summary>
		///  Gets or sets a value indicating whether this instance is post group bar visible.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if this instance is tail group bar visible; otherwise, <c>false</c>.
		/// </value>
		public bool IsPostGroupObjectVisible
		{
			get { return _isPostGroupObjectVisible; }
			set { _isPostGroupObjectVisible = value; }
		}

		/// <summary>
		/// Gets the tail group object fields.
		/// </summary>
		/// <value>The tail group object fields.</value>
		public List<GroupByObjectField> PostGroupObjectFields
		{
			get { return _postGroupObjectFields; }
			set { _postGroupObjectFields = value; }
		}
	}
}
