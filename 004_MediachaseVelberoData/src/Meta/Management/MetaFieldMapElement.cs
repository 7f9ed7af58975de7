using System;

namespace Mediachase.Velbero.Data.Meta.Management
{
	/// <summary>
	/// One pair of a field map: the source field whose value goes to the destination field.
	/// </summary>
	[Serializable]
	public class MetaFieldMapElement
	{
		private MetaField _srcMetaField;
		private MetaField _destMetaField;

		/// <summary>
		/// Initializes a new instance of the <see cref="MetaFieldMapElement"/> class.
		/// </summary>
		public MetaFieldMapElement()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="MetaFieldMapElement"/> class.
		/// </summary>
		/// <param name="srcMetaField">The source meta field.</param>
		/// <param name="destMetaField">The destination meta field.</param>
		public MetaFieldMapElement(MetaField srcMetaField, MetaField destMetaField)
		{
			_srcMetaField = srcMetaField;
			_destMetaField = destMetaField;
		}

		/// <summary>
		/// Gets or sets the source meta field.
		/// </summary>
		public MetaField SourceMetaField
		{
			get { return _srcMetaField; }
			set { _srcMetaField = value; }
		}

		/// <summary>
		/// Gets or sets the destination meta field.
		/// </summary>
		public MetaField DestanationMetaField
		{
			get { return _destMetaField; }
			set { _destMetaField = value; }
		}
	}
}
