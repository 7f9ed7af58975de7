/*
 * Declares an internal XmlSerializer class with only an empty constructor and no other members.
 */
using Mediachase.Velbero.Data.Meta;

namespace Mediachase.Velbero.Data.Meta.Management.XmlSerialization
{
	class XmlSerializer
	{
		public XmlSerializer()
		{
		}
	}
}
