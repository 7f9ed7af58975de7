using System.Xml.Serialization;

namespace Microsoft.Xml.Serialization.GeneratedAssembly
{
	/// <summary>
	/// XML serializer for <see cref="Mediachase.Velbero.Data.Meta.Management.MetaField"/>.
	/// </summary>
	public sealed class MetaFieldSerializer : XmlSerializer
	{
		public MetaFieldSerializer()
			: base(typeof(Mediachase.Velbero.Data.Meta.Management.MetaField))
		{
		}
	}
}
