/*
 * Describes how one meta class maps onto another: the source and destination classes, a chain of
 * reference fields between them, and field-to-field map elements. An element is created only after
 * both of its fields are checked to belong to the matching class. Every add or delete of an
 * element happens inside an edit scope of the current DataContext's meta model, which is saved
 * before it closes. The static FindAllAvailableReferences walks reference fields depth first to
 * list every chain of fields that leads from one class to another.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Mediachase.Velbero.Data.Meta.Management
{
	[Serializable]
	public class MetaFieldMap
	{
		private MetaClass _srcMetaClass;
		private MetaClass _destMetaClass;
		private string _name;
		private Collection<MetaField> _references = new Collection<MetaField>();
		private MetaFieldMapElementCollection _elements = new MetaFieldMapElementCollection();

		/// <summary>
		/// A null references array leaves References empty rather than throwing.
		/// </summary>
		public MetaFieldMap(string name, MetaClass srcMetaClass, MetaClass destMetaClass, params MetaField[] references)
		{
			Name = name;
			SourceMetaClass = srcMetaClass;
			DestinationMetaClass = destMetaClass;
			if (references != null)
				References.AddRange(references);
		}

		public MetaFieldMap()
		{
		}

		public string Name
		{
			get { return _name; }
			set
			{
				_name = value;
			}
		}

		public MetaClass SourceMetaClass
		{
			get { return _srcMetaClass; }
			set
			{
				_srcMetaClass = value;
			}
		}

		public MetaClass DestinationMetaClass
		{
			get { return _destMetaClass; }
			set
			{
				_destMetaClass = value;
			}
		}

		public Collection<MetaField> References
		{
			get { return _references; }
			set
			{
				_references = value;
			}
		}

		public MetaFieldMapElementCollection Elements
		{
			get { return _elements; }
			set
			{
				_elements = value;
			}
		}

		/// <summary>
		/// Looks both names up in the Fields of the source and destination classes, then applies
		/// the ownership checks of the field overload.
		/// </summary>
		public MetaFieldMapElement CreateElement(string srcMetaFieldName, string destMetaFieldName)
		{
			if (srcMetaFieldName == null)
				throw new ArgumentNullException("srcMetaFieldName");

			if (destMetaFieldName == null)
				throw new ArgumentNullException("destMetaFieldName");

			return CreateElement(SourceMetaClass.Fields[srcMetaFieldName], DestinationMetaClass.Fields[destMetaFieldName]);

		}

		public MetaFieldMapElement CreateElement(MetaField srcMetaField, MetaField destMetaField)
		{
			if (srcMetaField == null)
				throw new ArgumentNullException("srcMetaField");

			if (destMetaField == null)
				throw new ArgumentNullException("destMetaField");

			if (srcMetaField.Owner != SourceMetaClass)
				throw new ArgumentOutOfRangeException("Wrong srcMetaField");

			if (destMetaField.Owner != DestinationMetaClass)
				throw new ArgumentOutOfRangeException("Wrong destMetaField");

			MetaFieldMapElement element = new MetaFieldMapElement(srcMetaField, destMetaField);

			using (MetaClassManagerEditScope scope = DataContext.Current.MetaModel.BeginEdit())
			{
				Elements.Add(element);
				scope.SaveChanges();
			}

			return element;
		}

		public void DeleteElemet(MetaFieldMapElement element)
		{
			using (MetaClassManagerEditScope scope = DataContext.Current.MetaModel.BeginEdit())
			{
				Elements.Remove(element);
				scope.SaveChanges();
			}
		}

		public void DeleteElemet(int index)
		{
			using (MetaClassManagerEditScope scope = DataContext.Current.MetaModel.BeginEdit())
			{
				Elements.RemoveAt(index);
				scope.SaveChanges();
			}
		}

		public static List<MetaField[]> FindAllAvailableReferences(string srcMetaClassName, string destMetaClassName)
		{
			if (srcMetaClassName == null)
				throw new ArgumentNullException("srcMetaClassName");

			if (destMetaClassName == null)
				throw new ArgumentNullException("destMetaClassName");

			return FindAllAvailableReferences(DataContext.Current.GetMetaClass(srcMetaClassName), DataContext.Current.GetMetaClass(destMetaClassName));
		}

		public static List<MetaField[]> FindAllAvailableReferences(MetaClass srcMetaClass, MetaClass destMetaClass)
		{
			if (srcMetaClass == null)
				throw new ArgumentNullException("srcMetaClass");

			if (destMetaClass == null)
				throw new ArgumentNullException("destMetaClass");

			List<MetaField[]> foundItems = new List<MetaField[]>();

			InnerFindAllAvailableReferencesTo(srcMetaClass, destMetaClass, new List<MetaField>(), foundItems);
			return foundItems;
		}

		/// <summary>
		/// A depth-first search that shares one path list. Each field from FindReferencesTo is
		/// pushed onto the path, its Owner becomes the next class, and reaching the destination
		/// stores a copy of the path. For example, if A yields field f owned by B, and B yields g
		/// owned by C, a search from A to C records [f, g].
		/// </summary>
		private static void InnerFindAllAvailableReferencesTo(MetaClass srcMetaClass, MetaClass destMetaClass, List<MetaField> path, List<MetaField[]> foundItems)
		{
			MetaField[] refs = srcMetaClass.FindReferencesTo();
			foreach (MetaField mf in refs)
			{
				path.Add(mf);
				MetaClass nextClass = mf.Owner;
				if (nextClass == destMetaClass)
				{
					foundItems.Add(path.ToArray());
				}
				else
				{
					// detect recursion
					bool recursive = DetectRecursion(path, nextClass);

					// continue the search
					if (!recursive)
						InnerFindAllAvailableReferencesTo(nextClass, destMetaClass, path, foundItems);
				}

				// Pops the field just tried, so the shared path again holds only the current
				// branch before the next sibling is tried.
				path.RemoveAt(path.Count - 1);
			}
		}

		/// <summary>
		/// Reports a cycle when any field already on the path has the given class as its
		/// ReferenceToMetaClass, which keeps the search from looping.
		/// </summary>
		private static bool DetectRecursion(List<MetaField> path, MetaClass metaClass)
		{
			foreach (MetaField mf in path)
			{
				if (mf.ReferenceToMetaClass == metaClass)
					return true;
			}
			return false;
		}

		/// <summary>
		/// Joins the parts with hyphens as source-field-...-destination, and falls back to the
		/// object's type name when any part is null.
		/// </summary>
		public override string ToString()
		{
			if (SourceMetaClass != null && DestinationMetaClass != null && References != null)
			{
				StringBuilder sb = new StringBuilder();
				sb.Append(SourceMetaClass.ToString());
				sb.Append('-');
				foreach (MetaField mf in References)
				{
					sb.Append(mf.ToString());
					sb.Append('-');
				}
				sb.Append(DestinationMetaClass.ToString());
				return sb.ToString();
			}
			else
				return base.ToString();
		}
	}
}
