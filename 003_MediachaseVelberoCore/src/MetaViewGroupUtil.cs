/*
 * Tracks which groups of a grouped meta view are collapsed, with state kept in a
 * MetaViewPreference's attributes, one entry for primary and one for secondary grouping. Each
 * state is a CollapsedItemsInfo with a Mode and an Exceptions list. In Expanded mode the
 * exceptions are the collapsed keys, and in Collapsed mode they are the expanded keys.
 * GetCollapsedItemsInfo is called by every state method and creates a missing state on first use.
 * ExcludeCollapsed then drops the items of collapsed groups, and GetUniqueKey builds the same
 * style of key for group header objects.
 */
using System;
using System.Collections.Generic;
using Mediachase.Velbero.Data;
using Mediachase.Velbero.Data.Meta.Management;
using Mediachase.Velbero.Data.Meta;

namespace Mediachase.Velbero.Core
{
    public static class MetaViewGroupUtil
    {
        /// <summary>
        /// Separate attribute keys keep the primary and secondary states apart, so collapsing a
        /// primary value has no effect on the secondary exceptions.
        /// </summary>
        const string PrefAttrKey_PrimaryGroupCollapsedItemsInfo = "McPrimaryGroup.CollapsedItemsInfo";
        const string PrefAttrKey_SecondaryGroupCollapsedItemsInfo = "McSecondaryGroup.CollapsedItemsInfo";

        /// <summary>
        /// Gets the unique key.
        /// </summary>
        /// <param name="metaObject">The meta object.</param>
        /// <returns></returns>
        public static string GetUniqueKey(MetaObject metaObject)
        {
            // Secondary group headers carry both keys and get a composite key. For example,
            // primary "Open" with secondary "High" gives "Open::High", the same shape
            // ExcludeCollapsed builds for secondary rows. Objects with neither property throw
            // NotSupportedException.
            if (metaObject.Properties.Contains("MetaViewGroupByPrimaryKey"))
            {
                return String.Format("{0}::{1}", metaObject.Properties["MetaViewGroupByPrimaryKey"].OriginalValue, metaObject.Properties["MetaViewGroupByKey"].OriginalValue);
            }
            else if (metaObject.Properties.Contains("MetaViewGroupByKey"))
            {
                return metaObject.Properties["MetaViewGroupByKey"].OriginalValue.ToString();
            }
            else
                throw new NotSupportedException();
        }

        /// <summary>
        /// Excludes the collapsed.
        /// </summary>
        /// <param name="groupType">Type of the group.</param>
        /// <param name="primaryGroupByElement">The primary group by element.</param>
        /// <param name="preference">The preference.</param>
        /// <param name="items">The items.</param>
        /// <returns></returns>
        public static MetaObject[] ExcludeCollapsed(MetaViewGroupByType groupType, GroupByElement groupByElement, GroupByElement primaryGroupByElement, MetaViewPreference preference, MetaObject[] items)
        {
            // Calling this can add an empty state to the preference when none exists yet.
            CollapsedItemsInfo cif = GetCollapsedItemsInfo(groupType, preference);
            List<MetaObject> itemList = new List<MetaObject>(items);
            // Walks backwards so that RemoveAt never shifts an index that has not been visited
            // yet.
            for (int i = itemList.Count - 1; i >= 0; i--)
            {
                MetaObject mo = itemList[i];

                string key = null;
                // Rows with a PrimaryKeyId are data objects, and their key is the current value of
                // the grouping field. Rows without one are group headers, and they only get a key
                // when primary groups are filtered.
                if (mo.PrimaryKeyId != null)
                {
                    if (groupType == MetaViewGroupByType.Secondary && primaryGroupByElement != null)
                    {
                        // Builds a composite key when filtering secondary groups. For example, a
                        // row with primary value "Open" and secondary value "High" gives
                        // "Open::High", and a null value formats as empty, giving "::High".
                        key = String.Format("{0}::{1}", mo.Properties[primaryGroupByElement.FieldName].Value, mo.Properties[groupByElement.FieldName].Value);
                    }                        
                    else
                        key = Convert.ToString(mo.Properties[groupByElement.FieldName].Value);
                }
                else
                {
                    if (groupType == MetaViewGroupByType.Primary)
                    {
                        // A secondary header under a primary group uses its primary key, so it is
                        // hidden when that primary group is collapsed. Primary headers get no key
                        // and always stay.
                        MetaViewGroupByType actualGroupType = (MetaViewGroupByType)mo.Properties["MetaViewGroupByType"].OriginalValue;
                        if (actualGroupType == MetaViewGroupByType.Secondary)
                        {
                            key = mo.Properties["MetaViewGroupByPrimaryKey"].OriginalValue.ToString();
                        }
                    }
                }

                // Items left without a key are always kept.
                if (key != null)
                {
                    // With Mode Collapsed and Exceptions {"Open"}, a row keyed "Open" is kept and
                    // a row keyed "Closed" is removed. Expanded mode does the reverse. Matching
                    // goes through Contains, so the stored keys must equal these strings.
                    if (cif.Mode == CollapsedItemsMode.Expanded)
                    {
                        if (cif.Exceptions.Contains(key))
                        {
                            itemList.RemoveAt(i);
                        }
                    }
                    else if (cif.Mode == CollapsedItemsMode.Collapsed)
                    {
                        if (!cif.Exceptions.Contains(key))
                        {
                            itemList.RemoveAt(i);
                        }                        
                    }
                }
            }

            return itemList.ToArray();
        }

