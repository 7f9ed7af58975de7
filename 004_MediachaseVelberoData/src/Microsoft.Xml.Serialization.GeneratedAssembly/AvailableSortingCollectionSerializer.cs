/*
 * Fixes an XmlSerializer to the available sorting collection type, so callers can read and write
 * it without passing the type.
 */
using System.Xml.Serialization;

namespace Microsoft.Xml.Serialization.GeneratedAssembly
{
	/// <summary>
	/// XML serializer for <see cref="Mediachase.Velbero.Data.Meta.AvailableSortingCollection"/>.
	/// </summary>
	public sealed class AvailableSortingCollectionSerializer : XmlSerializer
	{
		/// <summary>
		/// Uses the XmlSerializer(Type) base constructor with no root or namespace override, so the
		/// type's own mapping applies.
		/// </summary>
		public AvailableSortingCollectionSerializer()
			: base(typeof(Mediachase.Velbero.Data.Meta.AvailableSortingCollection))
		{
		}
	}
}
