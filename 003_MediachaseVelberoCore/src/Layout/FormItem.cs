/*
 * Describes one item placed in a table form layout. It holds its grid position and spans, border
 * and label settings, a uid, a list of FormLabel entries and the FormControl it shows. There is no
 * custom serialization code: XmlSerializer writes the simple values as attributes, Labels as a
 * <Labels> wrapper of <Label> elements, and Control as a child element.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Mediachase.Velbero.Core.Layout
{
    [Serializable]
    [XmlRoot(ElementName = "Item", Namespace = "TableLayout")]
    public class FormItem
    {
        /// <summary>
        /// With no constructor, all numeric fields start at 0. RowSpan and ColSpan are therefore 0
        /// on a new item, unlike FormCell, whose column span starts at 1.
        /// </summary>
        private int _rowIndex;
        private int _cellIndex;
        private int _rowSpan;
        private int _colSpan;
        private int _borderType;
        private FormControl _control;
        private bool _showLabel;
        private string _labelWidth;
        private string _uid;
        /// <summary>
        /// Created non-null so callers can add labels without creating the list first.
        /// </summary>
        private List<FormLabel> _labels = new List<FormLabel>();

        #region Properties
        [XmlAttribute("rowIndex")]
        public int RowIndex
        {
            get { return _rowIndex; }
            set { _rowIndex = value; }
        }

        [XmlAttribute("cellIndex")]
        public int CellIndex
        {
            get { return _cellIndex; }
            set { _cellIndex = value; }
        }

        [XmlAttribute("rowSpan")]
        public int RowSpan
        {
            get { return _rowSpan; }
            set { _rowSpan = value; }
        }

        [XmlAttribute("colSpan")]
        public int ColSpan
        {
            get { return _colSpan; }
            set { _colSpan = value; }
        }

        [XmlAttribute("borderType")]
        public int BorderType
        {
            get { return _borderType; }
            set { _borderType = value; }
        }

        [XmlAttribute("showLabel")]
        public bool ShowLabel
        {
            get { return _showLabel; }
            set { _showLabel = value; }
        }

        [XmlAttribute("labelWidth")]
        public string LabelWidth
        {
            get { return _labelWidth; }
            set { _labelWidth = value; }
        }

        [XmlAttribute("uid")]
        public string Uid
        {
            get { return _uid; }
            set { _uid = value; }
        }

        /// <summary>
        /// The labels are written inside one &lt;Labels&gt; element, with each entry as a
        /// &lt;Label&gt; child.
        /// </summary>
        [XmlArray("Labels")]
        [XmlArrayItem("Label")]
        public List<FormLabel> Labels
        {
            get { return _labels; }
            set { _labels = value; }
        }

        // Content
        public FormControl Control
        {
            // Has no Xml attribute, so XmlSerializer writes it as a child element named after the
            // property, and leaves it out when null.
            get { return _control; }
            set { _control = value; }
        }

        #endregion
    }
}