        /// <summary>
        /// Returns the state for the group type. A missing state is created and added under its
        /// attribute key before being returned, so later calls find it. Any group type other than
        /// Primary or Secondary throws ArgumentException.
        /// </summary>
        private static CollapsedItemsInfo GetCollapsedItemsInfo(MetaViewGroupByType groupType, MetaViewPreference preference)
        {
            if (groupType == MetaViewGroupByType.Primary)
            {
                if (preference.Attributes.ContainsKey(PrefAttrKey_PrimaryGroupCollapsedItemsInfo))
                    return preference.Attributes.GetValue<CollapsedItemsInfo>(PrefAttrKey_PrimaryGroupCollapsedItemsInfo);
                CollapsedItemsInfo i = new CollapsedItemsInfo();
                preference.Attributes.Add(PrefAttrKey_PrimaryGroupCollapsedItemsInfo, i);
                return i;
            }
            else if (groupType == MetaViewGroupByType.Secondary)
            {
                if (preference.Attributes.ContainsKey(PrefAttrKey_SecondaryGroupCollapsedItemsInfo))
                    return preference.Attributes.GetValue<CollapsedItemsInfo>(PrefAttrKey_SecondaryGroupCollapsedItemsInfo);
                CollapsedItemsInfo i = new CollapsedItemsInfo();
                preference.Attributes.Add(PrefAttrKey_SecondaryGroupCollapsedItemsInfo, i);
                return i;
            }
            else
                throw new ArgumentException("groupType");
        }

        /// <summary>
        /// Expands all.
        /// </summary>
        /// <param name="groupType">Type of the group.</param>
        /// <param name="preference">The preference.</param>
        public static void ExpandAll(MetaViewGroupByType groupType, MetaViewPreference preference)
        {
            CollapsedItemsInfo cif = GetCollapsedItemsInfo(groupType, preference);
            // Expanded mode with no exceptions means that no group counts as collapsed.
            cif.Mode = CollapsedItemsMode.Expanded;
            cif.Exceptions.Clear();
        }

        /// <summary>
        /// Expands the specified group type.
        /// </summary>
        /// <param name="groupType">Type of the group.</param>
        /// <param name="preference">The preference.</param>
        /// <param name="key">The key.</param>
        public static void Expand(MetaViewGroupByType groupType, MetaViewPreference preference, object key)
        {
            CollapsedItemsInfo cif = GetCollapsedItemsInfo(groupType, preference);
            // In Expanded mode the key is taken off the collapsed list, while in Collapsed mode it
            // is added to the expanded list. Keys are never added twice.
            if (cif.Mode == CollapsedItemsMode.Expanded)
            {
                cif.Exceptions.Remove(key);
            }
            else if (cif.Mode == CollapsedItemsMode.Collapsed)
            {
                if (!cif.Exceptions.Contains(key))
                    cif.Exceptions.Add(key);
            }
        }

