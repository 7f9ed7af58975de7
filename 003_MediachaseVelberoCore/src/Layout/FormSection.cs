/*
 * Describes one layout section for the standard XmlSerializer. The uid, border type, label
 * visibility and item index travel as attributes, and the labels as a wrapped list of Label
 * elements. The control is a child element that FormControl reads and writes itself. No member
 * checks its values, so BorderType and ItemIndex are stored exactly as given.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Mediachase.Velbero.Core.Layout
{
	[XmlRoot(ElementName = "Section", Namespace = "TableLayout")]
	[Serializable()]
	public class FormSection
	{
		private string _uid;
		private Int32 _borderType;
		private bool _showLabel;
		private Int32 _itemIndex;

		/// <summary>
		/// Created empty, so Labels is never null unless a caller assigns null.
		/// </summary>
		private List<FormLabel> _labels = new List<FormLabel>();
		/// <summary>
		/// Starts null and is set only through the property or during deserialization.
		/// </summary>
		private FormControl _control = null;

		public FormSection()
		{
		}

		public FormSection(string uid, Int32 borderType, bool showLabel, Int32 itemIndex)
		{
			this._uid = uid;
			this._borderType = borderType;
			this._showLabel = showLabel;
			this._itemIndex = itemIndex;
		}

		[XmlAttribute("uid")]
		public string Uid
		{
			get
			{
				return this._uid;
			}
			set
			{
				this._uid = value;
			}
		}

		[XmlAttribute("borderType")]
		public Int32 BorderType
		{
			get
			{
				return this._borderType;
			}
			set
			{
				this._borderType = value;
			}
		}

		[XmlAttribute("showLabel")]
		public bool ShowLabel
		{
			get
			{
				return this._showLabel;
			}
			set
			{
				this._showLabel = value;
			}
		}

		[XmlAttribute("itemIndex")]
		public Int32 ItemIndex
		{
			get
			{
				return this._itemIndex;
			}
			set
			{
				this._itemIndex = value;
			}
		}

		[XmlArrayItem("Label")]
		public List<FormLabel> Labels
		{
			get
			{
				return this._labels;
			}
			set
			{
				this._labels = value;
			}
		}

		public FormControl Control
		{
			get
			{
				return this._control;
			}
			set
			{
				this._control = value;
			}
		}
	}

}
