using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Xml;

namespace Mediachase.Velbero.Data.Meta.Schema
{
	/// <summary>
	/// Specifies container
	/// </summary>
	[XmlType("Container")]
	public class SchemaContainer : SchemaElement
	{
		#region Fields
		/// <summary>
		/// Holds both plain elements and nested containers; the XmlElement attributes on
		/// ChildElements map each type to its own tag.
		/// </summary>
		private List<SchemaElement> _childElements = new List<SchemaElement>();
		/// <summary>
		/// int.MaxValue is the value when the addOrderId attribute is absent.
		/// </summary>
		private int _addOrderId = int.MaxValue;
		private int _removeOrderId = int.MaxValue;
		#endregion

		#region ~ctor
		public SchemaContainer()
		{
		}

		public SchemaContainer(string name, string path, string key) : base(name, path, key)
		{
		}

		public SchemaContainer(string name, string friendlyName, string pluralName, string path, string key, SchemaElementDataType datatype, string handlerType) : base(name, friendlyName, pluralName, path, key, datatype, handlerType)
		{
		}
		#endregion

		/// <summary>
		/// Gets the children element.
		/// </summary>
		/// <value>The children element.</value>
		[XmlElement(typeof(SchemaElement), ElementName = "Element")]
		[XmlElement(typeof(SchemaContainer), ElementName = "Container")]
		public List<SchemaElement> ChildElements
		{
			get
			{
				return _childElements;
			}
		}

		/// <summary>
		/// Gets the <see cref="SchemaElement"/> with the specified index.
		/// </summary>
		public SchemaElement this[int index]
		{
			get
			{
				return ChildElements[index];
			}
		}

		/// <summary>
		/// Gets the <see cref="SchemaElement"/> with the specified name.
		/// </summary>
		public SchemaElement this[string name]
		{
			// Matches on Id, not Name, and returns null rather than throwing when nothing matches.
			get
			{
				foreach (SchemaElement se in ChildElements)
				{
					if (name == se.Id)
						return se;
				}
				return null;
			}
		}

		/// <summary>
		/// Gets or sets the add order id.
		/// </summary>
		/// <value>The add order id.</value>
		[XmlAttribute("addOrderId")]
		public int AddOrderId
		{
			get { return _addOrderId; }
			set { _addOrderId = value; }
		}

		/// <summary>
		/// Gets or sets the remove order id.
		/// </summary>
		/// <value>The remove order id.</value>
		[XmlAttribute("removeOrderId")]
		public int RemoveOrderId
		{
			get { return _removeOrderId; }
			set { _removeOrderId = value; }
		}
	}
}
