using System.Xml.Serialization;

namespace Microsoft.Xml.Serialization.GeneratedAssembly
{
	/// <summary>
	/// XML serializer for <see cref="Mediachase.Velbero.Data.Meta.BaseAvailableSortingCollection"/>.
	/// A derived collection passed to it is written as its items only, without its own members.
	/// </summary>
	public sealed class BaseAvailableSortingCollectionSerializer : XmlSerializer
	{
		public BaseAvailableSortingCollectionSerializer()
			: base(typeof(Mediachase.Velbero.Data.Meta.BaseAvailableSortingCollection))
		{
		}
	}
}
