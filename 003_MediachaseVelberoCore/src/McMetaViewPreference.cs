/*
 * Extends MetaViewPreference with per-field settings for width and display index, stored as
 * attributes keyed by field name, and with view-wide settings stored under an empty field name.
 * Field ordering uses the stored Index before the base comparison. GetFilters merges per-request
 * page filters, the left filter and the general filters. Two factory methods build preferences
 * with default widths and margins and save them for the current user or as the default.
 */
using System;
using Mediachase.Velbero.Data.Meta.Management;
using Mediachase.Velbero.Data;
using System.Web;
using Mediachase.Velbero.Data.Meta;
using System.Xml.Serialization;

namespace Mediachase.Velbero.Core
{
	/// <summary>
	/// Summary description for McMetaViewPreference.
	/// </summary>
	[Serializable]
	public class McMetaViewPreference : MetaViewPreference
	{
		
		public McMetaViewPreference() : base()
		{
		}
		public const string AttrWidth = "Width";
		public const string AttrIndex = "Index";
		public const string AttrAllowPaging = "AllowPaging";
		public const string AttrPageSize = "PageSize";
		public const string GlobalAttrLeftFilterName = "_mcLeftFilterName";
		public const string GlobalAttrLeftFilters = "_mcLeftFilters";

		[XmlIgnore]
		public string LeftFilterName
		{
			get
			{
				return GetAttribute<string>(String.Empty, GlobalAttrLeftFilterName);
			}
			set
			{
				// Clearing the name with null also clears the stored left filters.
				SetAttribute<string>(String.Empty, GlobalAttrLeftFilterName, value);
				if (value == null)
					LeftFilters = null;
			}
		}

		[XmlIgnore]
		public FilterElementCollection LeftFilters
		{
			get
			{
				return GetAttribute<FilterElementCollection>(String.Empty, GlobalAttrLeftFilters);
			}
			set
			{
				SetAttribute<FilterElementCollection>(String.Empty, GlobalAttrLeftFilters, value);
			}
		}


		/// <summary>
		/// A field with no stored Index counts as 0. Equal indexes fall back to the base ordering.
		/// </summary>
		protected override int CompareMetaField(MetaField x, MetaField y)
		{
			int xIndex = GetAttribute<int>(x.Name, AttrIndex, 0);
			int yIndex = GetAttribute<int>(y.Name, AttrIndex, 0);

			if (xIndex < yIndex)
				return -1;
			else if (xIndex > yIndex)
				return 1;
			else
				return base.CompareMetaField(x, y);
		}

		/// <summary>
		/// Changes the meta field order.
		/// </summary>
		/// <param name="oldIndex">The old index.</param>
		/// <param name="newIndex">The new index.</param>
		public void ChangeMetaFieldOrder(int oldIndex, int newIndex)
		{
			// Both indexes are positions among the visible fields and must be within that array.
			// For example, with A,B,C,D and oldIndex 1, newIndex 3, the fields B, C and D first
			// get 1, 2 and 3. Then C becomes 1, D becomes 2 and B becomes 3, which gives the order
			// A,C,D,B.
			MetaField[] visFields = GetVisibleMetaField();

			// Normalize field order
			for (int i = oldIndex; i < visFields.Length; i++)
			{
				SetAttribute<int>(visFields[i].Name, AttrIndex, i);
			}

			if (oldIndex < newIndex)
			{
				for (int i = oldIndex + 1; i <= newIndex; i++)
				{
					SetAttribute<int>(visFields[i].Name, AttrIndex, i - 1);
				}

				SetAttribute<int>(visFields[oldIndex].Name, AttrIndex, newIndex);
			}
			else if (oldIndex > newIndex)
			{
				// Moving earlier shifts the fields from newIndex up to just before oldIndex one
				// place later, and then puts the moved field at newIndex.
				for (int i = newIndex; i < oldIndex; i++)
				{
					SetAttribute<int>(visFields[i].Name, AttrIndex, i + 1);
				}

				SetAttribute<int>(visFields[oldIndex].Name, AttrIndex, newIndex);
			}
		}


		/// <summary>
		/// Index is a position among the visible fields, not a field name.
		/// </summary>
		public void SetMetaFieldWidth(int Index, int newWidth)
		{
			MetaField[] visFields = GetVisibleMetaField();
			SetAttribute<int>(visFields[Index].Name, AttrWidth, newWidth);
		}

		public int GetMetaFieldWidth(int Index, int DefaultWidth)
		{
			MetaField[] visFields = GetVisibleMetaField();
			return GetAttribute<int>(visFields[Index].Name, AttrWidth, DefaultWidth);
		}

		protected override FilterElementCollection GetFilters()
		{
			MetaView metaView = MetaView;

			// GET PAGING FILTER
			FilterElementCollection[] filterArray = new FilterElementCollection[3];
			filterArray[0] = PageFilters;

			// The left filters and the general filters are each left out when the view's
			// ShowLeftFilter or ShowFilters attribute is false. Both attributes default to true.
			filterArray[1] = (MetaView.Attributes.GetValue<bool>("ShowLeftFilter", true)) ? LeftFilters : null;
			filterArray[2] = (MetaView.Attributes.GetValue<bool>("ShowFilters", true)) ? Filters : null;

			return MetaView.CombineFilters(metaView, filterArray);
		}

		[XmlIgnore]
		public FilterElementCollection PageFilters
		{
			get
			{
				// Stored in the current request's Items, so page filters start empty on each HTTP
				// request and need a live HttpContext.
				string key = "McMetaViewPreference:PageFilters";
				if (!HttpContext.Current.Items.Contains(key))
				{
					HttpContext.Current.Items[key] = new FilterElementCollection();
				}

				return (FilterElementCollection)HttpContext.Current.Items[key];
			}
		}

		public static void CreateDefaultUserPreference(MetaView View)
		{
			// Every field of the view's class gets width 150, and the four margins are set to 10,
			// before the preference is saved for the current user.
			McMetaViewPreference WebPreference = new McMetaViewPreference();
			WebPreference.MetaView = View;
			foreach (MetaField field in View.MetaClass.Fields)
			{
				WebPreference.SetAttribute<int>(field.Name, AttrWidth, 150);
			}

			WebPreference.Attributes.Set("MarginTop", 10);
			WebPreference.Attributes.Set("MarginLeft", 10);
			WebPreference.Attributes.Set("MarginRight", 10);
			WebPreference.Attributes.Set("MarginBottom", 10);

			UserMetaViewPreference.Save((int)DataContext.Current.CurrentUserId, WebPreference);
		}
		public static void CreateDefaultPreference(MetaView View)
		{
			// Uses the same defaults as CreateDefaultUserPreference but saves them as the default
			// preference rather than one for the current user.
			McMetaViewPreference WebPreference = new McMetaViewPreference();
			WebPreference.MetaView = View;
			foreach (MetaField field in View.MetaClass.Fields)
			{
				WebPreference.SetAttribute<int>(field.Name, AttrWidth, 150);
			}

			WebPreference.Attributes.Set("MarginTop", 10);
			WebPreference.Attributes.Set("MarginLeft", 10);
			WebPreference.Attributes.Set("MarginRight", 10);
			WebPreference.Attributes.Set("MarginBottom", 10);

			UserMetaViewPreference.SaveDefault(WebPreference);
		}
	}
}
