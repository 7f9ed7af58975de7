/*
 * Exposes a link field's settings as typed properties stored in the owning field's Attributes
 * dictionary, so this object holds only the field reference. List properties create and store an
 * empty list on first read, so changes to the returned list persist in the attributes. The title
 * is kept as an index into LinkedFieldList, and mappings are found by three names.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;

using Mediachase.Velbero.Data.Sql;
using System.Xml.Serialization;

namespace Mediachase.Velbero.Data.Meta.Management
{
	[Serializable]
	public class MetaLinkInformation
	{
        /// <summary>
        /// NonSerialized keeps the owner field out of binary serialization.
        /// </summary>
        [NonSerialized]
		MetaField _owner = null;

		public MetaLinkInformation(MetaField Owner)
		{
			_owner = Owner;
			CleanUpInfo();
		}
        
		private void CleanUpInfo()
		{
		}

		public MetaField Owner
		{
			get
			{
				return _owner;
			}
		}

		public int TitleIndex
		{
			get
			{
				// A missing key reads as index 0.
				if (Owner.Attributes["TitleIndex"] == null)
					return 0;
				return (int) Owner.Attributes["TitleIndex"];
			}
			set
			{
				Owner.Attributes["TitleIndex"] = value;
			}
		}

		/// <summary>
		/// The getter reads the name at TitleIndex and throws if LinkedFieldList has no entry
		/// there, as when it is empty. Setting a name not in the list stores 0: with [Title, Code],
		/// "Code" gives 1 and "Other" gives 0.
		/// </summary>
		[XmlIgnore]
		public string TitleField
		{
			get
			{
				return LinkedFieldList[TitleIndex];
			}
			set
			{
				TitleIndex = LinkedFieldList.IndexOf(value);

				if (TitleIndex == -1)
					TitleIndex = 0;
			}
		}

		public bool LinkedFieldReadonly
		{
			get
			{
				// A missing key reads as read-only.
				if (Owner.Attributes["LinkedFieldReadonly"] == null)
					return true;
				return (bool) Owner.Attributes["LinkedFieldReadonly"];
			}
			set
			{
				Owner.Attributes["LinkedFieldReadonly"] = value;
			}
		}

		public List<string> LinkedFieldList
		{
			get
			{
				if (Owner.Attributes["LinkedFieldList"] == null)
					Owner.Attributes["LinkedFieldList"] = new List<string>();

				return (List<string>) Owner.Attributes["LinkedFieldList"];
			}
		}

		public List<string> AssignedMetaClassList
		{
			get
			{
				if (Owner.Attributes["AssignedMetaClassList"] == null)
					Owner.Attributes["AssignedMetaClassList"] = new List<string>();

				return (List<string>) Owner.Attributes["AssignedMetaClassList"];
			}
		}

		public List<MetaFieldMapping> MappingList
		{
			get
			{
				if (Owner.Attributes["MappingList"] == null)
					Owner.Attributes["MappingList"] = new List<MetaFieldMapping>();

				return (List<MetaFieldMapping>) Owner.Attributes["MappingList"];
			}
		}

		/// <summary>
		/// Linear search in which all three names must match exactly; returns null if none does.
		/// </summary>
		public MetaFieldMapping FindMapping(string srcMetaClass, string destMetaClass, string destFieldName)
		{
			foreach (MetaFieldMapping mapping in MappingList)
			{
				if (mapping.SrcMetaClassName == srcMetaClass && mapping.DestMetaClassName == destMetaClass && mapping.DestMetaFieldName == destFieldName)
					return mapping;
			}

			return null;
		}
	}
}
