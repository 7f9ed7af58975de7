/*
 * Models one cell of a table form layout: a name, a column span and an ordered list of FormSection
 * objects. Custom IXmlSerializable code writes the two attributes and then each section as its own
 * Section element. ReadXml reverses this by reading the attributes, then walking the child nodes
 * up to the closing Cell tag.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Mediachase.Velbero.Core.Layout
{
    [Serializable]
    [XmlRoot(ElementName = "Cell", Namespace = "TableLayout")]
    public class FormCell : IXmlSerializable
    {
        private string _name;
        /// <summary>
        /// Starts at 1 for cells built without a span, but ReadXml always overwrites it from the
        /// colSpan attribute.
        /// </summary>
        private int _colSpan = 1;
        /// <summary>
        /// Created non-null so that ReadXml can append sections straight away; ReadXml adds to this
        /// list and never replaces it.
        /// </summary>
        private List<FormSection> _sections = new List<FormSection>();

        #region Constructor
        public FormCell()
        { }

        public FormCell(string name)
        {
            _name = name;
        }

        public FormCell(string name, int colSpan)
        {
            _name = name;
            _colSpan = colSpan;
        }
        #endregion

        #region Properties

        [XmlAttribute("colSpan")]
        public int ColSpan
        {
            get { return _colSpan; }
            set { _colSpan = value; }
        }

        [XmlAttribute("name")]
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public List<FormSection> Sections
        {
            get { return _sections; }
            set { _sections = value; }
        }

        #endregion

        #region IXmlSerializable Members

        XmlSchema IXmlSerializable.GetSchema()
        {
            return null;
        }

        void IXmlSerializable.WriteXml(System.Xml.XmlWriter writer)
        {
            // Attributes have to be written before any child element, so the sections are
            // serialized only after both attributes.
            writer.WriteAttributeString("colSpan", this.ColSpan.ToString());
            writer.WriteAttributeString("name", this.Name);
            
            // since this is only a fragment of the XML document, each element will be
            // serialized individually
            XmlSerializer xs = new XmlSerializer(typeof(FormSection));
            foreach (FormSection fs in this.Sections)
                xs.Serialize(writer, fs);
        }

        void IXmlSerializable.ReadXml(System.Xml.XmlReader reader)
        {
            // Read before the reader moves on: a self-closing <Cell/> has no end tag, so this flag
            // is the only way to know that no children follow.
            bool isEmpty = reader.IsEmptyElement;
            // colSpan is required on input, because a missing attribute gives int.Parse a null and
            // it throws, while a missing name just leaves Name null.
            this.ColSpan= int.Parse(reader.GetAttribute("colSpan"));
            this.Name = reader.GetAttribute("name");

            if (isEmpty)
            {
                reader.Read();
                return;
            }

            // Moves past the start tag to the first child node, and returns if the input ends
            // there.
            if (!reader.Read())
                return;

            XmlSerializer xs = new XmlSerializer(typeof(FormSection));
            // Loops until the closing Cell tag. Deserialize consumes a whole Section element and
            // leaves the reader after it, while any other node, such as whitespace or an unknown
            // element, is skipped one node at a time.
            while (!(reader.Name == "Cell" && reader.NodeType == XmlNodeType.EndElement))
            {
                if (reader.Name == "Section")
                    Sections.Add((FormSection)xs.Deserialize(reader));
                else 
                    reader.Read();

                // Stops the loop on truncated input that ends before the closing Cell tag.
                if (reader.EOF)
                    break;
            }

            // Consumes the closing tag so that the caller's reader continues after this cell.
            if (reader.Name == "Cell" && reader.NodeType == XmlNodeType.EndElement)
                reader.Read();
        }

        #endregion
    }
}
