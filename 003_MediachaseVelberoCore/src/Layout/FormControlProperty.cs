using System;
using System.Xml.Serialization;

namespace Mediachase.Velbero.Core.Layout
{
	/// <summary>
	/// Property block of a form control, written as a Property child element of the Control
	/// element.
	/// </summary>
	[XmlRoot(ElementName = "Property", Namespace = "TableLayout")]
	[Serializable()]
	public class FormControlProperty
	{
		public FormControlProperty()
		{
		}
	}

}
