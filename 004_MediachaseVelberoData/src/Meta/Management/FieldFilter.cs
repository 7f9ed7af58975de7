/*
 * Holds a FieldFilterType together with wildcard patterns, and a field name matches when any
 * pattern matches it.
 */
using System;
using System.Collections.Generic;
using Mediachase.Velbero.Data.Meta.Management;

namespace Mediachase.Velbero.Data.Meta.Management
{
	[Serializable()]
	public class FieldFilter
	{
		private StringCollection _fieldsMask = new StringCollection();
		private FieldFilterType _type = FieldFilterType.Deny;

		public FieldFilter(FieldFilterType type, string field)
		{
			_type = type;
			// "Name*;;Id" splits into "Name*" and "Id"; with no patterns, IsMatch always returns
			// false.
			_fieldsMask.AddRange(field.Split(new char[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries));
		}

		public FieldFilterType Type
		{
			get {return _type;}
		}

		public bool IsMatch(string fieldName)
		{
			foreach (string s in _fieldsMask)
			{
				if (WildcardUtil.PatternMatch(fieldName, s)) return true;
			}
			return false;
		}
	}
}
