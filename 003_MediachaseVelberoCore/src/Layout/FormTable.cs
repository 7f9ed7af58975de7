/*
 * Serializes a table layout as a "Table" element carrying width, columns and cellPadding
 * attributes, with one nested "Row" element per FormRow. WriteXml and ReadXml handle the XML by
 * hand and delegate each row to an XmlSerializer for FormRow.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml;
using System.Xml.Schema;

namespace Mediachase.Velbero.Core.Layout
{
	[Serializable]
	[XmlRootAttribute("Table", Namespace = "TableLayout")]
	public class FormTable : IXmlSerializable
	{
		public FormTable()
		{
		}

		public FormTable(string width, string columns, int cellPadding)
		{
			_width = width;
			_columns = columns;
			_cellPadding = cellPadding;
		}

		string _width;
		string _columns;
		int _cellPadding;
		List<FormRow> _rows = new List<FormRow>();


		[XmlAttribute("width")]
		public string Width { get { return _width; } set { _width = value; } }
		[XmlAttribute("columns")]
		public string Columns { get { return _columns; } set { _columns = value; } }
		[XmlAttribute("cellPadding")]
		public int CellPadding { get { return _cellPadding; } set { _cellPadding = value; } }

		[XmlArrayItem("Row"), XmlArray("")]
		public List<FormRow> Rows { get { return _rows; } set { _rows = value; } }


		#region IXmlSerializable Members

		XmlSchema IXmlSerializable.GetSchema()
		{
			return null;
		}

		void IXmlSerializable.WriteXml(XmlWriter writer)
		{
			// Declares the xsi and xsd namespace prefixes on the Table element.
			writer.WriteAttributeString("xmlns", "xsi", "http://www.w3.org/2000/xmlns/", "http://www.w3.org/2001/XMLSchema-instance");
			writer.WriteAttributeString("xmlns", "xsd", "http://www.w3.org/2000/xmlns/", "http://www.w3.org/2001/XMLSchema");

			writer.WriteAttributeString("width", this.Width);
			writer.WriteAttributeString("columns", this.Columns);
			writer.WriteAttributeString("cellPadding", this.CellPadding.ToString());

			XmlSerializer x = new XmlSerializer(typeof(FormRow));
			foreach (FormRow fr in this.Rows)
			{
				x.Serialize(writer, fr);
			}
		}

		void IXmlSerializable.ReadXml(XmlReader reader)
		{
			bool wasEmpty = reader.IsEmptyElement;
			Width = reader.GetAttribute("width");
			Columns = reader.GetAttribute("columns");
			// Throws if cellPadding is absent or is not an integer.
			CellPadding = int.Parse(reader.GetAttribute("cellPadding"));

			if (!wasEmpty)
			{
				// Move past the initial wrapper element...  
				if (reader.Read())
				{
					XmlSerializer rowSerializer = new XmlSerializer(typeof(FormRow));
					// Reads up to the closing Table tag. Row elements are deserialized, which also
					// moves the reader forward, while any other node is stepped over, and reaching
					// EOF ends the loop.
					while (reader.Name != "Table" || reader.NodeType != XmlNodeType.EndElement)
					{
						if (reader.Name == "Row") this.Rows.Add((FormRow)rowSerializer.Deserialize(reader));
						else reader.Read();

						if (reader.EOF) break;
					}

					// Move past the closing wrapper element...  
					if (reader.Name == "Table" && reader.NodeType == XmlNodeType.EndElement) reader.Read();
				}
			}
			else
				// Empty element; simply move to next.  
				reader.Read();
		}

		#endregion
	}
}
