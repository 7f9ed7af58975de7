using System;

namespace Mediachase.Velbero.Data.Meta.Management
{
	/// <summary>
	/// MetaFieldMapping class which allows to map some Field to Another in different contexts
	/// </summary>
	[Serializable]
	public class MetaFieldMapping
	{
		private string _srcMetaClassName = String.Empty;
		private string _srcMetaFieldName = String.Empty;
		private string _destMetaClassName = String.Empty;
		private string _destMetaFieldName = String.Empty;
		
		#region Constructor
		/// <summary>
		/// Initializes a new instance of the MetaFieldMapping class
		/// </summary>
		public MetaFieldMapping()
		{
		}

		/// <summary>
		/// Initializes a new instance of the MetaFieldMapping class
		/// </summary>
		/// <param name="SrcMetaClassName">Name of the SRC meta class.</param>
		/// <param name="SrcMetaFieldName">Name of the SRC meta field.</param>
		/// <param name="DestMetaClassName">Name of the DEST meta class.</param>
		/// <param name="DestMetaFieldName">Name of the DEST meta field.</param>
		public MetaFieldMapping(string SrcMetaClassName, string SrcMetaFieldName, string DestMetaClassName, string DestMetaFieldName)
		{
			// Routed through the property setters, which accept null and replace the empty-string
			// defaults.
			this.SrcMetaClassName = SrcMetaClassName;
			this.SrcMetaFieldName = SrcMetaFieldName;
			this.DestMetaClassName = DestMetaClassName;
			this.DestMetaFieldName = DestMetaFieldName;
		}

		/// <summary>
		/// Initializes a new instance of the MetaFieldMapping class
		/// </summary>
		/// <param name="SrcMetaField">The SRC meta field.</param>
		/// <param name="DestMetaField">The DEST meta field.</param>
		public MetaFieldMapping(MetaField SrcMetaField, MetaField DestMetaField)
		{
			// Only the owner class and field names are kept. The mapping holds no reference to the
			// MetaField objects, so it serializes as four strings.
			SrcMetaClassName = SrcMetaField.Owner.Name;
			SrcMetaFieldName = SrcMetaField.Name;
			DestMetaClassName = DestMetaField.Owner.Name;
			DestMetaFieldName = DestMetaField.Name;
		}
		#endregion

		#region Properties
		/// <summary>
		/// Gets or sets the name of the SRC meta class.
		/// </summary>
		/// <value>The name of the SRC meta class.</value>
		public string SrcMetaClassName
		{
			// The name fields default to empty strings, so an unset mapping reads "" rather than
			// null.
			get { return _srcMetaClassName; }
			set { _srcMetaClassName = value; }
		}

		/// <summary>
		/// Gets or sets the name of the SRC meta field.
		/// </summary>
		/// <value>The name of the SRC meta field.</value>
		public string SrcMetaFieldName
		{
			get { return _srcMetaFieldName; }
			set { _srcMetaFieldName = value; }
		}

		/// <summary>
		/// Gets or sets the name of the DEST meta class.
		/// </summary>
		/// <value>The name of the DEST meta class.</value>
		public string DestMetaClassName
		{
			get { return _destMetaClassName; }
			set { _destMetaClassName = value; }
		}

		/// <summary>
		/// Gets or sets the name of the DEST meta field.
		/// </summary>
		/// <value>The name of the DEST meta field.</value>
		public string DestMetaFieldName
		{
			get { return _destMetaFieldName; }
			set { _destMetaFieldName = value; }
		}
		#endregion
	}
}
