/*
 * Exports meta-model schema elements (enum types, enum items, meta classes, meta fields and
 * installed business object services) to XML, and applies incoming sync commands back to the model
 * in DataContext.Current. GetAvailableElements lists the elements of one container under given
 * parent keys. For each container, the writer calls BeforeWriteElements, then WriteStartElement
 * and WriteEndElement (or the deferred variants) per element, then AfterWriteElements. The
 * deferred variants write only an empty name instead of full data. ExecuteCommand turns exported
 * XML back into model changes: Add creates elements and Update changes single class or field
 * properties. GetSyncCommandOrderId ranks Add commands so that classes and fields can be created
 * before the fields that depend on them.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using Mediachase.Velbero.Data;
using Mediachase.Velbero.Data.Meta;
using Mediachase.Velbero.Data.Meta.Management;
using Mediachase.Velbero.Data.Sql;
using Microsoft.Xml.Serialization.GeneratedAssembly;
using System.IO;

namespace Mediachase.Velbero.Data.Meta.Schema
{
	public sealed class DefaultSchemaElementHandler : ISchemaElementHandler
	{
		#region Properties

		/// <summary>
		/// Container ids select the branch in every switch below; the *ElementName constants
		/// instead identify single properties that ExecuteUpdateCommand changes.
		/// </summary>
		public const string MetaEnumContainerName = "MetaEnum";
		public const string MetaEnumItemContainerName = "MetaEnumItem";
		public const string MetaEnumItemNameElementName = "MetaEnumItem_Name";
		public const string MetaEnumItemOrderIdElementName = "MetaEnumItem_OrderId";
		public const string MetaEnumAttributesElementName = "MetaEnum_Attributes";

		public const string MetaClassContainerName = "MetaClass";
		public const string MetaClassFriendlyNameElementName = "MetaClass_FriendlyName";
		public const string MetaClassPluralNameElementName = "MetaClass_PluralName";
		public const string MetaClassTitleFieldNameElementName = "MetaClass_TitleFieldName";
		public const string MetaClassDataSourceElementName = "MetaClass_DataSource";
		public const string MetaClassValidatorsElementName = "MetaClass_Validators";
		public const string MetaClassAttributesElementName = "MetaClass_Attributes";

		public const string MetaFieldContainerName = "MetaField";
		public const string MetaFieldFriendlyNameElementName = "MetaField_FriendlyName";
		public const string MetaFieldDataSourceElementName = "MetaField_DataSource";
		public const string MetaFieldReadOnlyElementName = "MetaField_ReadOnly";
		public const string MetaFieldDefaultValueElementName = "MetaField_DefaultValue";
		public const string MetaFieldAttributesElementName = "MetaField_Attributes";

		public const string ServiceContainerName = "Service";

		#endregion

		public DefaultSchemaElementHandler()
		{ }

		/// <summary>
		/// Sorts enum items by ascending OrderId; List.Sort is not stable, so items with equal
		/// OrderId may come out in any relative order.
		/// </summary>
		private int CompareMetaEnumItem(MetaEnumItem x, MetaEnumItem y)
		{
			return x.OrderId.CompareTo(y.OrderId);
		}

		#region ISchemaElementHandler Members

		/// <summary>
		/// Builds one MetaModelElement per item in the named container; an unknown container name
		/// yields an empty array rather than an error.
		/// </summary>
		MetaModelElement[] ISchemaElementHandler.GetAvailableElements(string[] parentKeys, string containerName, MetaModelElementOutputLevel outputLevel)
		{
			#region Validate Arguments

			//	Check: parentKeys
			if (parentKeys == null) throw new ArgumentNullException("parentKeys");
			//	Check: containerName
			if (containerName == null) throw new ArgumentNullException("containerName");

			#endregion

			List<MetaModelElement> metaElementList = new List<MetaModelElement>();

			switch (containerName)
			{
				case MetaEnumContainerName:
					{
						// Only registered types whose McDataType is Enum are listed; their Name is
						// the key that later calls use to look the type up again.
						foreach (MetaFieldType enumType in DataContext.Current.MetaModel.RegisteredTypes)
						{
							if (enumType.McDataType == McDataType.Enum)
								metaElementList.Add(new MetaModelElement(parentKeys, containerName, enumType.Name, enumType.FriendlyName));
						}

						break;
					}
				case MetaEnumItemContainerName:
					{
						// Enum items live under exactly one parent key, the enum type name.
						if (parentKeys.Length != 1)
							throw new ArgumentException("MetaEnumItem, Incorrect parent keys collection.");

						string enumTypeName = parentKeys[0];
						List<MetaEnumItem> enumItemList = new List<MetaEnumItem>(DataContext.Current.MetaModel.RegisteredTypes[enumTypeName].EnumItems);
						enumItemList.Sort(CompareMetaEnumItem);
						foreach (MetaEnumItem enumItem in enumItemList)
						{
							// The element key is the item's Handle as a string, which
							// WriteStartElement matches against to find the item again.
							metaElementList.Add(new MetaModelElement(parentKeys, containerName, enumItem.Handle.ToString(), enumItem.Name));
						}
						break;
					}
				case MetaClassContainerName:
					{
						foreach (MetaClass metaClassInfo in DataContext.Current.MetaModel.MetaClasses)
						{
							MetaModelElementOutputLevel curLevel = GetMetaClassLevel(metaClassInfo);
							// Keeps a class only when every bit of its level is also set in
							// outputLevel, so callers choose which of the Public, System and Hiden
							// classes appear by combining flags.
							if ((curLevel & outputLevel) == curLevel)
								metaElementList.Add(new MetaModelElement(parentKeys, containerName, metaClassInfo.Name, metaClassInfo.FriendlyName));
						}
						break;
					}
				case MetaFieldContainerName:
					{
						// Fields need exactly one parent key, the owning class name, which
						// GetMetaClass resolves.
						if (parentKeys.Length != 1)
							throw new ArgumentException("MetaField, Incorrect parent keys collection.");

						string metaClassName = parentKeys[0];
						MetaClass metaClassInfo = DataContext.Current.GetMetaClass(parentKeys[0]);

						foreach (MetaField metaFieldInfo in metaClassInfo.Fields)
						{
							MetaModelElementOutputLevel curLevel = GetMetaFieldLevel(metaFieldInfo);
							// Same level filter as for classes, applied per field.
							if ((curLevel & outputLevel) == curLevel)
								metaElementList.Add(new MetaModelElement(parentKeys, containerName, metaFieldInfo.Name, metaFieldInfo.FriendlyName));
						}
						break;
					}
				case ServiceContainerName:
					{
						if (parentKeys.Length != 1)
							throw new ArgumentException("Services, Incorrect parent keys collection.");

						string metaClassName = parentKeys[0];

						// Only services installed on this class are listed; the service Name
						// serves as both key and display name.
						string[] installedServiceList = BusinessObjectServiceManager.GetInstalledServices(metaClassName);
						foreach (string curServiceName in installedServiceList)
						{
							BusinessObjectServiceInfo curService = BusinessObjectServiceManager.GetRegisteredService(curServiceName);

							metaElementList.Add(
								new MetaModelElement(parentKeys, containerName, curService.Name, curService.Name)
								);
						}
						break;
					}
			}

			return metaElementList.ToArray();
		}

		/// <summary>
		/// Derives the visibility level from attribute keys only, whatever their values; IsHidden
		/// is checked first, so a field marked both hidden and system counts as Hiden.
		/// </summary>
		public static MetaModelElementOutputLevel GetMetaFieldLevel(MetaField metaField)
		{
			if (metaField == null)
				throw new ArgumentNullException("metaField");

			if (metaField.Attributes.ContainsKey("IsHidden"))
				return MetaModelElementOutputLevel.Hiden;
			else if (metaField.Attributes.ContainsKey("IsSystem"))
				return MetaModelElementOutputLevel.System;
			else
				return MetaModelElementOutputLevel.Public;
		}

		/// <summary>
		/// Same rule as GetMetaFieldLevel, applied to a class's attributes.
		/// </summary>
		public static MetaModelElementOutputLevel GetMetaClassLevel(MetaClass metaClass)
		{
			if (metaClass == null)
				throw new ArgumentNullException("metaClass");

			if (metaClass.Attributes.ContainsKey("IsHidden"))
				return MetaModelElementOutputLevel.Hiden;
			else if (metaClass.Attributes.ContainsKey("IsSystem"))
				return MetaModelElementOutputLevel.System;
			else
				return MetaModelElementOutputLevel.Public;
		}

		/// <summary>
		/// Only fields and services get a wrapping list element, Fields or Services;
		/// AfterWriteElements closes the same two containers and no others.
		/// </summary>
		void ISchemaElementHandler.BeforeWriteElements(XmlWriter writer, string[] parentKeys, string containerName)
		{
			#region Validate Arguments

			//	Check: writer
			if (writer == null) throw new ArgumentNullException("writer");

			#endregion

			switch (containerName)
			{
				case MetaFieldContainerName:
					writer.WriteStartElement("Fields");
					break;
				case ServiceContainerName:
					writer.WriteStartElement("Services");
					break;
			}
		}

		void ISchemaElementHandler.WriteStartElement(XmlWriter writer, MetaModelElement element)
		{
			#region Validate Arguments

			//	Check: element
			if (element == null) throw new ArgumentNullException("element");

			//	Check: writer
			if (writer == null) throw new ArgumentNullException("writer");

			#endregion

			// Writes the start of one element; every branch except fields leaves its element open
			// so that WriteEndElement closes it.
			switch (element.ContainerId)
			{
				case MetaEnumContainerName:
					{
						MetaFieldType metaEnumInfo = DataContext.Current.MetaModel.RegisteredTypes[element.Name];

						writer.WriteStartElement(MetaEnumContainerName);

						writer.WriteElementString("Name", metaEnumInfo.Name);
						writer.WriteElementString("FriendlyName", metaEnumInfo.FriendlyName);
						writer.WriteStartElement("Attributes");
						{
							// The attributes are added to a new collection, so removing the
							// service list changes only the exported copy, not the enum type's own
							// attributes.
							AttributeCollection enumAttributeCollection = new AttributeCollection();
							enumAttributeCollection.AddRange(metaEnumInfo.Attributes);
							enumAttributeCollection.Remove("InstalledBusinessObjectServices");
							((IXmlSerializable)enumAttributeCollection).WriteXml(writer);
						}
						writer.WriteEndElement();

						break;
					}
				case MetaEnumItemContainerName:
					{
						if (element.ParentKeys.Length != 1)
							throw new ArgumentException("MetaEnumItem, Incorrect parent keys collection.");

						string enumTypeName = element.ParentKeys[0];

						// Scans the enum's items for the one whose Handle string equals the key
						// produced by GetAvailableElements.
						foreach (MetaEnumItem metaEnumItemInfo in DataContext.Current.MetaModel.RegisteredTypes[enumTypeName].EnumItems)
						{
							if (metaEnumItemInfo.Handle.ToString() == element.Name)
							{
								writer.WriteStartElement("EnumItem");
								// Id, Name and OrderId are written as attributes;
								// ExecuteAddCommand reads these same three attributes back when it
								// recreates the item.
								writer.WriteAttributeString("Id", metaEnumItemInfo.Handle.ToString());
								writer.WriteAttributeString("Name", metaEnumItemInfo.Name);
								writer.WriteAttributeString("OrderId", metaEnumItemInfo.OrderId.ToString());
								break;
							}
						}
						break;
					}
				case MetaClassContainerName:
					{
						MetaClass metaClassInfo = DataContext.Current.GetMetaClass(element.Name);

						writer.WriteStartElement(MetaClassContainerName);

						// Namespace is always exported as an empty element.
						writer.WriteElementString("Namespace", string.Empty);
						writer.WriteElementString("Name", metaClassInfo.Name);
						writer.WriteElementString("FriendlyName", metaClassInfo.FriendlyName);
						writer.WriteElementString("PluralName", metaClassInfo.PluralName);
						writer.WriteElementString("TitleFieldName", metaClassInfo.TitleFieldName);
						{
							// The data source is written as a full nested element by its
							// serializer; validators are each serialized inside a Validators
							// wrapper.
							MetaClassDataSourceSerializer metaClassDataSourceSerializer = new MetaClassDataSourceSerializer();
							metaClassDataSourceSerializer.Serialize(writer, metaClassInfo.DataSource);
						}
						writer.WriteStartElement("Validators");
						{
							ValidatorSerializer validatorSerializer = new ValidatorSerializer();
							foreach (Validator curValidator in metaClassInfo.Validators)
							{
								validatorSerializer.Serialize(writer, curValidator);
							}
						}
						writer.WriteEndElement();

						writer.WriteStartElement("Attributes");
						{
							// Installed services are stripped from the exported attributes because
							// they are exported separately under the Service container and
							// reinstalled by ExecuteAddCommand.
							AttributeCollection classAttributeCollection = new AttributeCollection();
							classAttributeCollection.AddRange(metaClassInfo.Attributes);
							classAttributeCollection.Remove("InstalledBusinessObjectServices");
							((IXmlSerializable)classAttributeCollection).WriteXml(writer);
						}
						writer.WriteEndElement();

						break;
					}
				case MetaFieldContainerName:
					{
						if (element.ParentKeys.Length != 1)
							throw new ArgumentException("MetaField, Incorrect parent keys collection.");

						string parentMetaClassName = element.ParentKeys[0];
						// Resolves the field through its owning class, named by the single parent
						// key.
						MetaField mestaFieldInfo = DataContext.Current.GetMetaClass(parentMetaClassName).Fields[element.Name];

						MetaFieldSerializer metaFieldSerializer = new MetaFieldSerializer();
						// The serializer writes the complete field element, which is why
						// WriteEndElement writes nothing for fields.
						metaFieldSerializer.Serialize(writer, mestaFieldInfo);
						break;
					}
				case ServiceContainerName:
					{
						if (element.ParentKeys.Length != 1)
							throw new ArgumentException("Services, Incorrect parent keys collection.");

						// The service name itself becomes the element name, so it must be a valid
						// XML name; ExecuteAddCommand reads it back from the node name.
						writer.WriteStartElement(element.Name);

						break;
					}

			}
		}

		void ISchemaElementHandler.WriteEndElement(XmlWriter writer, MetaModelElement element)
		{
			#region Validate Arguments

			//	Check: writer
			if (writer == null) throw new ArgumentNullException("writer");

			#endregion

			// Closes the element opened by WriteStartElement; fields are skipped because their
			// serializer already closed them.
			switch (element.ContainerId)
			{
				case MetaEnumContainerName:
					writer.WriteEndElement();
					break;
				case MetaEnumItemContainerName:
					writer.WriteEndElement();
					break;
				case MetaClassContainerName:
					writer.WriteEndElement();
					break;
				case MetaFieldContainerName:
					break;
				case ServiceContainerName:
					writer.WriteEndElement();
					break;
			}
		}

		void ISchemaElementHandler.WriteStartDeferredElement(XmlWriter writer, MetaModelElement element)
		{
			#region Validate Arguments

			//	Check: writer
			if (writer == null) throw new ArgumentNullException("writer");

			#endregion

			// Writes a placeholder element carrying only an empty Name (or an empty Id attribute
			// for enum items) in place of the element's data; WriteEndDeferredElement closes it.
			switch (element.ContainerId)
			{
				case MetaEnumContainerName:
					writer.WriteStartElement(MetaEnumContainerName);
					writer.WriteElementString("Name", string.Empty);
					break;
				case MetaEnumItemContainerName:
					writer.WriteStartElement("EnumItem");
					writer.WriteAttributeString("Id", string.Empty);
					break;
				case MetaClassContainerName:
					writer.WriteStartElement(MetaClassContainerName);
					writer.WriteElementString("Name", string.Empty);
					break;
				case MetaFieldContainerName:
					writer.WriteStartElement(MetaFieldContainerName);
					writer.WriteElementString("Name", string.Empty);
					break;
				case ServiceContainerName:
					if (element.ParentKeys.Length != 1)
						throw new ArgumentException("Services, Incorrect parent keys collection.");

					string metaClassName = element.ParentKeys[0];

					// Services carry no data, so the placeholder is just the element named after
					// the service.
					writer.WriteStartElement(element.Name);
					break;
			}
		}

		void ISchemaElementHandler.WriteEndDeferredElement(XmlWriter writer, MetaModelElement element)
		{
			#region Validate Arguments

			//	Check: writer
			if (writer == null) throw new ArgumentNullException("writer");

			#endregion

			// Every deferred placeholder is left open, so every container closes one element here.
			switch (element.ContainerId)
			{
				case MetaEnumContainerName:
					writer.WriteEndElement();
					break;
				case MetaEnumItemContainerName:
					writer.WriteEndElement();
					break;
				case MetaClassContainerName:
					writer.WriteEndElement();
					break;
				case MetaFieldContainerName:
					writer.WriteEndElement();
					break;
				case ServiceContainerName:
					writer.WriteEndElement();
					break;
			}
		}

		/// <summary>
		/// Closes the Fields or Services wrapper opened in BeforeWriteElements; the two methods
		/// must switch on the same container names to keep the XML balanced.
		/// </summary>
		void ISchemaElementHandler.AfterWriteElements(XmlWriter writer, string[] parentKeys, string containerName)
		{
			#region Validate Arguments

			//	Check: writer
			if (writer == null) throw new ArgumentNullException("writer");

			#endregion

			switch (containerName)
			{
				case MetaFieldContainerName:
					writer.WriteEndElement();
					break;
				case ServiceContainerName:
					writer.WriteEndElement();
					break;
			}
		}

		void ISchemaElementHandler.ExecuteCommand(SyncCommand cmd)
		{
			//	Check: cmd
			if (cmd == null) throw new ArgumentNullException("cmd");

			// Only Add and Update are handled; Remove and any other type raise
			// NotSupportedException.
			switch (cmd.Type)
			{
				case SyncCommandType.Add:
					ExecuteAddCommand(cmd);
					break;
				case SyncCommandType.Update:
					ExecuteUpdateCommand(cmd);
					break;
				case SyncCommandType.Remove:
					ExecuteRemoveCommand(cmd);
					break;
				default:
					throw new NotSupportedException("SyncCommandType = '" + cmd.Type + "'");
			}
		}

		/// <summary>
		/// Creates the element described by cmd.SourceNode, which holds the XML that
		/// WriteStartElement produced for the same container.
		/// </summary>
		private void ExecuteAddCommand(SyncCommand cmd)
		{
			MetaClassManager metaModelManager = DataContext.Current.MetaModel;
			switch (cmd.SchemaElementId)
			{
				case MetaEnumContainerName:
					{
						string metaEnumName = cmd.SourceNode.SelectSingleNode("Name").InnerText;
						string metaEnumFriendlyName = cmd.SourceNode.SelectSingleNode("FriendlyName").InnerText;
						// The enum is multi-valued only if an Attr named MultiValue has a boolean
						// value of exactly 'true'; a missing attribute or any other value gives a
						// single-valued enum.
						bool metaEnumMultyValued = (cmd.SourceNode.SelectSingleNode("Attributes/Attr[Name='MultiValue' and Value/boolean='true']") != null);

						MetaFieldType metaEnumType = MetaEnum.Create(metaEnumName, metaEnumFriendlyName, metaEnumMultyValued);
						break;
					}
				case MetaEnumItemContainerName:
					{
						if (cmd.ParentKeys.Length != 1)
							throw new ArgumentException("MetaEnumItem, Incorrect parent keys collection.");

						string enumTypeName = cmd.ParentKeys[0];
						// int.Parse throws FormatException on non-numeric text; a missing
						// attribute fails before parsing because Attributes returns no node.
						int enumItemHandle = int.Parse(cmd.SourceNode.Attributes["Id"].Value);
						int enumItemOrederId = int.Parse(cmd.SourceNode.Attributes["OrderId"].Value);
						string enumItemName = cmd.SourceNode.Attributes["Name"].Value;

						// The item is inserted as a row of the mcmd_MetaEnum table, keeping the
						// exported handle as its Id.
						CustomTableRow row = new CustomTableRow(SqlContext.Current.GetTable("mcmd_MetaEnum"));

						row["Id"] = enumItemHandle;
						row["TypeName"] = enumTypeName;
						row["FriendlyName"] = enumItemName;
						row["OrderId"] = enumItemOrederId;

						row.Update();
						MetaFieldType metaEnumType = DataContext.Current.GetMetaFieldType(enumTypeName);
						// After the insert, the type's EnumItems are reloaded from SQL so that the
						// in-memory list includes the new item.
						metaEnumType.EnumItems = Mediachase.Velbero.Data.Meta.Management.SqlSerialization.SqlSerializer.DeserializeEnumItems(metaEnumType);

						break;
					}
				case MetaClassContainerName:
					{
						// The whole class XML is deserialized first; its IsCard and IsBridge flags
						// pick which creation method is used.
						MetaClass metaClassInfo = McXmlSerializer.GetObject<MetaClassSerializer, MetaClass>(cmd.SourceNode.OuterXml);

						if (metaClassInfo.IsCard)
						{
							// A card's owner class is named by its OwnerMetaClass attribute and
							// must already exist, which the Add ranking of 1000 for plain classes
							// and 2000 for cards arranges.
							string parentMetaClassName = metaClassInfo.Attributes.GetValue<string>("OwnerMetaClass");
							MetaClass metaClass = metaModelManager.CreateCardMetaClass(
								DataContext.Current.GetMetaClass(parentMetaClassName),
								metaClassInfo.Name,
								metaClassInfo.FriendlyName,
								metaClassInfo.PluralName,
								metaClassInfo.DataSource.PrimaryTable
								);
							// OwnerMetaClass and IsCard are dropped before the remaining
							// attributes are copied onto the new class.
							metaClassInfo.Attributes.Remove("OwnerMetaClass");
							metaClassInfo.Attributes.Remove("IsCard");
							metaClass.Attributes.AddRange(metaClassInfo.Attributes);
						}
						else if (metaClassInfo.IsBridge)
						{
							// A bridge class needs at least two reference fields; the first two
							// become the two sides of the bridge.
							MetaField bridgeRefField1 = metaClassInfo.GetReferences()[0];
							MetaField bridgeRefField2 = metaClassInfo.GetReferences()[1];
							// Drops the last two characters of each reference field name, for
							// example "ProjectId" becomes "Project"; a name shorter than two
							// characters throws.
							string refField1Name = bridgeRefField1.Name.Substring(0, bridgeRefField1.Name.Length - 2);
							string refField2Name = bridgeRefField2.Name.Substring(0, bridgeRefField2.Name.Length - 2);
							MetaClass metaClass = metaModelManager.CreateBridgeMetaClass(
								metaClassInfo.Name,
								metaClassInfo.FriendlyName,
								metaClassInfo.PluralName,
								metaClassInfo.DataSource.PrimaryTable,
								bridgeRefField1.ReferenceToMetaClassName,
								refField1Name,
								bridgeRefField1.FriendlyName,
								bridgeRefField1.IsNullable,
								bridgeRefField2.ReferenceToMetaClassName,
								refField2Name,
								bridgeRefField2.FriendlyName,
								bridgeRefField2.IsNullable
								);

							metaClassInfo.Attributes.Remove("IsBridge");
							metaClass.Attributes.AddRange(metaClassInfo.Attributes);
						}
						else
						{
							// Plain classes are created with their primary key type, then receive
							// the title field name and attributes.
							MetaClass metaClass = metaModelManager.CreateMetaClass(
								metaClassInfo.Name,
								metaClassInfo.FriendlyName,
								metaClassInfo.PluralName,
								metaClassInfo.DataSource.PrimaryTable,
								metaClassInfo.PrimaryKeyType
								);

							metaClass.TitleFieldName = metaClassInfo.TitleFieldName;

							// Clear Attributes 
							metaClassInfo.Attributes.Remove("InstalledBusinessObjectServices");
							metaClass.Attributes.AddRange(metaClassInfo.Attributes);

							// Only the title field is created here; other fields arrive as
							// separate MetaField commands ranked from 5000 on.
							if (!String.IsNullOrEmpty(metaClassInfo.TitleFieldName))
							{
								metaClass.CreateMetaField(metaClassInfo.Fields[metaClassInfo.TitleFieldName]);
							}
						}
						break;
					}
				case MetaFieldContainerName:
					{
						if (cmd.ParentKeys.Length != 1)
							throw new ArgumentException("MetaField, Incorrect parent keys collection.");

						string metaClassName = cmd.ParentKeys[0];

						MetaField metaFieldInfo = McXmlSerializer.GetObject<MetaFieldSerializer, MetaField>(cmd.SourceNode.OuterXml);

						// An existing field with the same name is left unchanged, so repeating the
						// same Add command does not create a duplicate.
						MetaField existsingMetaField = DataContext.Current.GetMetaClass(metaClassName).Fields[metaFieldInfo.Name];
						if (existsingMetaField == null)
						{
							existsingMetaField = DataContext.Current.GetMetaClass(metaClassName).CreateMetaField(metaFieldInfo);
						}

						break;
					}
				case ServiceContainerName:
					{
						if (cmd.ParentKeys.Length != 1)
							throw new ArgumentException("MetaField, Incorrect parent keys collection.");

						string metaClassName = cmd.ParentKeys[0];
						// The service name comes from the node's element name, as written by
						// WriteStartElement.
						string businessObjectServiceName = cmd.SourceNode.Name;

						BusinessObjectServiceManager.InstallService(metaClassName, businessObjectServiceName);

						break;
					}
				default:
					throw new NotSupportedException("SyncCommandType = '" + cmd.Type + "'");

			}
		}

		/// <summary>
		/// Applies one changed property, named by SchemaElementId; class properties need one parent
		/// key (the class name), field properties need two (class name, field name).
		/// </summary>
		private void ExecuteUpdateCommand(SyncCommand cmd)
		{
			switch (cmd.SchemaElementId)
			{
				case MetaClassFriendlyNameElementName:
				{
					if (cmd.ParentKeys.Length != 1)
						throw new ArgumentException("MetaField, Incorrect parent keys collection.");

					string metaClassName = cmd.ParentKeys[0];
					MetaClass metaClass = DataContext.Current.GetMetaClass(metaClassName);
					metaClass.FriendlyName = cmd.SourceNode.InnerText;
					break;
				}
				case MetaClassPluralNameElementName:
				{
					if (cmd.ParentKeys.Length != 1)
						throw new ArgumentException("MetaField, Incorrect parent keys collection.");

					string metaClassName = cmd.ParentKeys[0];
					MetaClass metaClass = DataContext.Current.GetMetaClass(metaClassName);
					metaClass.PluralName = cmd.SourceNode.InnerText;
					break;
				}
				case MetaClassTitleFieldNameElementName:
				{
					if (cmd.ParentKeys.Length != 1)
						throw new ArgumentException("MetaField, Incorrect parent keys collection.");

					string metaClassName = cmd.ParentKeys[0];
					MetaClass metaClass = DataContext.Current.GetMetaClass(metaClassName);
					metaClass.TitleFieldName = cmd.SourceNode.InnerText;
					break;
				}
				case MetaClassDataSourceElementName:
				{
					if (cmd.ParentKeys.Length != 1)
						throw new ArgumentException("MetaField, Incorrect parent keys collection.");

					string metaClassName = cmd.ParentKeys[0];
					MetaClass metaClass = DataContext.Current.GetMetaClass(metaClassName);
					MetaClassDataSource metaClassDataSource = McXmlSerializer.GetObject<MetaClassDataSourceSerializer, MetaClassDataSource>(cmd.SourceNode.OuterXml);
					metaClass.DataSource = metaClassDataSource;
					break;
				}
				case MetaClassValidatorsElementName:
				{
					if (cmd.ParentKeys.Length != 1)
						throw new ArgumentException("MetaField, Incorrect parent keys collection.");

					string metaClassName = cmd.ParentKeys[0];
					MetaClass metaClass = DataContext.Current.GetMetaClass(metaClassName);
					// The root element is renamed so that the generated collection serializer
					// accepts it.
					string outerXml = cmd.SourceNode.OuterXml.Replace("Validators", "ArrayOfValidator");
					Management.ValidatorCollection metaClassValidators = McXmlSerializer.GetObject<ValidatorCollectionSerializer, Management.ValidatorCollection>(outerXml);
					// Validators are replaced as a whole: the old ones are cleared, then all
					// deserialized ones are added.
					metaClass.Validators.Clear();
					metaClass.Validators.Add(metaClassValidators);
					break;
				}
				case MetaClassAttributesElementName:
				{
					if (cmd.ParentKeys.Length != 1)
						throw new ArgumentException("MetaField, Incorrect parent keys collection.");

					string metaClassName = cmd.ParentKeys[0];
					MetaClass metaClass = DataContext.Current.GetMetaClass(metaClassName);
					// The root element is renamed to match what AttributeCollectionSerializer
					// expects.
					string outerXml = cmd.SourceNode.OuterXml.Replace("Attributes", "AttributeCollection");
					AttributeCollection metaClassAttribures = McXmlSerializer.GetObject<AttributeCollectionSerializer, AttributeCollection>(outerXml);

					// Remove serviceInfos
					string[] installedBusinessObjectServices = metaClass.Attributes.GetValue<string[]>("InstalledBusinessObjectServices", null);

					// Replacing the attributes wholesale would drop the installed service list,
					// which export omits, so it is saved before and added back after.
					metaClass.Attributes = metaClassAttribures;

					// restore
					if (installedBusinessObjectServices != null)
						metaClass.Attributes.Add("InstalledBusinessObjectServices", installedBusinessObjectServices);

					break;
				}
				case MetaFieldFriendlyNameElementName:
				{
					if (cmd.ParentKeys.Length != 2)
						throw new ArgumentException("MetaField, Incorrect parent keys collection.");

					string metaClassName = cmd.ParentKeys[0];
					string fieldName = cmd.ParentKeys[1];

					MetaClass metaClass = DataContext.Current.GetMetaClass(metaClassName);
					metaClass.Fields[fieldName].FriendlyName = cmd.SourceNode.InnerText;

					break;
				}
				case MetaFieldDataSourceElementName:
				{
					if (cmd.ParentKeys.Length != 2)
						throw new ArgumentException("MetaField, Incorrect parent keys collection.");

					string metaClassName = cmd.ParentKeys[0];
					string fieldName = cmd.ParentKeys[1];

					MetaClass metaClass = DataContext.Current.GetMetaClass(metaClassName);
					// The root is renamed from DataSource to MetaFieldDataSource for the generated
					// serializer.
					string outerXml = cmd.SourceNode.OuterXml.Replace("DataSource", "MetaFieldDataSource");
					MetaFieldDataSource metaFieldDataSource = McXmlSerializer.GetObject<MetaFieldDataSourceSerializer, MetaFieldDataSource>(outerXml);
					metaClass.Fields[fieldName].DataSource = metaFieldDataSource;

					break;
				}
				case MetaFieldReadOnlyElementName:
				{
					if (cmd.ParentKeys.Length != 2)
						throw new ArgumentException("MetaField, Incorrect parent keys collection.");

					string metaClassName = cmd.ParentKeys[0];
					string fieldName = cmd.ParentKeys[1];

					MetaClass metaClass = DataContext.Current.GetMetaClass(metaClassName);
					// bool.Parse accepts "true" or "false" in any letter case and throws
					// FormatException on other text.
					metaClass.Fields[fieldName].ReadOnly = bool.Parse(cmd.SourceNode.InnerText);

					break;
				}
				case MetaFieldDefaultValueElementName:
				{
					if (cmd.ParentKeys.Length != 2)
						throw new ArgumentException("MetaField, Incorrect parent keys collection.");

					string metaClassName = cmd.ParentKeys[0];
					string fieldName = cmd.ParentKeys[1];

					MetaClass metaClass = DataContext.Current.GetMetaClass(metaClassName);
					// The default value is stored as raw text, with no conversion to the field's
					// type.
					metaClass.Fields[fieldName].DefaultValue = cmd.SourceNode.InnerText;

					break;
				}
				case MetaFieldAttributesElementName:
				{
					if (cmd.ParentKeys.Length != 2)
						throw new ArgumentException("MetaField, Incorrect parent keys collection.");

					string metaClassName = cmd.ParentKeys[0];
					string fieldName = cmd.ParentKeys[1];

					MetaClass metaClass = DataContext.Current.GetMetaClass(metaClassName);
					string outerXml = cmd.SourceNode.OuterXml.Replace("Attributes", "AttributeCollection");
					AttributeCollection metaFieldAttribures = McXmlSerializer.GetObject<AttributeCollectionSerializer, AttributeCollection>(outerXml);
					// Field attributes are replaced wholesale; unlike class attributes, nothing is
					// preserved from the old collection.
					metaClass.Fields[fieldName].Attributes = metaFieldAttribures;

					break;
				}
				default:
					throw new NotSupportedException("SyncCommandType = '" + cmd.ToString() + "'");

			}
		}

		private void ExecuteRemoveCommand(SyncCommand cmd)
		{
			throw new NotSupportedException("SyncCommandType = '" + cmd.ToString() + "'");
		}


		/// <summary>
		/// Gives each Add command a rank; taken in ascending order, plain classes (1000) come
		/// before Card fields (1100), card classes (2000), bridge classes (3000), plain fields
		/// (5000), references (5100), referenced fields (5200), back references (5300) and
		/// expression fields (5400).
		/// </summary>
		int ISchemaElementHandler.GetSyncCommandOrderId(SyncCommand cmd)
		{
			if (cmd.Type == SyncCommandType.Add)
			{
				switch (cmd.SchemaElementId)
				{
					case MetaClassContainerName:
						#region MetaClassContainerName

						{
							if (cmd.SourceNode.SelectSingleNode("Attributes/Attr[Name='IsBridge']") != null)
								return 3000;
							else if (cmd.SourceNode.SelectSingleNode("Attributes/Attr[Name='IsCard']") != null)
								return 2000;
							else
								return 1000;
						}
						#endregion
					case MetaFieldContainerName:
						#region MetaFieldContainerName
						{
							// The field kind is read from the TypeName element text; an expression
							// data source is checked only after the named types.
							string fieldType = cmd.SourceNode.SelectSingleNode("TypeName").InnerText;

							if (fieldType == "Card")
								return 1100;
							else if (fieldType == "Reference")
								return 5100;
							else if (fieldType == "ReferencedField")
								return 5200;
							else if (fieldType == "BackReference")
								return 5300;
							else if (cmd.SourceNode.SelectSingleNode("DataSource[Type='Expression']") != null)
								return 5400;
							else
								return 5000;
						}
						#endregion
				}
			}
			// Update commands and Add commands for other containers all get the highest rank,
			// Int32.MaxValue.
			return Int32.MaxValue;
		}
		#endregion

	}
}
