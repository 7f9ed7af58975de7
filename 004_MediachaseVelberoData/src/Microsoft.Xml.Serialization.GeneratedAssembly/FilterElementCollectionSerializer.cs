/*
 * Fixes an XmlSerializer to the filter element collection type, so callers can read and write it
 * without passing the type.
 */
using System.Xml.Serialization;

namespace Microsoft.Xml.Serialization.GeneratedAssembly
{
	/// <summary>
	/// XML serializer for <see cref="Mediachase.Velbero.Data.FilterElementCollection"/>.
	/// </summary>
	public sealed class FilterElementCollectionSerializer : XmlSerializer
	{
		/// <summary>
		/// Uses the XmlSerializer(Type) base constructor with no root or namespace override, so the
		/// type's mapping applies.
		/// </summary>
		public FilterElementCollectionSerializer()
			: base(typeof(Mediachase.Velbero.Data.FilterElementCollection))
		{
		}
	}
}
