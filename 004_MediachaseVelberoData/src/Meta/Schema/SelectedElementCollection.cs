/*
 * Keeps regular-expression patterns built from MetaModelElement strings and tests whether an
 * element's string matches any of them in full. An empty set means everything is selected, so
 * Contains returns true until the first Add. Patterns are deduplicated by their text, and Remove
 * rebuilds the same text to find one.
 */
using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;

namespace Mediachase.Velbero.Data.Meta.Schema
{
	public class SelectedElementCollection
	{
		private List<string> _items = new List<string>();

		public SelectedElementCollection()
		{
			// do nothing
		}

		protected List<string> Items
		{
			get
			{
				return _items;
			}
		}

		public bool IsSelectAllMode
		{
			get
			{
				return Items.Count == 0;
			}
		}

		public void Add(MetaModelElement element)
		{
			if (element == null)
				throw new ArgumentNullException("element");

			string s = CreateMatchPatternFromElement(element);

			if (!Items.Contains(s))
				Items.Add(s);
		}

		private string CreateMatchPatternFromElement(MetaModelElement element)
		{
			string s = element.ToString();
			// "//" becomes a single segment that matches any name, and each asterisk becomes one
			// or more word characters. For example, "a//b" becomes "a/[^/]+/b". Other regex
			// characters are left unescaped.
			s = s.Replace("//", "/[^/]+/");
			s = s.Replace("*", @"\w+");

			return s;
		}

		public void AddRange(params MetaModelElement[] selectedElements)
		{
			if (selectedElements == null)
				throw new ArgumentNullException("selectedElements");

			foreach (MetaModelElement element in selectedElements)
			{
				Add(element);
			}
		}

		public void Remove(MetaModelElement element)
		{
			if (element == null)
				throw new ArgumentNullException("element");

			string s = CreateMatchPatternFromElement(element);
			Items.Remove(s);
		}

		public void RemoveRange(params MetaModelElement[] selectedElements)
		{
			if (selectedElements == null)
				throw new ArgumentNullException("selectedElements");

			foreach (MetaModelElement element in selectedElements)
			{
				Remove(element);
			}
		}

		public void Clear()
		{
			Items.Clear();
		}

		public bool Contains(MetaModelElement element)
		{
			if (element == null)
				throw new ArgumentNullException("element");

			if (IsSelectAllMode)
				return true;

			string s = element.ToString();

			Match match;
			foreach (string pattern in Items)
			{
				match = Regex.Match(s, pattern, RegexOptions.Compiled);
				// The match must start at index 0 and span all of s, so a pattern that matches
				// only a prefix or inner part does not count.
				if (match.Success && match.Index == 0 && match.Length == s.Length)
					return true;
			}
			return false;
		}

	}
}
