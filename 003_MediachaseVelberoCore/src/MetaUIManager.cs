/*
 * Answers which forms, views and UI types are available for a meta class. Form names come from
 * stored FormDocuments, and view names come from the class plus its history class when the
 * McHistory service is installed. UI types come from the "mediachase.velbero.core/metaUIManager"
 * configuration section. In that section, only the first location whose class-name pattern matches
 * supplies types of the requested category. The string overloads resolve the MetaClass through
 * DataContext.Current and delegate to the MetaClass versions.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using Mediachase.Velbero.Data;
using Mediachase.Velbero.Data.Meta;
using Mediachase.Velbero.Core.Configuration;
using Mediachase.Velbero.Data.Meta.Management;
using Mediachase.Velbero.Core.Layout;

namespace Mediachase.Velbero.Core
{
	public static class MetaUIManager
	{
		public static string[] GetMetaFormList(string metaClassName)
		{
			FormDocument[] documents = FormDocument.GetFormDocuments(metaClassName);
			List<string> ret = new List<string>();
			foreach (FormDocument doc in documents)
				ret.Add(doc.Name);

			return ret.ToArray();
		}

		public static string[] GetMetaViewList(string metaClassName)
		{
			List<string> names = new List<string>();
			// The class's own name always comes first; the history view name is appended only when
			// the McHistory service is installed.
			names.Add(metaClassName);
			if (Mediachase.Velbero.Data.Meta.BusinessObjectServiceManager.IsServiceInstalled(metaClassName, "McHistory"))
				names.Add(HistoryManager.GetHistoryMetaClassName(metaClassName));
			return names.ToArray();
		}

		public static MetaUITypeElement[] GetCreatableUITypes(string metaClassName, string category)
		{
			if (metaClassName == null)
				throw new ArgumentNullException("metaClassName");
			if (category == null)
				throw new ArgumentNullException("category");

			return GetCreatableUITypes(DataContext.Current.GetMetaClass(metaClassName), category);
		}

		public static MetaUITypeElement[] GetCreatableUITypes(MetaClass metaClass, string category)
		{
			if (metaClass == null)
				throw new ArgumentNullException("metaClass");
			if (category == null)
				throw new ArgumentNullException("category");

			List<MetaUITypeElement> ret = new List<MetaUITypeElement>();

			ret.AddRange(GetUITypes(metaClass, category));

			// For "Form", the loop walks backwards so RemoveAt(i) never shifts an unvisited item.
			// History-sourced types are dropped, and so are system types that already have a
			// stored form. Example: [A history, B system with stored form, C system without, D]
			// gives [C, D].
			if (category == "Form")
			{
				// We can not have empty default HistoryView
				for (int i = ret.Count - 1; i >= 0; i--)
				{
					MetaUITypeElement childElem = ret[i];
					if (childElem.DataSource == MetaUITypeDataSource.History)
					{
						ret.RemoveAt(i);
					}
					else if (childElem.IsSystem)
					{
						if (FormDocument.Load(metaClass.Name, childElem.Id) != null)
							ret.RemoveAt(i);
					}
				}

			}

			return ret.ToArray();
		}

		public static MetaUITypeElement[] GetUITypes(MetaClass metaClass, string category)
		{
			if (metaClass == null)
				throw new ArgumentNullException("metaClass");
			if (category == null)
				throw new ArgumentNullException("category");

			List<MetaUITypeElement> list = new List<MetaUITypeElement>();
			// If the section is missing, the result is an empty array rather than an error.
			MetaUIManagerSection section = (MetaUIManagerSection)ConfigurationManager.GetSection("mediachase.velbero.core/metaUIManager");
			if (section != null)
				foreach (MetaUITypeLocationElement locationElem in section.MetaUITypes)
				{
					if (WildcardUtil.PatternMatch(metaClass.Name, locationElem.MetaClassName))
					{
						foreach (MetaUITypeElement typeElem in locationElem.Types)
						{
							if (typeElem.Category == category)
							{
								list.Add(typeElem);
							}
						}
						// Stops at the first location whose pattern matches, so config order
						// matters: a broad pattern listed before a specific one hides the specific
						// location's types.
						break;
					}
				}
			return list.ToArray();
		}

		public static MetaUITypeElement[] GetUITypes(string metaClassName, string category)
		{
			if (metaClassName == null)
				throw new ArgumentNullException("metaClassName");
			if (category == null)
				throw new ArgumentNullException("category");

			return GetUITypes(DataContext.Current.GetMetaClass(metaClassName), category);
		}

		public static MetaUITypeElement GetMetaUIType(string id)
		{
			MetaUIManagerSection section = (MetaUIManagerSection)ConfigurationManager.GetSection("mediachase.velbero.core/metaUIManager");

			// Searches every location regardless of class and returns the first type element with
			// this id, or null.
			if (section != null)
				foreach (MetaUITypeLocationElement locationElem in section.MetaUITypes)
				{
					foreach (MetaUITypeElement typeElem in locationElem.Types)
					{
						if (typeElem.Id == id)
						{
							return typeElem;
						}
					}
				}

			return null;
		}

		public static bool MetaUITypeIsSystem(string id)
		{
			MetaUITypeElement childElem = GetMetaUIType(id);

			// The id must name a configured UI type, because GetMetaUIType's result is
			// dereferenced without a check.
			return childElem.IsSystem;
		}
	}
}
