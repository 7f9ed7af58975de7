/*
 * Fixes an XmlSerializer to the meta class data source type, so callers can read and write it
 * without passing the type.
 */
using System.Xml.Serialization;

namespace Microsoft.Xml.Serialization.GeneratedAssembly
{
	/// <summary>
	/// XML serializer for <see cref="Mediachase.Velbero.Data.Meta.Management.MetaClassDataSource"/>.
	/// </summary>
	public sealed class MetaClassDataSourceSerializer : XmlSerializer
	{
		/// <summary>
		/// Uses the XmlSerializer(Type) base constructor with no root or namespace override, so the
		/// type's mapping applies.
		/// </summary>
		public MetaClassDataSourceSerializer()
			: base(typeof(Mediachase.Velbero.Data.Meta.Management.MetaClassDataSource))
		{
		}
	}
}
