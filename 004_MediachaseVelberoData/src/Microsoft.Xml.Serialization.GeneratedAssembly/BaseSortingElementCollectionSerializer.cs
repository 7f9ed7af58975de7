using System.Xml.Serialization;

namespace Microsoft.Xml.Serialization.GeneratedAssembly
{
	/// <summary>
	/// XML serializer for <see cref="Mediachase.Velbero.Data.BaseSortingElementCollection"/>.
	/// A derived collection passed to it is written as its items only, without its own members.
	/// </summary>
	public sealed class BaseSortingElementCollectionSerializer : XmlSerializer
	{
		public BaseSortingElementCollectionSerializer()
			: base(typeof(Mediachase.Velbero.Data.BaseSortingElementCollection))
		{
		}
	}
}
