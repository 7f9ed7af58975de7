using System;

namespace Mediachase.Velbero.Data
{
	/// <summary>
	/// AND block; its children are combined by the consumer of the filter.
	/// </summary>
	[Serializable]
	public class AndBlockFilterElement : FilterElement
	{
		private FilterElementCollection _filters = new FilterElementCollection();

		public AndBlockFilterElement()
			: base(String.Empty, FilterElementType.AndBlock, null)
		{
		}

		public AndBlockFilterElement(params FilterElement[] filters)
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
