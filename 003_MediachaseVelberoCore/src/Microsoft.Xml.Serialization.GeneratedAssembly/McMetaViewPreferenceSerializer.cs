/*
 * Supplies an XmlSerializer bound to McMetaViewPreference, usable as the serializer class of
 * McXmlSerializer's generic overloads.
 */
using System.Xml.Serialization;

namespace Microsoft.Xml.Serialization.GeneratedAssembly
{
	/// <summary>
	/// XML serializer for <see cref="Mediachase.Velbero.Core.McMetaViewPreference"/>.
	/// </summary>
	public sealed class McMetaViewPreferenceSerializer : XmlSerializer
	{
		/// <summary>
		/// Parameterless, as the new() constraint on McXmlSerializer's TSerializer type parameter
		/// requires.
		/// </summary>
		public McMetaViewPreferenceSerializer()
			: base(typeof(Mediachase.Velbero.Core.McMetaViewPreference))
		{
		}
	}
}
