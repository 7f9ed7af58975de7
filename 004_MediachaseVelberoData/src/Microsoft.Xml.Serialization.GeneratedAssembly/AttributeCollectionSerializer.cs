/*
 * Fixes an XmlSerializer to the attribute collection type, so callers can read and write it
 * without passing the type.
 */
using System.Xml.Serialization;

namespace Microsoft.Xml.Serialization.GeneratedAssembly
{
	/// <summary>
	/// XML serializer for <see cref="Mediachase.Velbero.Data.Meta.Management.AttributeCollection"/>.
	/// </summary>
	public sealed class AttributeCollectionSerializer : XmlSerializer
	{
		/// <summary>
		/// Uses the XmlSerializer(Type) base constructor with no root or namespace override, so the
		/// type's own mapping applies.
		/// </summary>
		public AttributeCollectionSerializer()
			: base(typeof(Mediachase.Velbero.Data.Meta.Management.AttributeCollection))
		{
		}
	}
}
