/*
 * A filter element whose type is chosen by the caller and whose children are the given filters,
 * copied in order into its own collection; a null array throws.
 */
using System;

namespace Mediachase.Velbero.Data
{
	public class AbstractFilterElement : FilterElement
	{
		private FilterElementCollection _filters = new FilterElementCollection();

		public AbstractFilterElement(FilterElementType type, params FilterElement[] filters)
			: base(string.Empty, type, null)
		{
			if (filters == null)
				throw new ArgumentNullException("filters");

			foreach (FilterElement fe in filters)
			{
				_filters.Add(fe);
			}
		}

		public override FilterElementCollection ChildElements
		{
			get { return _filters; }
		}
	}
}
