/*
 * Holds one layout control as XML and reads and writes itself by hand through IXmlSerializable. It
 * keeps a control type, a bag of free-form attributes, an optional property element and a list of
 * items. Uid, Width, Columns, Source, CellPadding and ReadOnly are typed views over entries in
 * Attributes, so once set each of them is serialized as an XML attribute next to controlType.
 * WriteXml emits the attributes, then the property, then the items. ReadXml accepts the property
 * and the items in any order and stops at the closing Control tag.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Xml.Serialization;

namespace Mediachase.Velbero.Core.Layout
{
    [XmlRoot(ElementName = "Control", Namespace = "TableLayout")]
	[Serializable()]
	public class FormControl : IXmlSerializable
	{
        private string _controlType;
        private FormControlProperty _prop;
        private List<FormItem> _items = new List<FormItem>();
        /// <summary>
        /// Holds every attribute except controlType. The typed properties read and write keys here,
        /// and the setter can replace the whole collection.
        /// </summary>
        private NameValueCollection _attributes = new NameValueCollection();

		public FormControl()
		{
		}

		public FormControl(string controlType)
		{
			this._controlType = controlType;
		}

		public string Type
		{
			get
			{
				return this._controlType;
			}
			set
			{
				this._controlType = value;
			}
		}

		public string Uid
		{
			get
			{
				return this.Attributes["uid"];
			}
			set
			{
				this.Attributes["uid"] = value;
			}
		}

		public string Width
		{
			get
			{
				return this.Attributes["width"];
			}
			set
			{
				this.Attributes["width"] = value;
			}
		}

		public string Columns
		{
			get
			{
				return this.Attributes["columns"];
			}
			set
			{
				this.Attributes["columns"] = value;
			}
		}

		public string Source
		{
			get
			{
				return this.Attributes["source"];
			}
			set
			{
				this.Attributes["source"] = value;
			}
		}

		public int CellPadding
		{
			get
			{
				// A missing or empty value reads as 0. Otherwise int.Parse applies, so "5" gives 5
				// and a non-numeric value throws FormatException.
				string text = this.Attributes["cellPadding"];
				int result;
				if (string.IsNullOrEmpty(text))
				{
					result = 0;
				}
				else
				{
					result = int.Parse(text);
				}
				return result;
			}
			set
			{
				this.Attributes["cellPadding"] = value.ToString();
			}
		}

		public FormControlProperty Property
		{
			get
			{
				return this._prop;
			}
			set
			{
				this._prop = value;
			}
		}

        /// <summary>
        /// Returns the live list and has no setter, so callers add or remove items in place.
        /// </summary>
        public List<FormItem> Items
		{
			get
			{
				return this._items;
			}
		}

		public NameValueCollection Attributes
		{
			get
			{
				return this._attributes;
			}
			set
			{
				this._attributes = value;
			}
		}

		public bool ReadOnly
		{
			get
			{
				// A missing or empty value reads as false. bool.Parse accepts "true" or "false" in
				// any case and throws on other text. The setter stores the output of
				// bool.ToString, which is "True" or "False".
				string text = this.Attributes["readOnly"];
				bool result;
				if (string.IsNullOrEmpty(text))
				{
					result = false;
				}
				else
				{
					result = bool.Parse(text);
				}
				return result;
			}
			set
			{
				this.Attributes["readOnly"] = value.ToString();
			}
		}

		System.Xml.Schema.XmlSchema IXmlSerializable.GetSchema()
		{
			return null;
		}

		void IXmlSerializable.WriteXml(System.Xml.XmlWriter writer)
		{
			// controlType is written apart from the bag, and ReadXml uses this name to keep it out
			// of Attributes.
			writer.WriteAttributeString("controlType", this.Type);
			// Each key becomes one attribute. If a key holds several values, it is written once
			// with the values joined by commas, because that is what the NameValueCollection
			// indexer returns.
			string[] array = this.Attributes.AllKeys;
			for (int i = 0; i < array.Length; i++)
			{
				string text = array[i];
				writer.WriteAttributeString(text, this.Attributes[text]);
			}

			// The property and the items are written only after all attributes, because an
			// XmlWriter cannot add attributes once child content has started.
			if (Property != null)
			{
				XmlSerializer xmlSerializer = new XmlSerializer(typeof(FormControlProperty));
				xmlSerializer.Serialize(writer, Property);
			}

			if (this.Items.Count > 0)
            {
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(FormItem));
                foreach (FormItem current in this.Items)
				{
					xmlSerializer.Serialize(writer, current);
				}
			}
		}

		void IXmlSerializable.ReadXml(System.Xml.XmlReader reader)
		{
			// This is captured before the attribute loop, because once the reader is moved onto an
			// attribute, IsEmptyElement no longer describes the Control element.
			bool isEmptyElement = reader.IsEmptyElement;
			this.Type = reader.GetAttribute("controlType");
			if (reader.HasAttributes)
			{
				for (int i = 0; i < reader.AttributeCount; i++)
				{
					reader.MoveToAttribute(i);
					if (reader.Name != "controlType")
					{
						// Add appends rather than replaces. If the control's Attributes already
						// hold a key, reading into it leaves both values under that key.
						this.Attributes.Add(reader.Name, reader.GetAttribute(i));
					}
				}
			}
			if (isEmptyElement)
			{
				// A self-closing Control element has no content and no end tag, so one Read moves
				// from the last attribute past the element.
				reader.Read();
			}
			else if (reader.Read())
			{
				// The element has content, so Read has moved from the last attribute to the first
				// child node. The loop then consumes nodes until the matching Control end tag.
				XmlSerializer xmlSerializer = new XmlSerializer(typeof(FormItem));
				XmlSerializer propSerializer = new XmlSerializer(typeof(FormControlProperty));
				// Item children and the Property element are read. Any other child is skipped.
				while (!(reader.Name == "Control" && reader.NodeType == System.Xml.XmlNodeType.EndElement))
				{
					if (reader.Name == "Item")
					{
						this.Items.Add((FormItem)xmlSerializer.Deserialize(reader));
					}
					else if (reader.NodeType == System.Xml.XmlNodeType.Element && propSerializer.CanDeserialize(reader))
					{
						// Any element the property serializer accepts as its root becomes the
						// Property. A later one overwrites an earlier one.
						this.Property = (FormControlProperty)propSerializer.Deserialize(reader);
					}
					else
					{
						// Nodes that are not recognised are stepped over one at a time. This means
						// the loop descends into unknown elements rather than skipping each one
						// whole.
						reader.Read();
					}
					// This stops on truncated input instead of looping while waiting for the
					// Control end tag.
					if (reader.EOF)
					{
						break;
					}
				}
				// Consumes the end tag so the caller's reader resumes at the node after this
				// control.
				if (reader.Name == "Control" && reader.NodeType == System.Xml.XmlNodeType.EndElement)
				{
					reader.Read();
				}
			}
		}
	}

}
