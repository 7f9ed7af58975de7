/*
 * Serializes a table row as a sequence of cells by hand through IXmlSerializable. WriteXml writes
 * the cells in list order using one shared FormCell serializer. ReadXml walks the row's children
 * and hands each Cell element to that serializer, stepping over every other node until the closing
 * Row tag. It then consumes that tag so the caller continues after the row.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;

namespace Mediachase.Velbero.Core.Layout
{
	[XmlRoot(ElementName = "Row", Namespace = "TableLayout")]
	[Serializable()]
	public class FormRow : IXmlSerializable
	{
        private List<FormCell> _cells = new List<FormCell>();

		public FormRow()
		{
		}

		public List<FormCell> Cells
		{
			get
			{
				return this._cells;
			}
			set
			{
				this._cells = value;
			}
		}

		System.Xml.Schema.XmlSchema IXmlSerializable.GetSchema()
		{
			return null;
		}

		void IXmlSerializable.WriteXml(System.Xml.XmlWriter writer)
		{
			XmlSerializer xmlSerializer = new XmlSerializer(typeof(FormCell));
			FormCell current;
            List<FormCell>.Enumerator enumerator = this.Cells.GetEnumerator();
			while (enumerator.MoveNext())
			{
				current = enumerator.Current;
				xmlSerializer.Serialize(writer, current);
			}
		}

		void IXmlSerializable.ReadXml(System.Xml.XmlReader reader)
		{
			if (reader.IsEmptyElement)
			{
				// A self-closing Row element has no end tag, so a single Read moves past it and
				// Cells is left unchanged.
				reader.Read();
			}
			else if (reader.Read())
			{
				XmlSerializer xmlSerializer = new XmlSerializer(typeof(FormCell));
				while (!(reader.Name == "Row" && reader.NodeType == System.Xml.XmlNodeType.EndElement))
				{
					if (reader.Name == "Cell")
					{
						this.Cells.Add((FormCell)xmlSerializer.Deserialize(reader));
					}
					else
					{
						reader.Read();
					}
					// This stops on truncated XML that never reaches the Row end tag.
					if (reader.EOF)
					{
						break;
					}
				}
				if (reader.Name == "Row" && reader.NodeType == System.Xml.XmlNodeType.EndElement)
				{
					reader.Read();
				}
			}
		}
	}

}
