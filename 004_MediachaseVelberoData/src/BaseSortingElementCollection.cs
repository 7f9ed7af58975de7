using System;
using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace Mediachase.Velbero.Data
{
	/// <summary>
	/// Base class for <see cref="SortingElementCollection"/>.
	/// </summary>
	[Serializable]
	[XmlInclude(typeof(SortingElement))]
	public class BaseSortingElementCollection : Collection<SortingElement>
	{
	}
}
