/*
 * One value of an enum field type: a handle, a display name and a sort position. The internal
 * constructor fills it from a stored enum row, taking Name from the row's FriendlyName, while the
 * public one leaves defaults.
 */
using System;
using Mediachase.Velbero.Data.Meta.Management.SqlSerialization;

namespace Mediachase.Velbero.Data.Meta
{
	[Serializable]
	public class MetaEnumItem
	{
		private int _Id;
		public int Handle
		{
			get { return _Id; }
			set { _Id = value; }
		}

		private int _OrderId;
		public int OrderId
		{
			get { return _OrderId; }
			set { _OrderId = value; }
		}

		private string _Name;
		public string Name
		{
			get { return _Name; }
			set { _Name = value; }
		}

		internal MetaEnumItem(mcmd_MetaEnumRow row)
		{
			Handle = row.Id;
			Name = row.FriendlyName;
			OrderId = row.OrderId;
		}

		public MetaEnumItem()
		{ }
	}
}
