/*
 * Saves a MetaClassManager model to metadata tables and loads it back, guarded by a version id
 * stored in the database. Serialize checks the stored version against the manager's and writes a
 * new one. It then upserts field types, classes with their data sources and fields, views, and
 * field maps, matching rows by name and deleting stored rows that were not matched, all in one
 * transaction. Deserialize rebuilds the model in dependency order (types, classes, views, maps)
 * and caches it per connection string until the stored version changes. Every public entry point
 * and the transaction callback lock on the SqlSerializer type, which also guards the shared cache.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Data;
using System.Data.SqlClient;

using Mediachase.Velbero.Data.Sql;
using Mediachase.Velbero.Data.Meta.Management.SqlSerialization;
using Mediachase.Velbero.Data.Sql.Management;
using System.Runtime;
using System.Xml.Serialization;
using System.Xml;

namespace Mediachase.Velbero.Data.Meta.Management.SqlSerialization
{
	// Static class for saving and restoring MetaClassManager content to SQL storage
	public static class SqlSerializer
	{
		#region MetaClassManagerCache

		/// <summary>
		/// Loaded models keyed by connection string; read and written only under the type lock.
		/// </summary>
		static Dictionary<string, CacheItem> _mcManagerHash = new Dictionary<string, CacheItem>();

		/// <summary>
		/// Pairs a cached model with the Database that was current when it was loaded, so a cache
		/// hit can put that Database back on SqlContext.Current.
		/// </summary>
		private class CacheItem
		{
			public MetaClassManager Manager;
			public Database Database;
			public DateTime TimeStamp = DateTime.Now;

			public CacheItem(MetaClassManager manager)
			{
				this.Manager = manager;
			}

			public CacheItem(MetaClassManager manager, Database database)
			{
				this.Manager = manager;
				this.Database = database;
			}
		}
		#endregion

		#region VersionId methods

		/// <summary>
		/// Reads the model version id through a stored procedure. When no row comes back, a new
		/// random Guid is returned, which differs on every call.
		/// </summary>
		private static Guid GetVersionId()
		{
			using (IDataReader reader = SqlHelper.ExecuteReader(SqlContext.Current, CommandType.StoredProcedure, "mc_mcmd_MetaModelVersionIdSelect"))
			{
				if (reader.Read())
					return (Guid)reader["VersionId"];
			}

			return Guid.NewGuid();
		}

		/// <summary>
		/// Called inside Serialize's transaction, so the stored version changes together with the
		/// model rows.
		/// </summary>
		private static void UpdateVersionId(Guid newVersionId)
		{
			SqlHelper.ExecuteNonQuery(SqlContext.Current, CommandType.StoredProcedure, "mc_mcmd_MetaModelVersionIdUpdate",
				SqlHelper.SqlParameter("@VersionId", SqlDbType.UniqueIdentifier, newVersionId)
				);
		}

		#endregion

		#region ClearCache

		/// <summary>
		/// Drops every cached model, so the next Deserialize for any connection reloads from the
		/// tables.
		/// </summary>
		public static void ClearCache()
		{
			lock (typeof(SqlSerializer))
			{
				_mcManagerHash.Clear();
			}
		}

		#endregion

		#region Serialize

		/// <summary>
		/// Optimistic check: if the stored version differs from the manager's, the model in the
		/// database has changed since this manager got its version, and MetaModelModifiedException
		/// is thrown before anything is written.
		/// </summary>
		public static void Serialize(MetaClassManager mcm)
		{
			lock (typeof(SqlSerializer))
			{
				Guid currentVersionId = GetVersionId();

				if (currentVersionId != mcm.VersionId)
					throw new MetaModelModifiedException();

				// Commit is the last step, so an exception anywhere below skips it.
				using (SqlTransactionScope tran = SqlContext.Current.BeginTransaction())
				{
					// The same new Guid goes to the manager and to the table, so this manager can
					// be serialized again without failing the version check.
					Guid newVersionId = Guid.NewGuid();
					mcm.VersionId = newVersionId;
					UpdateVersionId(newVersionId);

					// Field types
					Dictionary<int, string> typeIds = MetaFieldTypeId.GetIds();

					// Mark and sweep: each registered type is upserted by name and its id struck
					// from the stored ids; the ids left over belong to types no longer registered
					// and are deleted. Example: stored {1,2,3}, types save to 1 and 3, so row 2 is
					// deleted.
					foreach (MetaFieldType type in mcm.RegisteredTypes)
					{
						int typeId = SerializeMetaFieldType(type);
						if (typeIds.ContainsKey(typeId))
							typeIds.Remove(typeId);
					}

					if (typeIds.Count > 0)
					{
						foreach (int id in typeIds.Keys)
							mcmd_MetaFieldTypeRow.Delete(id);
					}

					// Classes, fields and views
					Dictionary<int, string> classIds = MetaClassId.GetIds();
					// View and map ids are read before any class is written, so the sets hold
					// exactly the rows that existed at the start; the class loop strikes views and
					// the map loop strikes maps.
					Dictionary<int, string> viewIds = MetaViewId.GetIds();
					Dictionary<int, string> mapIds = MetaFieldMapId.GetIds();

					foreach (MetaClass mc in mcm.MetaClasses)
					{
						int metaClassId = SerializeMetaClass(mc);
						if (classIds.ContainsKey(metaClassId))
							classIds.Remove(metaClassId);

						// The data-source row is rewritten for every class, whether or not the
						// class changed.
						SerializeMetaClassDataSource(metaClassId, mc.DataSource);

						// When the field collection itself has changed, every field is saved and
						// this class's stored fields that match no current field name are deleted.
						// Otherwise only changed fields are saved and nothing is deleted.
						if (((IChangeTracking)mc.Fields).IsChanged)
						{
							Dictionary<int, string> fieldIds = MetaFieldId.GetIds(metaClassId);

							foreach (MetaField field in mc.Fields)
							{
								if (((IChangeTracking)field).IsChanged)
								{
									// For a changed field, the installer registered for its type
									// name updates the data source before the field row is
									// written.
									IMetaFieldInstaller installer = MetaFieldType.GetInstaller(field.GetMetaType().Name);
									installer.UpdateDataSource(field);
								}

								int fieldId = SerializeMetaField(metaClassId, field);
								if (fieldIds.ContainsKey(fieldId))
									fieldIds.Remove(fieldId);

								((IChangeTracking)field).AcceptChanges();
							}

							((IChangeTracking)mc.Fields).AcceptChanges();

							if (fieldIds.Count > 0)
							{
								foreach (int id in fieldIds.Keys)
									mcmd_MetaFieldRow.Delete(id);
							}
						}
						else
						{
							foreach (MetaField field in mc.Fields)
							{
								if (((IChangeTracking)field).IsChanged)
								{
									IMetaFieldInstaller installer = MetaFieldType.GetInstaller(field.GetMetaType().Name);
									installer.UpdateDataSource(field);

									SerializeMetaField(metaClassId, field);

									((IChangeTracking)field).AcceptChanges();
								}
							}
						}

						// Views are tied to the class by reference, not by name. A view whose
						// MetaClass is not in mcm.MetaClasses is never saved, and its stored row,
						// if any, stays in viewIds and is deleted below.
						foreach (MetaView view in mcm.MetaViews)
						{
							if ((object)view.MetaClass == (object)mc)
							{
								int viewId = SerializeMetaView(metaClassId, view);
								if (viewIds.ContainsKey(viewId))
									viewIds.Remove(viewId);
							}
						}

						((IChangeTracking)mc).AcceptChanges();
					}

					// Field maps
					if (mcm.MetaFieldMaps.Count > 0)
					{
						// Names are read after the class loop, so classes inserted in this run are
						// included; SerializeMetaFieldMap needs ids for both ends of each map.
						Dictionary<string, int> classIdByName = MetaClassId.GetNames();

						foreach (MetaFieldMap map in mcm.MetaFieldMaps)
						{
							int mapId = SerializeMetaFieldMap(classIdByName, map);
							if (mapIds.ContainsKey(mapId))
								mapIds.Remove(mapId);
						}
					}

					// Deletions run only after all upserts: maps and views first, then classes.
					if (mapIds.Count > 0)
					{
						foreach (int id in mapIds.Keys)
							mcmd_MetaFieldMapRow.Delete(id);
					}

					if (viewIds.Count > 0)
					{
						foreach (int id in viewIds.Keys)
							mcmd_MetaViewRow.Delete(id);
					}

					if (classIds.Count > 0)
					{
						foreach (int id in classIds.Keys)
							mcmd_MetaClassRow.Delete(id);
					}

					tran.Commit();
				}
			}
		}

		/// <summary>
		/// Upserts the map row matched by name: exactly one match is updated, otherwise a new row
		/// is created. Each reference is stored as target class name, "::", field name; for
		/// example, a field Contact pointing at class Account becomes "Account::Contact". Elements
		/// are stored as [source, destination] field-name pairs, and both lists are XML-serialized.
		/// A class name missing from mcIdByName throws KeyNotFoundException.
		/// </summary>
		private static int SerializeMetaFieldMap(Dictionary<string, int> mcIdByName, MetaFieldMap map)
		{
			mcmd_MetaFieldMapRow[] rows = mcmd_MetaFieldMapRow.List(FilterElement.EqualElement("Name", map.Name));

			mcmd_MetaFieldMapRow row = null;
			if (rows.Length == 1)
				row = rows[0];
			else
				row = new mcmd_MetaFieldMapRow();

			row.SrcMetaClassId = mcIdByName[map.SourceMetaClass.Name];
			row.DestMetaClassId = mcIdByName[map.DestinationMetaClass.Name];
			row.Name = map.Name;

			List<string> references = new List<string>();
			foreach (MetaField field in map.References)
			{
				references.Add(field.ReferenceToMetaClassName + "::" + field.Name);
			}
			row.XSReferences = McXmlSerializer.GetString<List<string>>(references);

			List<string[]> elements = new List<string[]>();
			foreach (MetaFieldMapElement element in map.Elements)
			{
				string[] pair = new string[2];
				pair[0] = element.SourceMetaField.Name;
				pair[1] = element.DestanationMetaField.Name;
				elements.Add(pair);
			}
			row.XSElements = McXmlSerializer.GetString<List<string[]>>(elements);

			row.Update();

			return row.PrimaryKeyId.Value;
		}

		/// <summary>
		/// Same upsert-by-name as the other helpers. Empty attributes are stored as null, which the
		/// Deserialize side skips through IsNullOrEmpty.
		/// </summary>
		private static int SerializeMetaFieldType(MetaFieldType type)
		{
			mcmd_MetaFieldTypeRow[] rows = mcmd_MetaFieldTypeRow.List(FilterElement.EqualElement("Name", type.Name));

			mcmd_MetaFieldTypeRow row = null;
			if (rows.Length == 1)
				row = rows[0];
			else
				row = new mcmd_MetaFieldTypeRow();

			row.Name = type.Name;
			row.FriendlyName = type.FriendlyName;
			row.McDataType = (int)type.McDataType;

			if (type.Attributes.Count != 0)
				row.XSAttributes = McXmlSerializer.GetString<Microsoft.Xml.Serialization.GeneratedAssembly.AttributeCollectionSerializer, AttributeCollection>(type.Attributes);
			else
				row.XSAttributes = null;

			row.Update();

			return row.PrimaryKeyId.Value;
		}

		/// <summary>
		/// Attributes become null when empty, but validators are always serialized;
		/// DeserializeMetaClass adds them back whenever the column is non-null.
		/// </summary>
		private static int SerializeMetaClass(MetaClass mcClass)
		{
			mcmd_MetaClassRow[] rows = mcmd_MetaClassRow.List(FilterElement.EqualElement("Name", mcClass.Name));

			mcmd_MetaClassRow row = null;
			if (rows.Length == 1)
				row = rows[0];
			else
				row = new mcmd_MetaClassRow();

			row.Name = mcClass.Name;
			row.FriendlyName = mcClass.FriendlyName;
			row.PluralName = mcClass.PluralName;
			row.TitleFieldName = mcClass.TitleFieldName;

			if (mcClass.Attributes.Count != 0)
				row.XSAttributes = McXmlSerializer.GetString<Microsoft.Xml.Serialization.GeneratedAssembly.AttributeCollectionSerializer, AttributeCollection>(mcClass.Attributes);
			else
				row.XSAttributes = null;

			row.XSValidators = McXmlSerializer.GetString<Microsoft.Xml.Serialization.GeneratedAssembly.ValidatorCollectionSerializer, ValidatorCollection>(mcClass.Validators);

			row.Update();

			return row.PrimaryKeyId.Value;
		}

		/// <summary>
		/// Matched by name alone, not by class, so an existing row's MetaClassId is overwritten
		/// with the given id. The card is stored as a class name, or an empty string when absent.
		/// Available fields are stored by name only, and DeserializeMetaView resolves them against
		/// the class first and then the card.
		/// </summary>
		private static int SerializeMetaView(int metaClassId, MetaView mcView)
		{
			mcmd_MetaViewRow[] rows = mcmd_MetaViewRow.List(FilterElement.EqualElement("Name", mcView.Name));

			mcmd_MetaViewRow row = null;
			if (rows.Length == 1)
				row = rows[0];
			else
				row = new mcmd_MetaViewRow();

			row.MetaClassId = metaClassId;
			row.Name = mcView.Name;
			row.Card = mcView.Card == null ? string.Empty : mcView.Card.Name;
			row.FriendlyName = mcView.FriendlyName;

			if (mcView.Attributes.Count != 0)
				row.XSAttributes = McXmlSerializer.GetString<Microsoft.Xml.Serialization.GeneratedAssembly.AttributeCollectionSerializer, AttributeCollection>(mcView.Attributes);
			else
				row.XSAttributes = null;

			row.XSFilters = McXmlSerializer.GetString<Microsoft.Xml.Serialization.GeneratedAssembly.FilterElementCollectionSerializer, FilterElementCollection>(mcView.Filters);
			row.XSSorts = McXmlSerializer.GetString<Microsoft.Xml.Serialization.GeneratedAssembly.AvailableSortingCollectionSerializer, AvailableSortingCollection>(mcView.Sorting);

			List<string> availableFields = new List<string>();
			foreach (MetaField field in mcView.AvailableFields)
			{
				availableFields.Add(field.Name);
			}
			row.XSAvailableFields = McXmlSerializer.GetString<List<string>>(availableFields);

			row.Update();

			return row.PrimaryKeyId.Value;
		}

		/// <summary>
		/// One data-source row per class id; no id is returned because the caller never deletes
		/// data-source rows.
		/// </summary>
		private static void SerializeMetaClassDataSource(int metaClassId, MetaClassDataSource metaClassDataSource)
		{
			mcmd_MetaClassDataSourceRow[] rows = mcmd_MetaClassDataSourceRow.List(FilterElement.EqualElement("MetaClassId", metaClassId));

			mcmd_MetaClassDataSourceRow row = null;
			if (rows.Length == 1)
				row = rows[0];
			else
				row = new mcmd_MetaClassDataSourceRow();

			row.MetaClassId = metaClassId;
			row.PrimaryTable = metaClassDataSource.PrimaryTable;
			row.XSExtendedTables = McXmlSerializer.GetString<Microsoft.Xml.Serialization.GeneratedAssembly.StringCollectionSerializer, StringCollection>(metaClassDataSource.ExtendedTables);

			row.Update();
		}

		/// <summary>
		/// Matched by class id and name together, so same-named fields in different classes get
		/// separate rows. Attributes become null when empty, while the data source is always
		/// serialized.
		/// </summary>
		private static int SerializeMetaField(int metaClassId, MetaField field)
		{
			mcmd_MetaFieldRow[] rows = mcmd_MetaFieldRow.List(
				FilterElement.EqualElement("MetaClassId", metaClassId),
				FilterElement.EqualElement("Name", field.Name));

			mcmd_MetaFieldRow row = null;
			if (rows.Length == 1)
				row = rows[0];
			else
				row = new mcmd_MetaFieldRow();

			row.MetaClassId = metaClassId;
			row.Name = field.Name;
			row.FriendlyName = field.FriendlyName;
			row.Nullable = field.IsNullable;
			row.ReadOnly = field.ReadOnly;
			row.TypeName = field.TypeName;
			row.DefaultValue = field.DefaultValue;

			if (field.Attributes.Count != 0)
				row.XSAttributes = McXmlSerializer.GetString<Microsoft.Xml.Serialization.GeneratedAssembly.AttributeCollectionSerializer, AttributeCollection>(field.Attributes);
			else
				row.XSAttributes = null;

			row.XSDataSource = McXmlSerializer.GetString<Microsoft.Xml.Serialization.GeneratedAssembly.MetaFieldDataSourceSerializer, MetaFieldDataSource>(field.DataSource);

			row.Update();

			return row.PrimaryKeyId.Value;
		}

		#endregion

		#region Deserialize

		/// <summary>
		/// Returns the cached model when its version equals the stored one, restoring the Database
		/// captured at load time; a stale entry is removed and the model is rebuilt. Order matters:
		/// types, then classes with fields, then views (their cards need every class loaded), then
		/// maps (they need every class and field).
		/// </summary>
		public static MetaClassManager Deserialize()
		{
			lock (typeof(SqlSerializer))
			{
				Guid versionId = GetVersionId();

				string connectionString = SqlContext.Current.ConnectionString;

				if (_mcManagerHash.ContainsKey(connectionString))
				{
					CacheItem item = _mcManagerHash[connectionString];

					if (item.Manager.VersionId == versionId)
					{
						if (item.Database != null)
							SqlContext.Current.Database = item.Database;

						return item.Manager;
					}

					_mcManagerHash.Remove(connectionString);
				}

				// The manager carries the version read at the start, so a later Serialize passes
				// its check if the stored version is unchanged.
				MetaClassManager mcManager = new MetaClassManager(versionId);

				foreach (mcmd_MetaFieldTypeRow typeRow in mcmd_MetaFieldTypeRow.List())
				{
					mcManager.RegisteredTypes.Add(DeserializeMetaFieldType(typeRow));
				}

				// Views and map rows store class ids; this map turns an id into a name so the
				// loaded MetaClass can be found.
				Dictionary<int, string> classNameById = new Dictionary<int, string>();

				foreach (mcmd_MetaClassRow classRow in mcmd_MetaClassRow.List())
				{
					MetaClass mc = DeserializeMetaClass(classRow);
					mcManager.MetaClasses.Add(mc);
					classNameById.Add(classRow.PrimaryKeyId.Value, mc.Name);
				}

				foreach (int metaClassId in classNameById.Keys)
				{
					mcmd_MetaViewRow[] viewRows = mcmd_MetaViewRow.List(FilterElement.EqualElement("MetaClassId", metaClassId));

					MetaClass mc = mcManager.MetaClasses[classNameById[metaClassId]];

					foreach (mcmd_MetaViewRow viewRow in viewRows)
					{
						MetaView view = DeserializeMetaView(mcManager, mc, viewRow);
						mcManager.MetaViews.Add(view);
					}
				}

				foreach (mcmd_MetaFieldMapRow mapRow in mcmd_MetaFieldMapRow.List())
				{
					MetaFieldMap map = DeserializeMetaFieldMap(mcManager, classNameById, mapRow);
					if (map != null)
						mcManager.MetaFieldMaps.Add(map);
				}

				// The event fires before caching, so if a handler throws, nothing is cached and
				// the next call loads again.
				DataContext.RaiseMetaModelLoaded(mcManager);

				_mcManagerHash.Add(SqlContext.Current.ConnectionString, new CacheItem(mcManager, SqlContext.Current.Database));

				return mcManager;
			}
		}

		/// <summary>
		/// Returns null, which drops the whole map, when either class or any reference step cannot
		/// be resolved; element pairs with a missing field are skipped one by one. An id absent
		/// from metaClassNameIdDic throws.
		/// </summary>
		private static MetaFieldMap DeserializeMetaFieldMap(MetaClassManager mcManager, Dictionary<int, string> metaClassNameIdDic, mcmd_MetaFieldMapRow mapRow)
		{
			MetaFieldMap map = new MetaFieldMap();

			map.Name = mapRow.Name;

			map.SourceMetaClass = mcManager.MetaClasses[metaClassNameIdDic[mapRow.SrcMetaClassId]];
			if (map.SourceMetaClass == null)
				return null;

			map.DestinationMetaClass = mcManager.MetaClasses[metaClassNameIdDic[mapRow.DestMetaClassId]];
			if (map.DestinationMetaClass == null)
				return null;

			List<string> references = McXmlSerializer.GetObject<List<string>>(mapRow.XSReferences);

			MetaClass currentClass = map.SourceMetaClass;

			// Each reference is one step of a chain. The current class must be named parts[0], and
			// the step matches a field named parts[1] in another class whose MetaClassName
			// attribute is parts[0] and whose type is a Reference; that field's owner becomes the
			// current class. Example: source Account, "Account::AccountId" matches the Reference
			// field AccountId in Contact, and the next step starts from Contact.
			foreach (string reference in references)
			{
				// An entry without exactly two parts leaves field null for every class, so the map
				// is dropped.
				string[] parts = reference.Split(new string[] { "::" }, StringSplitOptions.RemoveEmptyEntries);

				MetaField referenceField = null;

				// The references to the class are looked up in the model being loaded, as
				// DataContext.Current.MetaModel is not set until the load ends.
				foreach (MetaClass mc in mcManager.MetaClasses)
				{
					MetaField field = parts.Length == 2 ? mc.Fields[parts[1]] : null;
					if (field != null && mc != currentClass && currentClass.Name == parts[0] && (string)field.Attributes["MetaClassName"] == parts[0]
						&& mcManager.RegisteredTypes[field.TypeName].McDataType == McDataType.Reference)
					{
						referenceField = field;
						break;
					}
				}

				if (referenceField == null)
					return null;

				map.References.Add(referenceField);

				currentClass = referenceField.Owner;
			}

			List<string[]> elements = McXmlSerializer.GetObject<List<string[]>>(mapRow.XSElements);

			foreach (string[] pair in elements)
			{
				MetaFieldMapElement element = new MetaFieldMapElement();

				element.SourceMetaField = map.SourceMetaClass.Fields[pair[0]];
				if (element.SourceMetaField == null)
					continue;

				element.DestanationMetaField = map.DestinationMetaClass.Fields[pair[1]];
				if (element.DestanationMetaField == null)
					continue;

				map.Elements.Add(element);
			}

			return map;
		}

		/// <summary>
		/// Enum types also load their items from the enum table.
		/// </summary>
		private static MetaFieldType DeserializeMetaFieldType(mcmd_MetaFieldTypeRow typeRow)
		{
			MetaFieldType type = new MetaFieldType();

			type.Name = typeRow.Name;
			type.FriendlyName = typeRow.FriendlyName;
			type.McDataType = (McDataType)typeRow.McDataType;

			if (!string.IsNullOrEmpty(typeRow.XSAttributes))
				type.Attributes.AddRange(McXmlSerializer.GetObject<Microsoft.Xml.Serialization.GeneratedAssembly.AttributeCollectionSerializer, AttributeCollection>(typeRow.XSAttributes));

			if (type.McDataType == McDataType.Enum)
			{
				type.EnumItems = DeserializeEnumItems(type);
			}

			return type;
		}

		/// <summary>
		/// Returns the enum rows for this type name in ascending OrderId order, or an empty array
		/// when there are none.
		/// </summary>
		internal static MetaEnumItem[] DeserializeEnumItems(MetaFieldType type)
		{
			List<MetaEnumItem> items = new List<MetaEnumItem>();

			mcmd_MetaEnumRow[] rows = mcmd_MetaEnumRow.List(
				new FilterElementCollection(new FilterElement[] { FilterElement.EqualElement("TypeName", type.Name) }),
				new SortingElementCollection(new SortingElement[] { new SortingElement("OrderId", SortingElementType.Asc) }));

			foreach (mcmd_MetaEnumRow row in rows)
			{
				items.Add(new MetaEnumItem(row));
			}

			return items.ToArray();
		}

		/// <summary>
		/// Rebuilds a class with its data source and fields, then accepts changes on each field, on
		/// the field collection and on the class, so a freshly loaded model reports nothing changed
		/// and Serialize saves only what is edited later.
		/// </summary>
		private static MetaClass DeserializeMetaClass(mcmd_MetaClassRow classRow)
		{
			MetaClass mc = new MetaClass();

			mc.Name = classRow.Name;
			mc.FriendlyName = classRow.FriendlyName;
			mc.PluralName = classRow.PluralName;
			mc.TitleFieldName = classRow.TitleFieldName;

			if (!string.IsNullOrEmpty(classRow.XSAttributes))
				mc.Attributes.AddRange(McXmlSerializer.GetObject<Microsoft.Xml.Serialization.GeneratedAssembly.AttributeCollectionSerializer, AttributeCollection>(classRow.XSAttributes));

			if (classRow.XSValidators != null)
				mc.Validators.Add(McXmlSerializer.GetObject<Microsoft.Xml.Serialization.GeneratedAssembly.ValidatorCollectionSerializer, ValidatorCollection>(classRow.XSValidators));

			DeserializeMetaClassDataSource(classRow.PrimaryKeyId.Value, mc.DataSource);

			foreach (mcmd_MetaFieldRow fieldRow in mcmd_MetaFieldRow.List(FilterElement.EqualElement("MetaClassId", classRow.PrimaryKeyId.Value)))
			{
				MetaField field = DeserializeMetaField(fieldRow);
				mc.Fields.Add(field);

				// A table-backed field with no table and no columns defaults to the class's
				// primary table and a column named after the field.
				if (field.DataSource.Type == MetaFieldDataSourceType.Table &&
					field.DataSource.Table == string.Empty &&
					field.DataSource.Columns.Count == 0)
				{
					field.DataSource.Table = mc.DataSource.PrimaryTable;
					field.DataSource.Columns.Add(field.Name);
				}

				((IChangeTracking)field).AcceptChanges();
			}

			((IChangeTracking)mc.Fields).AcceptChanges();
			((IChangeTracking)mc).AcceptChanges();

			return mc;
		}

		/// <summary>
		/// Leaves ds untouched unless exactly one row exists for the class.
		/// </summary>
		private static void DeserializeMetaClassDataSource(int metaClassId, MetaClassDataSource ds)
		{
			mcmd_MetaClassDataSourceRow[] rows = mcmd_MetaClassDataSourceRow.List(FilterElement.EqualElement("MetaClassId", metaClassId));

			if (rows.Length == 1)
			{
				mcmd_MetaClassDataSourceRow row = rows[0];

				ds.PrimaryTable = row.PrimaryTable;

				if (row.XSExtendedTables != null)
				{
					foreach (string table in McXmlSerializer.GetObject<Microsoft.Xml.Serialization.GeneratedAssembly.StringCollectionSerializer, StringCollection>(row.XSExtendedTables))
					{
						ds.ExtendedTables.Add(table);
					}
				}
			}
		}

		/// <summary>
		/// The stored data source is copied member by member into the field's own DataSource rather
		/// than assigned to it.
		/// </summary>
		private static MetaField DeserializeMetaField(mcmd_MetaFieldRow fieldRow)
		{
			MetaField field = new MetaField();

			field.Name = fieldRow.Name;
			field.FriendlyName = fieldRow.FriendlyName;
			field.IsNullable = fieldRow.Nullable;
			field.ReadOnly = fieldRow.ReadOnly;
			field.TypeName = fieldRow.TypeName;
			field.DefaultValue = fieldRow.DefaultValue;

			if (!string.IsNullOrEmpty(fieldRow.XSAttributes))
				field.Attributes.AddRange(McXmlSerializer.GetObject<Microsoft.Xml.Serialization.GeneratedAssembly.AttributeCollectionSerializer, AttributeCollection>(fieldRow.XSAttributes));

			if (fieldRow.XSDataSource != null)
			{
				MetaFieldDataSource dataSource = McXmlSerializer.GetObject<Microsoft.Xml.Serialization.GeneratedAssembly.MetaFieldDataSourceSerializer, MetaFieldDataSource>(fieldRow.XSDataSource);

				foreach (string column in dataSource.Columns)
					field.DataSource.Columns.Add(column);

				field.DataSource.InPrimaryKey = dataSource.InPrimaryKey;
				field.DataSource.Table = dataSource.Table;
				field.DataSource.Type = dataSource.Type;
			}

			return field;
		}

		/// <summary>
		/// The card is looked up by name in the model being loaded, so every class must already be
		/// present.
		/// </summary>
		private static MetaView DeserializeMetaView(MetaClassManager mcManager, MetaClass mc, mcmd_MetaViewRow viewRow)
		{
			MetaView view = new MetaView();

			view.Name = viewRow.Name;
			view.MetaClass = mc;
			view.Card = string.IsNullOrEmpty(viewRow.Card) ? null : mcManager.MetaClasses[viewRow.Card];
			view.FriendlyName = viewRow.FriendlyName;

			if (!string.IsNullOrEmpty(viewRow.XSAttributes))
				view.Attributes.AddRange(McXmlSerializer.GetObject<Microsoft.Xml.Serialization.GeneratedAssembly.AttributeCollectionSerializer, AttributeCollection>(viewRow.XSAttributes));

			if (viewRow.XSFilters != null)
				view.Filters.AddRange(McXmlSerializer.GetObject<Microsoft.Xml.Serialization.GeneratedAssembly.FilterElementCollectionSerializer, FilterElementCollection>(viewRow.XSFilters));

			// A value stored as a bare serialized SortingElement array is wrapped into the
			// AvailableSortingCollection shape by rewriting its opening and appending closing
			// tags, so the current serializer can read it; the rewritten text also stays on the
			// row object.
			if (viewRow.XSSorts != null)
			{
				// Convert the old sorting format
				if (viewRow.XSSorts.StartsWith("<?xml version=\"1.0\"?>\r\n<ArrayOfSortingElement"))
				{
					viewRow.XSSorts = viewRow.XSSorts.Replace("<?xml version=\"1.0\"?>\r\n<ArrayOfSortingElement", "<?xml version=\"1.0\"?><AvailableSortingCollection><ArrayOfSortingElementCollection xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><SortingElementCollection><ArrayOfSortingElement");
					viewRow.XSSorts += "</SortingElementCollection></ArrayOfSortingElementCollection></AvailableSortingCollection>";
				}

				view.Sorting = McXmlSerializer.GetObject<Microsoft.Xml.Serialization.GeneratedAssembly.AvailableSortingCollectionSerializer, AvailableSortingCollection>(viewRow.XSSorts);
			}

			if (viewRow.XSAvailableFields != null)
			{
				List<string> availableFields = McXmlSerializer.GetObject<List<string>>(viewRow.XSAvailableFields);

				// Names found in neither the class nor the card are dropped without error.
				foreach (string fieldName in availableFields)
				{
					if (mc.Fields.Contains(fieldName))
						view.AvailableFields.Add(mc.Fields[fieldName]);
					else if (view.Card != null && view.Card.Fields.Contains(fieldName))
						view.AvailableFields.Add(view.Card.Fields[fieldName]);
				}
			}

			return view;
		}

		#endregion

		/// <summary>
		/// Hooks the scope so that a failed transaction drops the cached model for the current
		/// connection; a successful one leaves the cache alone.
		/// </summary>
		internal static void RegisterResetCallback(TransactionScope scope)
		{
			scope.AddCallback(new TransactionCallback(OnTransactionCompleted), null);
		}

		/// <summary>
		/// Takes the same lock as Deserialize, and uses SqlContext.Current at callback time to pick
		/// the entry to remove.
		/// </summary>
		private static void OnTransactionCompleted(bool isSuccessful, object state)
		{
			lock (typeof(SqlSerializer))
			{
				if (isSuccessful == false)
				{
					_mcManagerHash.Remove(SqlContext.Current.ConnectionString);
				}
			}
		}
	}
}
