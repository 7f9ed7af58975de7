/*
 * A filter element fixed to the OrBlock type. Its children, whether given to the constructor or
 * added later, are kept in its own collection, which ChildElements returns.
 */
using System;

namespace Mediachase.Velbero.Data
{
	[Serializable]
	public class OrBlockFilterElement : FilterElement
	{
		private FilterElementCollection _filters = new FilterElementCollection();

		public OrBlockFilterElement()
			: base(String.Empty, FilterElementType.OrBlock, null)
		{
		}

		public OrBlockFilterElement(params FilterElement[] filters)
			: this()
		{
			foreach (FilterElement fe in filters)
			{
				ChildElements.Add(fe);
			}
		}

		public override FilterElementCollection ChildElements
		{
			get { return _filters; }
		}
	}
}