        /// <summary>
        /// Collapses all.
        /// </summary>
        /// <param name="groupType">Type of the group.</param>
        /// <param name="preference">The preference.</param>
        public static void CollapseAll(MetaViewGroupByType groupType, MetaViewPreference preference)
        {
            CollapsedItemsInfo cif = GetCollapsedItemsInfo(groupType, preference);
            // Collapsed mode with no exceptions means that every group counts as collapsed.
            cif.Mode = CollapsedItemsMode.Collapsed;
            cif.Exceptions.Clear();
        }

        /// <summary>
        /// Collapses the specified group type.
        /// </summary>
        /// <param name="groupType">Type of the group.</param>
        /// <param name="preference">The preference.</param>
        /// <param name="key">The key.</param>
        public static void Collapse(MetaViewGroupByType groupType, MetaViewPreference preference, object key)
        {
            CollapsedItemsInfo cif = GetCollapsedItemsInfo(groupType, preference);
            // Mirrors Expand: in Expanded mode the key joins the collapsed list, and in Collapsed
            // mode it leaves the expanded list.
            if (cif.Mode == CollapsedItemsMode.Expanded)
            {
                if (!cif.Exceptions.Contains(key))
                    cif.Exceptions.Add(key);
            }
            else if (cif.Mode == CollapsedItemsMode.Collapsed)
            {
                cif.Exceptions.Remove(key);
            }
        }

        /// <summary>
        /// Determines whether the specified group type is expanded.
        /// </summary>
        /// <param name="groupType">Type of the group.</param>
        /// <param name="preference">The preference.</param>
        /// <param name="key">The key.</param>
        /// <returns>
        /// 	<c>true</c> if the specified group type is expanded; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsExpanded(MetaViewGroupByType groupType, MetaViewPreference preference, object key)
        {
            // Is the exact negation of IsCollapsed, so a state whose Mode is neither value reads
            // as expanded.
            return (!IsCollapsed(groupType, preference, key));
        }

        /// <summary>
        /// Determines whether the specified group type is collapsed.
        /// </summary>
        /// <param name="groupType">Type of the group.</param>
        /// <param name="preference">The preference.</param>
        /// <param name="key">The key.</param>
        /// <returns>
        /// 	<c>true</c> if the specified group type is collapsed; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsCollapsed(MetaViewGroupByType groupType, MetaViewPreference preference, object key)
        {
            CollapsedItemsInfo cif = GetCollapsedItemsInfo(groupType, preference);
            // With Mode Expanded and Exceptions {"A"}, key "A" is collapsed and key "B" is not.
            if (cif.Mode == CollapsedItemsMode.Expanded)
            {
                return cif.Exceptions.Contains(key);
            }
            else if (cif.Mode == CollapsedItemsMode.Collapsed)
            {
                return (!cif.Exceptions.Contains(key));
            }

            // Reached only when Mode is neither enum value, in which case nothing counts as
            // collapsed.
            return false;
        }

        /// <summary>
        /// Collapses the or expand.
        /// </summary>
        /// <param name="groupType">Type of the group.</param>
        /// <param name="preference">The preference.</param>
        /// <param name="key">The key.</param>
        public static void CollapseOrExpand(MetaViewGroupByType groupType, MetaViewPreference preference, object key)
        {
            // Toggles the key. For example, in Collapsed mode with no exceptions, the first call
            // adds "A" as an exception, expanding it, and a second call removes "A" again.
            if (IsCollapsed(groupType, preference, key))
                Expand(groupType, preference, key);
            else
                Collapse(groupType, preference, key);
        }
    }
}
