/*
 * Fixes an XmlSerializer to the meta field data source type, so callers can read and write it
 * without passing the type.
 */
using System.Xml.Serialization;

namespace Microsoft.Xml.Serialization.GeneratedAssembly
{
	/// <summary>
	/// XML serializer for <see cref="Mediachase.Velbero.Data.Meta.Management.MetaFieldDataSource"/>.
	/// </summary>
	public sealed class MetaFieldDataSourceSerializer : XmlSerializer
	{
		/// <summary>
		/// Uses the XmlSerializer(Type) base constructor with no root or namespace override, so the
		/// type's mapping applies.
		/// </summary>
		public MetaFieldDataSourceSerializer()
			: base(typeof(Mediachase.Velbero.Data.Meta.Management.MetaFieldDataSource))
		{
		}
	}
}
