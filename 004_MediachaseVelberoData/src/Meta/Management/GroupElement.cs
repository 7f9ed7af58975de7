using System;
using System.Xml.Serialization;

namespace Mediachase.Velbero.Data.Meta.Management
{
	/// <summary>
	/// Describes a named grouping by a field.
	/// </summary>
	[Serializable]
	public class GroupElement
	{
		#region Vars
		/// <summary>
		/// The name fields start empty and the attributes start as an empty collection, so an unset
		/// element never returns null unless a caller assigns null.
		/// </summary>
		private string _name = string.Empty;
		private string _friendlyName = string.Empty;
		private string _fieldName = string.Empty;
		private AttributeCollection _attributes = new AttributeCollection();
		#endregion

		#region Constructors
		/// <summary>
		/// Initializes a new instance of the <see cref="GroupElement"/> class.
		/// </summary>
		public GroupElement()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="GroupElement"/> class.
		/// </summary>
		/// <param name="Name">The name.</param>
		/// <param name="FieldName">Name of the field.</param>
		public GroupElement(string Name, string FieldName)
		{
			// FriendlyName keeps its empty default when this two-argument constructor is used.
			this.Name = Name;
			this.FieldName = FieldName;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="GroupElement"/> class.
		/// </summary>
		/// <param name="Name">The name.</param>
		/// <param name="FriendlyName">Name of the friendly.</param>
		/// <param name="FieldName">Name of the field.</param>
		public GroupElement(string Name, string FriendlyName, string FieldName)
		{
			this.Name = Name;
			this.FriendlyName = FriendlyName;
			this.FieldName = FieldName;
		}
		#endregion

		#region Properties
		/// <summary>
		/// Gets or sets the name.
		/// </summary>
		/// <value>The name.</value>
		public string Name
		{
			get { return _name; }
			set { _name = value; }
		}

		/// <summary>
		/// Gets or sets the name of the friendly.
		/// </summary>
		/// <value>The name of the friendly.</value>
		public string FriendlyName
		{
			get { return _friendlyName; }
			set { _friendlyName = value; }
		}

		/// <summary>
		/// Gets or sets the attributes.
		/// </summary>
		/// <value>The attributes.</value>
		public AttributeCollection Attributes
		{
			// The setter replaces the whole collection. Any reference held from an earlier get no
			// longer reflects this element's attributes.
			get { return _attributes; }
			set { _attributes = value; }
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
		#endregion
	}
}
