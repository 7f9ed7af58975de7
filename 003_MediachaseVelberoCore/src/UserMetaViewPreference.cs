/*
 * Stores, loads, caches and deletes per-principal preferences for meta views. Each one is kept as
 * XML in an mcweb_MetaViewPreferenceRow, and a row with a null PrincipalId is the default for its
 * view. Loads go through the ASP.NET application cache, keyed by app, view name and principal,
 * with a ten-minute sliding expiration. A missing user row can fall back to the default, which is
 * then cached under the user's key. Stored XML passes through a text rewrite before it is
 * deserialized, and Save and Delete drop the matching cache entry.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Web;
using System.Web.Caching;
using Mediachase.Velbero.Core.Database;
using Mediachase.Velbero.Data;
using Mediachase.Velbero.Data.Meta.Management;

namespace Mediachase.Velbero.Core
{
    public static class UserMetaViewPreference
    {
        #region Constructor
        static UserMetaViewPreference()
        {
        }
        #endregion

        /// <summary>
        /// The application-wide ASP.NET cache shared by every request. All cached preferences live
        /// here.
        /// </summary>
        private static Cache Cache
        {
            get { return HttpRuntime.Cache; }
        }

        #region Private Methods
        /// <summary>
        /// Returns the first row that matches all filters, or null when none do. If several rows
        /// match, the one List returns first wins.
        /// </summary>
        private static mcweb_MetaViewPreferenceRow LoadRowFromDatabase(params FilterElement[] filters)
        {

            mcweb_MetaViewPreferenceRow retVal = null;
            mcweb_MetaViewPreferenceRow[] prefs = mcweb_MetaViewPreferenceRow.List(filters);
            if (prefs.Length > 0) retVal = prefs[0];

            return retVal;
        }

        private static McMetaViewPreference LoadFromDatabase(params FilterElement[] filters)
        {
            McMetaViewPreference viewPreference = null;
            mcweb_MetaViewPreferenceRow preference = LoadRowFromDatabase(filters);
            if (preference != null)
            {
                // HACK: Add support for serialization of new properties while saving them as aliased in xml, with the same name.

                System.Text.StringBuilder sb = new System.Text.StringBuilder(preference.XSMetaViewPreference);
                // Renames the opening and closing root tags to the name the generated serializer
                // expects. Text that already uses McMetaViewPreference is left alone, because
                // "<Mc" never matches "<MetaViewPreference".
                sb.Replace("<MetaViewPreference", "<McMetaViewPreference");
                sb.Replace("</MetaViewPreference", "</McMetaViewPreference");
                // Field names are rewritten by plain substring match, so every occurrence in the
                // XML is renamed.
                sb.Replace("_mcGroupName", "_mcLeftFilterName");
                sb.Replace("_mcGroupFilters", "_mcLeftFilters");

                // Returns null when no row exists. Deserialization errors are not caught here.
                viewPreference = Mediachase.Velbero.Data.McXmlSerializer.GetObject<Microsoft.Xml.Serialization.GeneratedAssembly.McMetaViewPreferenceSerializer, McMetaViewPreference>(sb.ToString());
            }
            return viewPreference;
        }
        #endregion

        #region Public Methods

        public static McMetaViewPreference LoadDefault(string metaViewName)
        {
            if (metaViewName == null)
                throw new ArgumentNullException("MetaViewName");

            // Only null is checked; the name is then looked up in the current data context's meta
            // model.
            return LoadDefault(DataContext.Current.MetaModel.MetaViews[metaViewName]);
        }
        /// <summary>
        /// Loads the default preferences
        /// </summary>
        /// <returns></returns>
        public static McMetaViewPreference LoadDefault(MetaView metaView)
        {
            if (metaView == null)
                throw new ArgumentNullException("MetaView");

            // A null PrincipalId filter selects the default row shared by all principals. This
            // overload does not use the cache.
            McMetaViewPreference vp = LoadFromDatabase(FilterElement.EqualElement("MetaViewName", metaView.Name),
                FilterElement.EqualElement("PrincipalId", null));

            // Links the loaded preference to the caller's MetaView, whose Name the Save methods
            // read later.
            if (vp != null)
                vp.MetaView = metaView;

            return vp;
        }

        public static McMetaViewPreference Load(MetaView metaView, int principalId)
        {
            // The short overloads always allow falling back to the default, and with it reading
            // from the cache.
            return Load(metaView, principalId, true);
        }
        public static McMetaViewPreference Load(string MetaViewName, int PrincipalId)
        {
            return Load(MetaViewName, PrincipalId, true);
        }
        /// <summary>
        /// Loads the user preferences from the database
        /// </summary>
        /// <param name="metaViewName">Name of the object meta view.</param>
        /// <param name="principalId">The principal id.</param>
        /// <param name="loadDefaultIfNull">if set to <c>true</c> [load default if null].</param>
        /// <returns></returns>
        public static McMetaViewPreference Load(string metaViewName, int principalId, bool loadDefaultIfNull)
        {
            return Load(DataContext.Current.MetaModel.MetaViews[metaViewName], principalId, loadDefaultIfNull);
        }

        public static McMetaViewPreference Load(MetaView metaView, int principalId, bool loadDefaultIfNull)
        {
            McMetaViewPreference vp = null;

            // metaView must not be null, because its Name is read here before anything is checked.
            string cacheKey = GetCacheKey(metaView.Name, principalId);

            // The cache is read only when falling back to the default is allowed. With
            // loadDefaultIfNull false, every call reads the database, so a default cached under
            // this key is never returned as the user's own row.
            vp = loadDefaultIfNull ? (McMetaViewPreference)Cache[cacheKey] : null;

            if (vp == null)
            {
                vp = LoadFromDatabase(FilterElement.EqualElement("MetaViewName", metaView.Name),
                    FilterElement.EqualElement("PrincipalId", principalId));

                // Falls back to the default only when loadDefaultIfNull is true.
                if (vp != null)
                    vp.MetaView = metaView;
                else if (loadDefaultIfNull)
                    vp = LoadDefault(metaView);

                // Either the user's row or the default is cached under the user's key. Cache.Add
                // leaves an existing entry unchanged, so when the cache was bypassed above, a
                // value already stored there stays. A null result is not cached, so the next call
                // reads the database again.
                if (vp != null)
                {
                    // Ten-minute sliding expiration: each read renews the entry.
                    Cache.Add(cacheKey, vp, null, Cache.NoAbsoluteExpiration, new TimeSpan(0, 10, 0), CacheItemPriority.Normal, null);
                }
            }

            return vp;
        }

        private static string GetCacheKey(string metaViewName, int principalId)
        {
            // For example, view "Tasks" and principal 7 give the key "<AppDomainAppId>::Tasks::7".
            return String.Format("{0}::{1}::{2}", HttpRuntime.AppDomainAppId, metaViewName, principalId);
        }

        /// <summary>
        /// Saves the default (principalId == null)
        /// </summary>
        /// <param name="ViewPreference">The preferences.</param>
        public static void SaveDefault(McMetaViewPreference ViewPreference)
        {
            // Search 
            mcweb_MetaViewPreferenceRow preference = LoadRowFromDatabase(FilterElement.EqualElement("MetaViewName", ViewPreference.MetaView.Name),
                FilterElement.EqualElement("PrincipalId", null));

            // If there is no record, create new one.
            if (preference == null)
            {
                preference = new mcweb_MetaViewPreferenceRow();
                preference.MetaViewName = ViewPreference.MetaView.Name;
                preference.PrincipalId = null;
            }

            // Both found and new rows get the full re-serialized preference and then Update. No
            // cache entry is removed here, so a default already cached under a user's key stays
            // until it expires.
            preference.XSMetaViewPreference = McXmlSerializer.GetString<Microsoft.Xml.Serialization.GeneratedAssembly.McMetaViewPreferenceSerializer, McMetaViewPreference>(ViewPreference);
            preference.Update();
        }

        /// <summary>
        /// Saves the specified for PrincipalId
        /// </summary>
        /// <param name="PrincipalId">The principal id.</param>
        /// <param name="ViewPreference">The preferences.</param>
        public static void Save(int PrincipalId, McMetaViewPreference ViewPreference)
        {
            // Search 
            mcweb_MetaViewPreferenceRow preference = LoadRowFromDatabase(FilterElement.EqualElement("MetaViewName", ViewPreference.MetaView.Name),
                FilterElement.EqualElement("PrincipalId", PrincipalId));

            // If there is no record, create new one.
            if (preference == null)
            {
                preference = new mcweb_MetaViewPreferenceRow();
                preference.MetaViewName = ViewPreference.MetaView.Name;
                preference.PrincipalId = PrincipalId;
            }

            preference.XSMetaViewPreference = McXmlSerializer.GetString<Microsoft.Xml.Serialization.GeneratedAssembly.McMetaViewPreferenceSerializer, McMetaViewPreference>(ViewPreference);
            preference.Update();
            // Drops this principal's cached entry after the write, so the next Load reads the new
            // row.
            Cache.Remove(GetCacheKey(ViewPreference.MetaView.Name, PrincipalId));
        }

        /// <summary>
        /// Deletes the specified principal view preference.
        /// </summary>
        /// <param name="MetaViewName">Name of the object meta view.</param>
        /// <param name="PrincipalId">The principal id.</param>
        public static void Delete(string MetaViewName, int PrincipalId)
        {
            mcweb_MetaViewPreferenceRow preference = LoadRowFromDatabase(FilterElement.EqualElement("MetaViewName", MetaViewName),
                FilterElement.EqualElement("PrincipalId", PrincipalId));

            // Deleting a missing preference does nothing. The cache entry is always removed.
            if (preference != null)
                preference.Delete();
            Cache.Remove(GetCacheKey(MetaViewName, PrincipalId));
        }

        public static void DeleteDefault(string MetaViewName)
        {
            mcweb_MetaViewPreferenceRow preference = LoadRowFromDatabase(FilterElement.EqualElement("MetaViewName", MetaViewName),
                FilterElement.EqualElement("PrincipalId", null));

            // Unlike Delete, this removes no cache entry.
            if (preference != null)
                preference.Delete();
        }

        /// <summary>
        /// Deletes all.
        /// </summary>
        /// <param name="MetaViewName">Name of the object meta view.</param>
        public static void DeleteAll(string MetaViewName)
        {
            // Deletes the default row and every principal's row for this view, one at a time.
            // Cached entries are left to expire.
            mcweb_MetaViewPreferenceRow[] previewPreference = mcweb_MetaViewPreferenceRow.List(FilterElement.EqualElement("MetaViewName", MetaViewName));

            foreach (mcweb_MetaViewPreferenceRow row in previewPreference)
                row.Delete();
        }

        /// <summary>
        /// Deletes all.
        /// </summary>
        /// <param name="PrincipalId">The principal id.</param>
        public static void DeleteAll(int PrincipalId)
        {
            // Deletes this principal's rows for every view. Cached entries are not removed.
            mcweb_MetaViewPreferenceRow[] previewPreference = mcweb_MetaViewPreferenceRow.List(FilterElement.EqualElement("PrincipalId", PrincipalId));

            foreach (mcweb_MetaViewPreferenceRow row in previewPreference)
                row.Delete();
        }
        #endregion
    }
}
