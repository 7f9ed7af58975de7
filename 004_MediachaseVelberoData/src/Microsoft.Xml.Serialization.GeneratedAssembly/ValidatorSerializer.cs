using System.Xml.Serialization;

namespace Microsoft.Xml.Serialization.GeneratedAssembly
{
	/// <summary>
	/// XML serializer for <see cref="Mediachase.Velbero.Data.Meta.Management.Validator"/>.
	/// </summary>
	public sealed class ValidatorSerializer : XmlSerializer
	{
		public ValidatorSerializer()
			: base(typeof(Mediachase.Velbero.Data.Meta.Management.Validator))
		{
		}
	}
}
