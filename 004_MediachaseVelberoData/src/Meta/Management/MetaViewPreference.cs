using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Mediachase.Velbero.Data.Meta.Management
{
	/// <summary>
	/// Stores one user's view settings for a MetaView: hidden field names, filters, sorting and
	/// per-field attributes. The MetaView itself is not serialized to XML and must be set again
	/// after loading.
	/// </summary>
	[Serializable]
	public class MetaViewPreference : IMetaViewPreference
	{
		private MetaView _metaView = null;
		/// <summary>
		/// Holds field names, not MetaField objects, so a name may stay here after the field leaves
		/// the view. It has no effect until such a field reappears.
		/// </summary>
		private List<string> _hidenFields = new List<string>();
		private FilterElementCollection _filters = new FilterElementCollection();
		private SortingElementCollection _sorting = new SortingElementCollection();
		/// <summary>
		/// Keys have the form "field:attribute", built by CreateAttributeKey. For example, field
		/// "Title" with attribute "Width" gives the key "Title:Width".
		/// </summary>
		private AttributeCollection _attributes = new AttributeCollection();

		/// <summary>
		/// Gets or sets the meta view.
		/// </summary>
		/// <value>The meta view.</value>
		[XmlIgnore]
		public MetaView MetaView
		{
			get { return _metaView; }
			set { _metaView = value; }
		}

		/// <summary>
		/// Gets the hiden fields.
		/// </summary>
		/// <value>The hiden fields.</value>
		public List<string> HidenFields
		{
			get { return _hidenFields; }
		}

		/// <summary>
		/// Gets or sets the attributes.
		/// </summary>
		/// <value>The attributes.</value>
		public AttributeCollection Attributes
		{
			get { return _attributes; }
			set { _attributes = value; }
		}

		/// <summary>
		/// Gets the filters.
		/// </summary>
		/// <value>The filters.</value>
		public virtual FilterElementCollection Filters
		{
			get { return _filters; }
		}

		/// <summary>
		/// Gets the sorting.
		/// </summary>
		/// <value>The sorting.</value>
		public virtual SortingElementCollection Sorting
		{
			get { return _sorting; }
		}

		/// <summary>
		/// Compares the meta field. This method is not simetric.
		/// -1 - x is less then y
		///  0 - x is equal to y
		///  1 - x is larger then y
		/// </summary>
		/// <param name="x">The x.</param>
		/// <param name="y">The y.</param>
		protected virtual int CompareMetaField(MetaField x, MetaField y)
		{
			return 0;
		}

		/// <summary>
		/// Gets the visible meta field.
		/// </summary>
		public virtual MetaField[] GetVisibleMetaField()
		{
			// Requires MetaView to be set, otherwise the loop throws a NullReferenceException.
			// Fields are matched against hidden names by exact, case-sensitive string comparison.
			List<MetaField> visible = new List<MetaField>();
			foreach (MetaField field in MetaView.AvailableFields)
			{
				if (!HidenFields.Contains(field.Name))
					visible.Add(field);
			}

			// List.Sort is not stable, so fields that compare equal may change places between
			// calls.
			visible.Sort(new Comparison<MetaField>(CompareMetaField));
			return visible.ToArray();
		}

		/// <summary>
		/// Gets the attribute.
		/// </summary>
		/// <param name="fieldName">Name of the field.</param>
		/// <param name="attributeName">Name of the attribute.</param>
		/// <param name="defaultValue">The default value.</param>
		public T GetAttribute<T>(string fieldName, string attributeName, T defaultValue)
		{
			if (fieldName == null)
				throw new ArgumentNullException("fieldName");
			if (attributeName == null)
				throw new ArgumentNullException("attributeName");

			string key = CreateAttributeKey(fieldName, attributeName);
			// A stored value whose type differs from T makes this cast throw InvalidCastException.
			// A stored null comes back as null, or fails for a non-nullable T, rather than falling
			// back to the default.
			if (Attributes.ContainsKey(key))
				return (T)Attributes[key];
			else
				return defaultValue;
		}

		/// <summary>
		/// Gets the attribute.
		/// </summary>
		/// <param name="attributeName">Name of the attribute.</param>
		public T GetAttribute<T>(string fieldName, string attributeName)
		{
			return GetAttribute<T>(fieldName, attributeName, default(T));
		}

		/// <summary>
		/// Gets the attribute.
		/// </summary>
		/// <param name="fieldName">Name of the field.</param>
		/// <param name="attributeName">Name of the attribute.</param>
		/// <param name="defaultValue">The default value.</param>
		public object GetAttribute(string fieldName, string attributeName, object defaultValue)
		{
			if (fieldName == null)
				throw new ArgumentNullException("fieldName");
			if (attributeName == null)
				throw new ArgumentNullException("attributeName");

			string key = CreateAttributeKey(fieldName, attributeName);
			if (Attributes.ContainsKey(key))
				return Attributes[key];

			return defaultValue;
		}

		/// <summary>
		/// Gets the attribute.
		/// </summary>
		/// <param name="attributeName">Name of the attribute.</param>
		public object GetAttribute(string fieldName, string attributeName)
		{
			return GetAttribute(fieldName, attributeName, null);
		}

		/// <summary>
		/// Sets the attribute.
		/// </summary>
		/// <param name="fieldName">Name of the field.</param>
		/// <param name="attributeName">Name of the attribute.</param>
		/// <param name="NewValue">The new value.</param>
		/// <returns>True - if the attribute was changed</returns>
		public bool SetAttribute<T>(string fieldName, string attributeName, T NewValue)
		{
			string key = CreateAttributeKey(fieldName, attributeName);

			if (Attributes.ContainsKey(key))
			{
				if (object.Equals(Attributes[key], NewValue))
					return false;
			}

			Attributes[key] = NewValue;
			return true;
		}

		/// <summary>
		/// Creates the attribute key.
		/// </summary>
		/// <param name="fieldName">Name of the field.</param>
		/// <param name="attributeName">Name of the attribute.</param>
		protected static string CreateAttributeKey(string fieldName, string attributeName)
		{
			if (fieldName == null)
				throw new ArgumentNullException("fieldName");
			if (attributeName == null)
				throw new ArgumentNullException("attributeName");

			// Because ':' is used only as a separator, a field name that itself contains ':' can
			// produce the same key as another field and attribute pair.
			return fieldName + ":" + attributeName;
		}

		/// <summary>
		/// Hides the meta field.
		/// </summary>
		/// <param name="Index">Index of the visible meta field.</param>
		public void HideMetaField(int Index)
		{
			// Index counts positions in the sorted visible list, not in AvailableFields. An index
			// outside that list throws IndexOutOfRangeException.
			MetaField[] fields = GetVisibleMetaField();
			// Add to hiden if not hiden
			if (!HidenFields.Contains(fields[Index].Name))
				HidenFields.Add(fields[Index].Name);
		}

		/// <summary>
		/// Hides the meta field.
		/// </summary>
		/// <param name="MetafieldName">Name of the metafield.</param>
		public void HideMetaField(string MetafieldName)
		{
			// Add to hiden if not hiden
			if (!HidenFields.Contains(MetafieldName))
				HidenFields.Add(MetafieldName);
		}

		/// <summary>
		/// Shows the meta field.
		/// </summary>
		/// <param name="MetafieldName">Name of the metafield.</param>
		public void ShowMetaField(string MetafieldName)
		{
			// Remove from hiden list
			HidenFields.Remove(MetafieldName);
		}

		/// <summary>
		/// Shows all meta field.
		/// </summary>
		public void ShowAllMetaField()
		{
			// Clear hiden fields
			HidenFields.Clear();
		}

		#region IMetaViewPreference Members

		/// <summary>
		/// Returns all filters.
		/// </summary>
		FilterElementCollection IMetaViewPreference.GetFilters()
		{
			return GetFilters();
		}

		/// <summary>
		/// Returns all filters.
		/// </summary>
		protected virtual FilterElementCollection GetFilters()
		{
			return Filters;
		}

		/// <summary>
		/// Returns all sorting elements.
		/// </summary>
		SortingElementCollection IMetaViewPreference.GetSorting()
		{
			return GetSorting();
		}

		/// <summary>
		/// Returns all sorting elements.
		/// </summary>
		protected virtual SortingElementCollection GetSorting()
		{
			return Sorting;
		}

		/// <summary>
		/// Gets the visible meta fields.
		/// </summary>
		MetaField[] IMetaViewPreference.GetVisibleMetaField()
		{
			return GetVisibleMetaField();
		}
		#endregion
	}
}
