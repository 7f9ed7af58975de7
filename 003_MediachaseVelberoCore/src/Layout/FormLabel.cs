/*
 * Plain label with a title and a code, both mapped to XML attributes by the standard
 * XmlSerializer. Code starts as string.Empty, so a label built without one still has a non-null
 * Code, while Title stays null until it is set.
 */
using System;
using System.Xml.Serialization;

namespace Mediachase.Velbero.Core.Layout
{
	[XmlRoot(ElementName = "Label", Namespace = "TableLayout")]
	[Serializable()]
    public class FormLabel
    {
        public const string DefaultCode = "";

        private string _title;
        private string _code = string.Empty;

		public FormLabel()
		{
		}

		public FormLabel(string title)
		{
			this.Title = title;
		}

		public FormLabel(string title, string code)
		{
			this.Title = title;
			this.Code = code;
		}

		[XmlAttribute("title")]
		public string Title
		{
			get
			{
				return this._title;
			}
			set
			{
				this._title = value;
			}
		}

		[XmlAttribute("code")]
		public string Code
		{
			get
			{
				return this._code;
			}
			set
			{
				this._code = value;
			}
		}
	}

}
