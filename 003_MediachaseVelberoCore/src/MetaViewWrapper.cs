/*
 * Applies edits to the filter, group and display settings of meta views. Each change runs inside
 * its own edit scope opened on DataContext.Current.MetaModel, and SaveChanges is the last step in
 * every block, so an exception from an earlier step skips the save. UpdateFilter, UpdateGroup and
 * DeleteGroup first look up the existing element outside the scope. When it is absent they return
 * silently without opening a scope.
 */
using System;
using System.Collections.Generic;
using Mediachase.Velbero.Data;
using Mediachase.Velbero.Data.Meta;
using Mediachase.Velbero.Data.Meta.Management;

namespace Mediachase.Velbero.Core
{
	/// <summary>
	/// Provides wrapping functionality over MetaView object
	/// </summary>
	public static class MetaViewWrapper
	{
		#region AddFilter
		/// <summary>
		/// Adds the new filter to MetaView by DataSource
		/// </summary>
		/// <param name="filters"></param>
		/// <param name="filter"></param>
		public static void AddFilter(FilterElementCollection filters, FilterElement filter)
		{
			// The collection is changed only while the scope is open, and the change is kept
			// through SaveChanges on the next step.
			using (MetaClassManagerEditScope scope = DataContext.Current.MetaModel.BeginEdit())
			{
				filters.Add(filter);

				scope.SaveChanges();
			}
		}

		/// <summary>
		/// Adds the new filter to MetaView by ParentFilter
		/// </summary>
		/// <param name="parentFilter"></param>
		/// <param name="filter"></param>
		public static void AddFilter(FilterElement parentFilter, FilterElement filter)
		{
			using (MetaClassManagerEditScope scope = DataContext.Current.MetaModel.BeginEdit())
			{
				parentFilter.ChildElements.Add(filter);
				scope.SaveChanges();
			}
		}
		#endregion

		#region UpdateFilter
		/// <summary>
		/// Updates the filter.
		/// </summary>
		/// <param name="filters">The filters.</param>
		/// <param name="filterUid">The filter uid.</param>
		/// <param name="filter">The filter.</param>
		public static void UpdateFilter(FilterElementCollection filters, Guid filterUid, FilterElement filter)
		{
			// A uid with no matching filter makes the whole update a silent no-op.
			FilterElement curFilter = filters.Find(filterUid);

			if (curFilter == null)
				return;

			// A type mismatch throws before any scope is opened, so nothing has been changed.
			if (curFilter.Type != filter.Type)
				throw new Exception("Wrong filter type");

			using (MetaClassManagerEditScope scope = DataContext.Current.MetaModel.BeginEdit())
			{
				// Interval filters keep their bounds in the first two child elements, start at
				// index 0 and end at index 1; only those values are overwritten. Every other
				// filter copies just Value.
				if (filter is IntervalFilterElement)
				{
					((IntervalFilterElement)curFilter).ChildElements[0].Value = ((IntervalFilterElement)filter).StartOfInterval;
					((IntervalFilterElement)curFilter).ChildElements[1].Value = ((IntervalFilterElement)filter).EndOfInterval;
				}
				else
				{
					curFilter.Value = filter.Value;
				}

				scope.SaveChanges();
			}
		}
		#endregion
	
		#region DeleteFilter
		/// <summary>
		/// Deletes the filter.
		/// </summary>
		/// <param name="filters">The filters.</param>
		/// <param name="filterUid">The filter uid.</param>
		public static void DeleteFilter(FilterElementCollection filters, Guid filterUid)
		{
			// Unlike UpdateFilter, there is no existence check before removing by uid.
			using (MetaClassManagerEditScope scope = DataContext.Current.MetaModel.BeginEdit())
			{
				filters.Remove(filterUid);
				scope.SaveChanges();
			}
		}
		#endregion

		#region AddGroup
		/// <summary>
		/// Adds the group.
		/// </summary>
		/// <param name="groups">The groups.</param>
		/// <param name="group">The group.</param>
		public static void AddGroup(GroupElementCollection groups, GroupElement group)
		{
			using (MetaClassManagerEditScope scope = DataContext.Current.MetaModel.BeginEdit())
			{
				groups.Add(group);
				scope.SaveChanges();
			}
		}
		#endregion

		#region UpdateGroup
		/// <summary>
		/// Updates the group.
		/// </summary>
		/// <param name="groups">The groups.</param>
		/// <param name="group">The group.</param>
		public static void UpdateGroup(GroupElementCollection groups, GroupElement group)
		{
			// Groups are matched by Name, so the argument may be a detached copy. Only FieldName
			// and Attributes are copied onto the stored group, and its Name never changes.
			GroupElement curGroup = GetGroupElementByName(groups,group.Name);

			if (curGroup == null)
				return;

			using (MetaClassManagerEditScope scope = DataContext.Current.MetaModel.BeginEdit())
			{
				curGroup.FieldName = group.FieldName;
				curGroup.Attributes = group.Attributes;
				scope.SaveChanges();
			}
		}
		#endregion

		#region DeleteGroup
		/// <summary>
		/// Deletes the group.
		/// </summary>
		/// <param name="groups">The groups.</param>
		/// <param name="groupName">Name of the group.</param>
		public static void DeleteGroup(GroupElementCollection groups, string groupName)
		{
			GroupElement curGroup = GetGroupElementByName(groups, groupName);

			if (curGroup == null)
				return;

			using (MetaClassManagerEditScope scope = DataContext.Current.MetaModel.BeginEdit())
			{
				// Removes the stored instance found by name, not the caller's object.
				groups.Remove(curGroup);
				scope.SaveChanges();
			}
		}
		#endregion

		#region GetGroupElementByName
		/// <summary>
		/// Linear scan with ordinal comparison; the first group with this name wins, and null means
		/// none.
		/// </summary>
		public static GroupElement GetGroupElementByName(GroupElementCollection groups, string groupName)
		{
			GroupElement ret = null;
			foreach (GroupElement group in groups)
			{
				if (group.Name == groupName)
				{
					ret = group;
					break;
				}
			}
			return ret;
		}
		#endregion

		#region UpdateSettings
		public static void UpdateSettings(MetaView mv
			, string friendlyName
			, bool enableFilters
			, bool enableGroups
			, bool enableDetails
			, bool horizontalDetails
			, string formFilterName
			, bool enableChangeOrder
			, bool enableClientSorting
			, string customSorting
			)
		{
			using (MetaClassManagerEditScope scope = DataContext.Current.MetaModel.BeginEdit())
			{
				// All ten settings are written in one scope and saved together. Note that the key
				// mapping is not one to one with the parameter names: enableGroups is stored under
				// "ShowLeftFilter" and enableChangeOrder under "ColumnChangeOrder".
				mv.FriendlyName = friendlyName;
				mv.Attributes.Set("ShowFilters", enableFilters);
				mv.Attributes.Set("ShowLeftFilter", enableGroups);

				mv.Attributes.Set("ShowDetails", enableDetails);
				mv.Attributes["DetailsHorizontal"] = horizontalDetails;
				mv.Attributes["FormFilterName"] = formFilterName;

				mv.Attributes["ColumnChangeOrder"] = enableChangeOrder;
				mv.Attributes["ClientSorting"] = enableClientSorting;
				mv.Attributes["CustomSorting"] = customSorting;
				scope.SaveChanges();
			}
		}
		#endregion
	}
}
