/*
 * Loads the meta model from SQL tables and caches it in a static dictionary keyed by the current
 * connection string, with one CacheItem per database. Every public read takes lock(Cache) and
 * calls CheckVersionId, which compares the cached version id with the one stored in the database.
 * When the two differ, the item is dropped and the next GetCacheItem rebuilds it. Field types,
 * class names, classes and views are loaded into the item lazily on first request. Lock stores a
 * new version id, so every other cache built from an earlier id discards itself on its next check.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Configuration.Provider;
using System.Collections.Generic;

using Mediachase.Velbero.Data.Meta.Configuration;
using Mediachase.Velbero.Data.Sql;
using Mediachase.Velbero.Data.Sql.Management;

using SqlContext = Mediachase.Velbero.Data.Sql.SqlContext;
using Microsoft.Xml.Serialization.GeneratedAssembly;

namespace Mediachase.Velbero.Data.Meta.Management.SqlSerialization
{
	/// <summary>
	/// Meta model storage provider that keeps the meta model in a SQL database.
	/// </summary>
	public class SqlMetaModelStorageProvider : MetaModelStorageProvider
	{
		#region Private cache
		/// <summary>
		/// Shared by all provider instances and guarded by lock(Cache) in every public member.
		/// Because the key is SqlContext.Current.ConnectionString, two contexts with the same
		/// string share one item.
		/// </summary>
		private static Dictionary<string, CacheItem> Cache = new Dictionary<string, CacheItem>();

		/// <summary>
		/// Holds everything read for one connection string. Its collections stay null until first
		/// requested, and the whole item is discarded when the version id changes.
		/// </summary>
		private class CacheItem
		{
			public DateTime TimeStamp = DateTime.Now;
			public Guid VersionId = Guid.Empty;

			public Database Database;
			public List<string> MetaClassNames;
			/// <summary>
			/// Maps each class name to its MetaClassId. GetMetaClass and GetMetaViews find rows
			/// through it, so GetMetaClassNames must fill it first.
			/// </summary>
			public Dictionary<string, int> MetaClassNameIdDic;

			public Dictionary<string, MetaClass> MetaClassNameMetaClassDic;
			public Dictionary<string, MetaView[]> MetaClassNameMetaViewDic;

			public List<MetaFieldType> MetaFieldTypes;

			public CacheItem(Guid versionId, Database database)
			{
				this.Database = database;
				VersionId = versionId;
			}
		}

		/// <summary>
		/// Creates the item on first use, reading the version id from the database at that moment.
		/// It then points SqlContext.Current.Database at the item's Database, so later calls on
		/// this connection string reuse the stored one. Callers hold lock(Cache); this method takes
		/// no lock of its own.
		/// </summary>
		private static CacheItem GetCacheItem()
		{
			if (!Cache.ContainsKey(SqlContext.Current.ConnectionString))
			{
				Cache.Add(SqlContext.Current.ConnectionString, new CacheItem(GetVersionId(), SqlContext.Current.Database));
			}

			CacheItem item = Cache[SqlContext.Current.ConnectionString];
			SqlContext.Current.Database = item.Database;

			return item;
		}

		/// <summary>
		/// Reads the stored id through the select procedure, taking the first row's VersionId
		/// column. When the procedure returns no row, a new random Guid is returned instead.
		/// </summary>
		public static Guid GetVersionId()
		{
			using (IDataReader reader = SqlHelper.ExecuteReader
				(SqlContext.Current, CommandType.StoredProcedure, "mc_mcmd_MetaModelVersionIdSelect"))
			{
				if (reader.Read())
				{
					return (Guid)reader["VersionId"];
				}
			}

			return Guid.NewGuid();
		}

		/// <summary>
		/// Returns true when the database still holds the version id this cache was built with. On
		/// a mismatch the item is removed, so the following GetCacheItem builds an empty item with
		/// the new id and every collection is reloaded.
		/// </summary>
		private bool CheckVersionId()
		{
			CacheItem item = GetCacheItem();

			Guid curVersionId = item.VersionId;

			item.VersionId = GetVersionId();

			bool retVal = (item.VersionId == curVersionId);

			if (!retVal)
				ResetCacheItem();

			return retVal;
		}

		/// <summary>
		/// Generates a new id, keeps it in the cache item and writes it to the database. This cache
		/// stays valid, while any other cache still holding the old id fails its next
		/// CheckVersionId.
		/// </summary>
		private void UpdateVersionId()
		{
			CacheItem item = GetCacheItem();

			item.VersionId = Guid.NewGuid();

			SqlHelper.ExecuteNonQuery(SqlContext.Current, CommandType.StoredProcedure, "mc_mcmd_MetaModelVersionIdUpdate",
				SqlHelper.SqlParameter("@VersionId", SqlDbType.UniqueIdentifier, item.VersionId));
		}

		/// <summary>
		/// Removes only the item for the current connection string; items for other connection
		/// strings stay.
		/// </summary>
		private void ResetCacheItem()
		{
			if (Cache.ContainsKey(SqlContext.Current.ConnectionString))
				Cache.Remove(SqlContext.Current.ConnectionString);
		}
		#endregion

		#region MetaModelStorageProvider Members

		#region GetMetaFieldTypes

		public override MetaFieldType[] GetMetaFieldTypes()
		{
			lock (Cache)
			{
				// Must run before GetCacheItem, so that a stale item is dropped and the item
				// returned is fresh.
				CheckVersionId();
				CacheItem item = GetCacheItem();

				// Field types are read once per cache item; each call returns a new array copied
				// from the list.
				if (item.MetaFieldTypes == null)
				{
					item.MetaFieldTypes = new List<MetaFieldType>();

					foreach (mcmd_MetaFieldTypeRow typeRow in mcmd_MetaFieldTypeRow.List())
					{
						item.MetaFieldTypes.Add(DeserializeMetaFieldType(typeRow));
					}
				}

                return item.MetaFieldTypes.ToArray();
			}
		}

		#endregion

		#region GetMetaClassNames
		public override string[] GetMetaClassNames()
		{
			lock (Cache)
			{
				CheckVersionId();
				CacheItem item = GetCacheItem();

				// All four collections are created together here. A non-null MetaClassNames
				// therefore means the id, class and view dictionaries exist too, while classes and
				// views themselves load on demand.
				if (item.MetaClassNames == null)
				{
					item.MetaClassNames = new List<string>();
					item.MetaClassNameIdDic = new Dictionary<string, int>();
					item.MetaClassNameMetaClassDic = new Dictionary<string, MetaClass>();
					item.MetaClassNameMetaViewDic = new Dictionary<string, MetaView[]>();

					foreach (mcmd_MetaClassRow classRow in mcmd_MetaClassRow.List())
					{
						item.MetaClassNames.Add(classRow.Name);
						item.MetaClassNameIdDic.Add(classRow.Name, classRow.MetaClassId);
					}
				}

				return item.MetaClassNames.ToArray();
			}
		}
		#endregion

		#region GetMetaClass

		public override MetaClass GetMetaClass(string metaClassName)
		{
			if (metaClassName == null)
				throw new ArgumentNullException("metaClassName");

			lock (Cache)
			{
				CheckVersionId();
				CacheItem item = GetCacheItem();

				// Fills the name and id dictionaries when this item has none. The nested call
				// takes lock(Cache) again, which succeeds because this thread already holds the
				// monitor.
				if (item.MetaClassNames == null)
				{
					string[] names = GetMetaClassNames();
				}

				// A name missing from MetaClassNameIdDic makes the indexer below throw
				// KeyNotFoundException.
				if(!item.MetaClassNameMetaClassDic.ContainsKey(metaClassName))
				{
					mcmd_MetaClassRow row = new mcmd_MetaClassRow((int)item.MetaClassNameIdDic[metaClassName]);

					item.MetaClassNameMetaClassDic.Add(metaClassName, 
						DeserializeMetaClass(row));
				}

				return item.MetaClassNameMetaClassDic[metaClassName];
			}
		}
		#endregion

		#region GetMetaViews

		public override MetaView[] GetMetaViews(string metaClassName)
		{
			if (metaClassName == null)
				throw new ArgumentNullException("metaClassName");

			lock (Cache)
			{
				CheckVersionId();
				CacheItem item = GetCacheItem();

				if (item.MetaClassNames == null)
				{
					string[] names = GetMetaClassNames();
				}

				if (!item.MetaClassNameMetaViewDic.ContainsKey(metaClassName))
				{
					List<MetaView> list = new List<MetaView>();

					// Rows are filtered by the class id, and the class is loaded or taken from the
					// cache so each view can reference it.
					mcmd_MetaViewRow[] rows = mcmd_MetaViewRow.List
						( FilterElement.EqualElement("MetaClassId", (int)item.MetaClassNameIdDic[metaClassName]) );

					MetaClass cls = GetMetaClass(metaClassName);

					foreach (mcmd_MetaViewRow row in rows)
					{
						MetaView view = DeserializeMetaView(cls, row);

						list.Add(view);
					}

					item.MetaClassNameMetaViewDic.Add(metaClassName, list.ToArray());
				}

				return item.MetaClassNameMetaViewDic[metaClassName];
			}
		}
		#endregion

		#region Lock & Unlock

		/// <summary>
		/// Throws MetaModelModifiedException when the database version differs from the cached one,
		/// by which point CheckVersionId has already dropped the item. Otherwise a new version id
		/// is stored.
		/// </summary>
		public override void Lock()
		{
			lock (Cache)
			{
				if (!CheckVersionId())
					throw new MetaModelModifiedException();

				UpdateVersionId();
			}
		}

		/// <summary>
		/// Checks the version the same way as Lock and throws MetaModelModifiedException on a
		/// mismatch, but writes no new version id.
		/// </summary>
		public override void Unlock(object[] updatedObjects)
		{
			if (updatedObjects == null)
				throw new ArgumentNullException("updatedObjects");

			lock (Cache)
			{
				if (!CheckVersionId())
					throw new MetaModelModifiedException();

				foreach (object o in updatedObjects)
				{
					if (o is MetaClass)
					{
					}
					else if (o is MetaField)
					{
					}
					else if (o is MetaFieldType)
					{
					}
				}
			}
		}

		/// <summary>
		/// Drops the cached model for the current connection string, so the next read reloads
		/// everything.
		/// </summary>
		public override void ResetLock()
		{
			lock (Cache)
			{
				ResetCacheItem();
			}
		}

		/// <summary>
		/// Drops the cached models for every connection string.
		/// </summary>
		public static void ResetCache()
		{
			lock (Cache)
			{
				Cache.Clear();
			}
		}
		#endregion

		#region Deserialization methods
		private MetaFieldType DeserializeMetaFieldType(mcmd_MetaFieldTypeRow typeRow)
		{
			MetaFieldType type = new MetaFieldType();

			type.Name = typeRow.Name;
			type.FriendlyName = typeRow.FriendlyName;

			// The stored integer is cast directly to McDataType.
			type.McDataType = (McDataType)typeRow.McDataType;

			if (typeRow.XSAttributes != null)
				type.Attributes.AddRange(McXmlSerializer.GetObject<AttributeCollectionSerializer, AttributeCollection>(typeRow.XSAttributes));

			// Only Enum types load items; other types keep the empty array that MetaFieldType
			// starts with.
			if (type.McDataType == McDataType.Enum)
			{
				type.EnumItems = DeserializeEnumItems(type);
			}

			return type;
		}

		private MetaClass DeserializeMetaClass(mcmd_MetaClassRow classRow)
		{
			MetaClass cls = new MetaClass();

			cls.Name = classRow.Name;

			cls.FriendlyName = classRow.FriendlyName;
			cls.PluralName = classRow.PluralName;
			cls.TitleFieldName = classRow.TitleFieldName;

			if (classRow.XSAttributes != null)
				cls.Attributes.AddRange(McXmlSerializer.GetObject<AttributeCollectionSerializer, AttributeCollection>(classRow.XSAttributes));

			if (classRow.XSValidators != null)
				cls.Validators.Add(McXmlSerializer.GetObject<ValidatorCollectionSerializer, ValidatorCollection>(classRow.XSValidators));

			// PrimaryKeyId serves as the class id for both the data source query and the field
			// query.
			DeserializeMetaClassDataSource((int)classRow.PrimaryKeyId, cls.DataSource);

			foreach (mcmd_MetaFieldRow fieldRow in mcmd_MetaFieldRow.List( FilterElement.EqualElement("MetaClassId", (int)classRow.PrimaryKeyId) ))
			{
				MetaField field = DeserializeMetaField(fieldRow);

				cls.Fields.Add(field);

				// setting first field in card as primary
				if (field.DataSource.Type == MetaFieldDataSourceType.Table && field.DataSource.Table == String.Empty && field.DataSource.Columns.Count == 0)
				{
					// A field whose Table data source names no table and no column is bound to the
					// class's primary table, with a column named after the field. This relies on
					// DeserializeMetaClassDataSource having set PrimaryTable above.
					field.DataSource.Table = cls.DataSource.PrimaryTable;
					field.DataSource.Columns.Add(field.Name);
				}
			}

			return cls;
		}

		private void DeserializeMetaClassDataSource(int metaClassId, MetaClassDataSource ds)
		{
			mcmd_MetaClassDataSourceRow[] rows = mcmd_MetaClassDataSourceRow.List(
				FilterElement.EqualElement("MetaClassId", metaClassId) );

			// The data source is filled only when exactly one row matches; with none or several,
			// ds keeps its existing values.
			if (rows.Length == 1)
			{
				mcmd_MetaClassDataSourceRow dsRow = rows[0];

				ds.PrimaryTable = dsRow.PrimaryTable;

				if (dsRow.XSExtendedTables != null)
				{
					foreach (string table in McXmlSerializer.GetObject<StringCollectionSerializer, StringCollection>
						(dsRow.XSExtendedTables))
					{
						ds.ExtendedTables.Add(table);
					}
				}
			}
		}

		private MetaField DeserializeMetaField(mcmd_MetaFieldRow fieldRow)
		{
			MetaField field = new MetaField();

			field.Name = fieldRow.Name;
			field.FriendlyName = fieldRow.FriendlyName;
			field.IsNullable = fieldRow.Nullable;
			field.ReadOnly = fieldRow.ReadOnly;
			field.TypeName = fieldRow.TypeName;
			field.DefaultValue = fieldRow.DefaultValue;

			if (fieldRow.XSAttributes != null)
				field.Attributes.AddRange(McXmlSerializer.GetObject<AttributeCollectionSerializer, AttributeCollection>(fieldRow.XSAttributes));

			if (fieldRow.XSDataSource != null)
			{
				MetaFieldDataSource ds = McXmlSerializer.GetObject<MetaFieldDataSourceSerializer, MetaFieldDataSource>(fieldRow.XSDataSource);

				// Columns are copied one by one into the field's own data source rather than
				// replacing that object.
				foreach (string column in ds.Columns)
					field.DataSource.Columns.Add(column);

				field.DataSource.InPrimaryKey = ds.InPrimaryKey;
				field.DataSource.Table = ds.Table;
				field.DataSource.Type = ds.Type;

			}

			return field;
		}

		private MetaEnumItem[] DeserializeEnumItems(MetaFieldType type)
		{
			List<MetaEnumItem> items = new List<MetaEnumItem>();

			// Items are sorted by OrderId ascending, so the array keeps the stored order.
			foreach (mcmd_MetaEnumRow row in mcmd_MetaEnumRow.List(
				new FilterElementCollection( FilterElement.EqualElement("TypeName", type.Name) ), 
				new SortingElementCollection(new SortingElement("OrderId", SortingElementType.Asc))) )
			{
				items.Add(new MetaEnumItem(row));
			}

			return items.ToArray();
		}

		private MetaView DeserializeMetaView(MetaClass metaClass, mcmd_MetaViewRow viewRow)
		{
			MetaView view = new MetaView();

			view.Name = viewRow.Name;
			view.MetaClass = metaClass;
			// A null or empty Card leaves the view without a card. Otherwise the card class is
			// loaded through GetMetaClass, which reuses the cache.
			view.Card = (viewRow.Card == null || viewRow.Card == String.Empty) ? null : GetMetaClass(viewRow.Card);
			view.FriendlyName = viewRow.FriendlyName;

			if (viewRow.XSAttributes != null)
				view.Attributes.AddRange(McXmlSerializer.GetObject<AttributeCollectionSerializer, AttributeCollection>(viewRow.XSAttributes));
			if (viewRow.XSFilters != null)
				view.Filters.AddRange(McXmlSerializer.GetObject<FilterElementCollectionSerializer, FilterElementCollection>(viewRow.XSFilters));
			if (viewRow.XSSorts != null)
			{
				// Sort XML that begins with a bare ArrayOfSortingElement is wrapped in the
				// AvailableSortingCollection, ArrayOfSortingElementCollection and
				// SortingElementCollection elements, with matching end tags added, so the
				// AvailableSortingCollection serializer can read it. The prefix must match
				// exactly, including the two spaces after the declaration, and the row's own
				// XSSorts is overwritten.
				if (viewRow.XSSorts.StartsWith("<?xml version=\"1.0\"?>  <ArrayOfSortingElement"))
				{
					viewRow.XSSorts = viewRow.XSSorts.Replace("<?xml version=\"1.0\"?>  <ArrayOfSortingElement", "<?xml version=\"1.0\"?><AvailableSortingCollection><ArrayOfSortingElementCollection xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><SortingElementCollection><ArrayOfSortingElement");
					viewRow.XSSorts = viewRow.XSSorts.Replace("</ArrayOfSortingElement>", "</ArrayOfSortingElement></SortingElementCollection></ArrayOfSortingElementCollection></AvailableSortingCollection>");

				}
				view.Sorting = McXmlSerializer.GetObject<AvailableSortingCollectionSerializer, AvailableSortingCollection>(viewRow.XSSorts);
			}

			if (viewRow.XSAvailableFields != null)
			{
				List<string> fieldNames = McXmlSerializer.GetObject<List<string>>(viewRow.XSAvailableFields);

				// Each name is looked up in the view's class first, then in its card; a name found
				// in neither is skipped without error.
				foreach (string fieldName in fieldNames)
				{
					if (metaClass.Fields.Contains(fieldName))
						view.AvailableFields.Add(metaClass.Fields[fieldName]);
					else if (view.Card != null && view.Card.Fields.Contains(fieldName))
						view.AvailableFields.Add(view.Card.Fields[fieldName]);
				}
			}

			return view;
		}
		#endregion

		#endregion
	}
}
