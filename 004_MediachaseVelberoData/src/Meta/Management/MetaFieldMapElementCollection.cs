/*
 * A Collection of MetaFieldMapElement items that adds no members of its own.
 */
using System;
namespace Mediachase.Velbero.Data.Meta.Management
{
	[Serializable]
	public class MetaFieldMapElementCollection : Collection<MetaFieldMapElement>
	{
		public MetaFieldMapElementCollection()
		{
		}
	}
}
