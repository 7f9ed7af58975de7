using System.Xml.Serialization;

namespace Microsoft.Xml.Serialization.GeneratedAssembly
{
	/// <summary>
	/// XML serializer for <see cref="Mediachase.Velbero.Data.Meta.Management.MetaClass"/>.
	/// </summary>
	public sealed class MetaClassSerializer : XmlSerializer
	{
		public MetaClassSerializer()
			: base(typeof(Mediachase.Velbero.Data.Meta.Management.MetaClass))
		{
		}
	}
}
