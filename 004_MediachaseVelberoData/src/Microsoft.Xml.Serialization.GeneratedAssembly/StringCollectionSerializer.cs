using System.Xml.Serialization;

namespace Microsoft.Xml.Serialization.GeneratedAssembly
{
	/// <summary>
	/// XML serializer for <see cref="Mediachase.Velbero.Data.StringCollection"/>.
	/// </summary>
	public sealed class StringCollectionSerializer : XmlSerializer
	{
		public StringCollectionSerializer()
			: base(typeof(Mediachase.Velbero.Data.StringCollection))
		{
		}
	}
}
