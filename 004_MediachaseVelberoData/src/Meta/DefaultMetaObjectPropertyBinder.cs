/*
 * Moves meta-object property values between a CustomTableRow and MetaObjectProperty instances,
 * choosing a load or save routine by each field's McDataType. PreLoad fills inner values from row
 * columns and substitutes field defaults for missing values; PreSave writes values back and keeps
 * side tables for links, identifiers, files, multi-value enums and cards in step. PostSave then
 * fixes up primary keys, card parent keys and aggregation elements once the owner row has a key,
 * and Delete removes the dependent rows. InitTableConfig adds the computed columns, sub-configs
 * and file join that produce the extra columns the loaders read, such as the "aggr" sub-row and
 * the "_FileUID", "_FileName" and "_Length" suffixed columns. PreSave records the property it is
 * handling in _currentProperty, which UpdateLinkedField reads.
 */
using System;
using System.Data;
using System.Security.Principal;
using System.Data.SqlClient;
using System.Globalization;
using System.Collections.Generic;
using System.Xml.Serialization;

using Mediachase.Velbero.Data;
using Mediachase.Velbero.Data.Meta;
using Mediachase.Velbero.Data.Meta.Management;
using Mediachase.Velbero.Data.Sql;
using Mediachase.Velbero.Data.Sql.Management;

namespace Mediachase.Velbero.Data.Meta
{
	/// <summary>
	/// Default IMetaObjectPropertyBinder. Its only state is the property most recently passed to
	/// PreSave.
	/// </summary>
	public class DefaultMetaObjectPropertyBinder: IMetaObjectPropertyBinder
	{
		public DefaultMetaObjectPropertyBinder()
		{
		}

		/// <summary>
		/// Assigned only in PreSave and read through CurrentProperty by UpdateLinkedField. It
		/// starts null, so UpdateLinkedField needs a PreSave call first.
		/// </summary>
		private MetaObjectProperty _currentProperty = null;
		
		protected MetaObjectProperty CurrentProperty
		{
			get {return _currentProperty;}
		}
		#region IMetaObjectPropertyHandling Members

		/// <summary>
		/// Properties whose owner is a different meta object, such as card properties, are skipped.
		/// The type is taken from GetMetaType().GetMetaType(), while PreSave and Delete switch on
		/// GetOriginalMetaType().
		/// </summary>
		public void PreLoad(MetaObject metaObject, MetaObjectProperty property, CustomTableRow rowSource)
		{
			if(property.OwnerMetaObject!=metaObject)
				return;

			switch(property.GetMetaType().GetMetaType().McDataType)
			{
				case McDataType.Boolean :
					property.SetInnerValue(DefaultLoad(property.GetMetaType(), rowSource));
					break;
				case McDataType.Currency :
					property.SetInnerValue(DefaultLoad(property.GetMetaType(), rowSource));
					break;
				case McDataType.DateTime :
					property.SetInnerValue(LoadDateTime(property.GetMetaType(), rowSource));
					break;
				case McDataType.Double :
					property.SetInnerValue(DefaultLoad(property.GetMetaType(), rowSource));
					break;
				case McDataType.Guid :
					property.SetInnerValue(DefaultLoad(property.GetMetaType(), rowSource));
					break;
				case McDataType.Integer :
					property.SetInnerValue(DefaultLoad(property.GetMetaType(), rowSource));
					break;
				case McDataType.String :
					property.SetInnerValue(DefaultLoad(property.GetMetaType(), rowSource));
					break;
				case McDataType.File :
					property.SetInnerValue(LoadFile(property.GetMetaType(), rowSource));
					break;
				case McDataType.Enum :
					property.SetInnerValue(LoadEnum(property.GetMetaType(), rowSource));
					break;
				case McDataType.Reference :
					property.SetInnerValue(ReferenceLoad(property.GetMetaType() , rowSource));
					break;
				// BackReference and Complex leave the inner value as it is.
				case McDataType.BackReference :
					break;
				case McDataType.Identifier :
					property.SetInnerValue(LoadIdentifier(property.GetMetaType(), rowSource));
					break;
				case McDataType.Card:
					property.SetInnerValue(LoadCard(property.GetMetaType(), rowSource));
					break;
				// Link is the only case that receives the whole property, because the MetaLink it
				// builds is bound to that property.
				case McDataType.Link :
					property.SetInnerValue(LoadLink(property, rowSource));
					break;
				case McDataType.Aggregation :
					property.SetInnerValue(LoadAggregation(property.GetMetaType(), rowSource));
					break;
				case McDataType.Complex :
					break;
				// Any type not listed here, including ReferencedField, throws
				// NotSupportedException.
				default :
					throw new NotSupportedException();
			}
		}

		public void PostLoad(MetaObject metaObject, MetaObjectProperty property)
		{
			
		}
		/// <summary>
		/// Wraps an Int32 or Guid column value in a PrimaryKeyId. A new row (null PrimaryKeyId), a
		/// null column or any other CLR type yields null, and no default value is applied.
		/// </summary>
		private object ReferenceLoad(MetaField field, CustomTableRow rowSource)
		{
			string columnName = field.DataSource.Columns[0];
			object value = null;
			object dbValue = rowSource[columnName];
			if (rowSource.PrimaryKeyId != null)
			{
				if (dbValue != null)
				{
					if (dbValue is Int32) value = new PrimaryKeyId((int)dbValue);
					else if (dbValue is System.Guid) value = new PrimaryKeyId((System.Guid)dbValue);
				}
			}

			return value;
		}

		/// <summary>
		/// The column holds an integer link id. A non-null id gives a MetaLink bound to it;
		/// otherwise an empty MetaLink is returned, never null.
		/// </summary>
		private object LoadLink(MetaObjectProperty property, CustomTableRow rowSource)
		{
			MetaField field = property.GetMetaType();
			string fieldName = field.DataSource.Columns[0];

			if(rowSource[fieldName] != null)
			{
				return new MetaLink(property, (int)rowSource[fieldName]);
			}
			else
				return new MetaLink(property);
		}

		/// <summary>
		/// The column holds a card meta class name, as written by SaveCard. On a new row, a null
		/// column is replaced by DefaultValue only when DefaultValue is non-empty. On a saved row,
		/// it is replaced only for non-nullable fields. Otherwise the raw column value, possibly
		/// null, is returned.
		/// </summary>
		private object LoadCard(MetaField field, CustomTableRow rowSource)
		{
			string fieldName = field.DataSource.Columns[0];

			if (rowSource.PrimaryKeyId == null) 
			{
				if (rowSource[fieldName] == null && field.DefaultValue != String.Empty)
					return field.DefaultValue; 
			}
			else 
			{
				if (rowSource[fieldName] == null && !field.IsNullable)
					return field.DefaultValue;
			}	

			return rowSource[fieldName];
		}

		/// <summary>
		/// Reads the sub-row joined under "aggr" + field.Name, which InitTableConfig restricts to
		/// the default element. A joined row with a key becomes a loaded element object; otherwise
		/// a fresh element instance is created.
		/// </summary>
		private object LoadAggregation(MetaField field, CustomTableRow rowSource)
		{
			MetaClass elementMetaClass = AggregationUtil.GetElementMetaClass(field);
			string subConfigName = "aggr" + field.Name;
			CustomTableRow ctrSub = rowSource.Extract(subConfigName);

			if (ctrSub.PrimaryKeyId != null)
			{
				return MetaObjectActivator.CreateInstance(elementMetaClass, ctrSub);
			}
			else
				return MetaObjectActivator.CreateInstance(elementMetaClass);
		}

		/// <summary>
		/// A new row receives a freshly created identifier item. A saved row pairs the integer
		/// handle in the column with the text in a companion column; for column "Code" that is
		/// "Code_MetaIdentifier_StringValue". A null handle yields null.
		/// </summary>
		private object LoadIdentifier(MetaField field, CustomTableRow rowSource)
		{
			string columnName = field.DataSource.Columns[0];
			string valueColumnName = string.Format("{0}_MetaIdentifier_StringValue", columnName);

			if (rowSource.PrimaryKeyId == null) 
			{
				return MetaIdentifier.CreateItem(field);
			}	
			else 
			{
				if(rowSource[columnName] != null)
					return new MetaIdentifierValue((int)rowSource[columnName], (string)rowSource[valueColumnName]);
				else
					return null;
			}
		}

		/// <summary>
		/// The column holds a file handle, and the joined companion columns carry the uid, name and
		/// length. Referenced fields are read through the field name instead. A null length becomes
		/// 0. A FileNotExistsException from FileInfo turns into a null result instead of failing
		/// the load.
		/// </summary>
		private object LoadFile(MetaField field, CustomTableRow rowSource)
		{
			string columnName = field.DataSource.Columns[0];
			if (field.IsReferencedField)
				columnName = field.Name;
			if(rowSource[columnName] != null)
			{
				int handle = (int)rowSource[columnName];
				System.Guid uid = (System.Guid)rowSource[columnName + "_FileUID"];
				string name = (string)rowSource[columnName + "_FileName"];
				int size = rowSource[columnName + "_Length"] == null ? 0 : (int)rowSource[columnName + "_Length"];

				try
				{
					FileInfo fileInfo = new FileInfo(handle, uid, name, size);
					return fileInfo;
				}
				catch(FileNotExistsException)
				{
					return null;
				}
			}
			else
				return null;
		}

		/// <summary>
		/// Uses the same default rule as DefaultLoad. A multi-value field stores a Guid key that
		/// groups mcmd_SelectedEnumValueRow records, and the result is the int[] of their Ids. A
		/// single-value field returns the column value unchanged.
		/// </summary>
		private object LoadEnum(MetaField field, CustomTableRow rowSource)
		{
			string columnName = field.DataSource.Columns[0];
			if (field.IsReferencedField)
				columnName = field.Name;

			if (field.Attributes.ContainsKey("MultiValue") && field.Attributes.GetValue<bool>("MultiValue"))
			{
				if (rowSource.PrimaryKeyId == null) 
				{
					if (rowSource[columnName] == null)
						return DefaultValue.Evaluate(field);
				}	
				else 
				{
					if (rowSource[columnName] == null && !field.IsNullable)
						return DefaultValue.Evaluate(field);
				}	
				// With a null key on a saved, nullable row the result is an empty array, not null.
				List<int> handleList = new List<int>();
				if (rowSource[columnName] != null)
				{
					System.Guid key = (System.Guid)rowSource[columnName];
					mcmd_SelectedEnumValueRow[] values = mcmd_SelectedEnumValueRow.List(FilterElement.EqualElement("Key", key));
					foreach (mcmd_SelectedEnumValueRow row in values)
						handleList.Add(row.Id);
				}

				return handleList.ToArray();
			}
			else
			{
				if (rowSource.PrimaryKeyId == null) 
				{
					if (rowSource[columnName] == null)
						return DefaultValue.Evaluate(field);
				}	
				else 
				{
					if (rowSource[columnName] == null && !field.IsNullable)
						return DefaultValue.Evaluate(field);
				}	
				return rowSource[columnName];
			}
		}

		/// <summary>
		/// Expression and referenced fields are read from the column named after the field, which
		/// is the name InitTableConfig gives computed columns. On a new row any null becomes the
		/// evaluated default. On a saved row only non-nullable fields get the default, so a
		/// nullable null stays null.
		/// </summary>
		private object DefaultLoad(MetaField field, CustomTableRow rowSource)
		{
			string columnName = null;
			if (field.DataSource.IsExpression || field.IsReferencedField)
				columnName = field.Name;
			else
				columnName = field.DataSource.Columns[0];
			object value = rowSource[columnName];

			if (rowSource.PrimaryKeyId == null) 
			{
				if (value == null)
					return DefaultValue.Evaluate(field);
			}	
			else 
			{
				if (value == null && !field.IsNullable)
					return DefaultValue.Evaluate(field);
			}

			return value;
		}

		/// <summary>
		/// Applies DefaultLoad's default rule, then converts to the user's local time when the
		/// UseUserTimeZone attribute is true. This reverses SaveDateTime, which stores such values
		/// in universal time. Non-DateTime values, such as null, pass through unconverted.
		/// </summary>
		private object LoadDateTime(MetaField field, CustomTableRow rowSource)
		{
			string columnName = field.DataSource.Columns[0];
			if (field.IsReferencedField)
				columnName = field.Name;

			object value = null;
			if (rowSource.PrimaryKeyId == null) 
			{
				if (rowSource[columnName] == null)
				{
					value = DefaultValue.Evaluate(field);
				} else 
				{
					value = rowSource[columnName];
				}
			}	
			else 
			{
				if (rowSource[columnName] == null && !field.IsNullable)
				{
					value = DefaultValue.Evaluate(field);
				}
				else
				{
					value = rowSource[columnName];
				}
			}
			// The ContainsKey check comes first, so fields without the attribute are never
			// converted.
			if(value is DateTime && field.Attributes.ContainsKey("UseUserTimeZone") && field.Attributes.GetValue<bool>("UseUserTimeZone"))
			{
				return DataContext.Current.CurrentUserTimeZone.ToLocalTime((DateTime)value);
			} else
				return value;
		}

		/// <summary>
		/// Properties owned by another object are skipped before _currentProperty is set.
		/// ReferencedField and BackReference write nothing. Aggregation is handled in PostSave,
		/// because the element needs the owner's primary key.
		/// </summary>
		public void PreSave(MetaObject metaObject, MetaObjectProperty property, CustomTableRow rowSource)
		{
			if(property.OwnerMetaObject!=metaObject)
				return;

			_currentProperty = property;
			
			switch(property.GetMetaType().GetOriginalMetaType().McDataType)
			{
				case McDataType.Boolean :
					DefaultSave(property.GetMetaType(), rowSource, property.Value);
					break;
				case McDataType.Currency :
					DefaultSave(property.GetMetaType(), rowSource, property.Value);
					break;
				case McDataType.DateTime :
					SaveDateTime(property.GetMetaType(), rowSource, property.Value);
					break;
				case McDataType.Double :
					DefaultSave(property.GetMetaType(), rowSource, property.Value);
					break;
				case McDataType.Guid :
					DefaultSave(property.GetMetaType(), rowSource, property.Value);
					break;
				case McDataType.Integer :
					DefaultSave(property.GetMetaType(), rowSource, property.Value);
					break;
				case McDataType.String :
					DefaultSave(property.GetMetaType(), rowSource, property.Value);
					break;
				case McDataType.File :
					SaveFile(property.GetMetaType(), rowSource, property.Value);
					break;
				case McDataType.Enum :
					SaveEnum(property.GetMetaType(), rowSource, property.Value);
					break;
				case McDataType.Reference :
					DefaultSave(property.GetMetaType(), rowSource, property.Value);
					break;
				case McDataType.Identifier :
					try
					{
						// Identifier receives GetInnerValue() rather than Value, so SaveIdentifier
						// can be given a MetaIdentifierValue or a string.
						SaveIdentifier(property.GetMetaType(), rowSource, property.GetInnerValue());
					}
					catch (SqlException ex)
					{
						// This is the case when uniqueness constraint is broken in Identifier property.
						if (ex.Message.Contains("IX_mcmd_MetaIdentifier"))
							throw new MetaIdentifierUniqueConstraintException();
						else  // This is another exception generated during save properties of MetaIdentifier
							throw;
					}
					break;
				case McDataType.ReferencedField :
					break;
				case McDataType.BackReference :
					break;
				case McDataType.Card:
					SaveCard(property.GetMetaType(), rowSource, property.Value);
					break;
				case McDataType.Link :
					SaveLink(property.GetMetaType(), rowSource, property.Value);
					break;
				case McDataType.Aggregation:
					SaveAggregation(property.GetMetaType(), rowSource, property.Value);
					break;
				default :
					throw new NotSupportedException();
			}
		}

		/// <summary>
		/// Expression fields are computed, so nothing is written. UseUserTimeZone values are
		/// converted to universal time, mirroring LoadDateTime.
		/// </summary>
		private void SaveDateTime(MetaField field, CustomTableRow rowSource, object value)
		{
			if (field.DataSource.IsExpression)
				return;

			if(value is DateTime && field.Attributes.ContainsKey("UseUserTimeZone") && field.Attributes.GetValue<bool>("UseUserTimeZone"))
			{
				value = DataContext.Current.CurrentUserTimeZone.ToUniversalTime((DateTime)value);
			}
			string columnName = field.DataSource.Columns[0];
			rowSource[columnName] = value;
		}

		/// <summary>
		/// Lists every object of the named card class whose column named for the owner's primary
		/// key equals primaryKeyId, and deletes each of them.
		/// </summary>
		private void DeleteCard(string metaTypeName, PrimaryKeyId primaryKeyId, string cardMetaTypeName)
		{
			MetaClass mc = DataContext.Current.GetMetaClass(cardMetaTypeName);

			string metaTypePk = MetaClassManager.GetPrimaryKeyName(mc.Name);
			string cardPk = MetaClassManager.GetPrimaryKeyName(metaTypeName);

			MetaObject[] cards = MetaObject.List(
				mc,
				FilterElement.EqualElement(cardPk, primaryKeyId)
				);

			foreach (MetaObject card in cards)
			{
				card.Delete();
			}
		}

		/// <summary>
		/// The value is cast to MetaLink with no type check. An empty link clears the column. A
		/// changed link updates the existing mcmd_MetaLinkRow, or inserts a new one when the column
		/// had no id, and then stores its LinkId. An unchanged, non-empty link leaves the column
		/// untouched.
		/// </summary>
		private void SaveLink(MetaField field, CustomTableRow rowSource, object value)
		{
			string columnName = field.DataSource.Columns[0];
			int? dbLink = (int?)rowSource[columnName];

			// Удаляем ссылку - пользователь присвоил значение null
			// (MetaObject.Save deletes the link item once the row is updated)
			if(((MetaLink)value).IsEmpty)
			{
				rowSource[columnName] = null;
			}
				// Изменяем ссылку
			else if(((IChangeTracking)value).IsChanged)
			{
				mcmd_MetaLinkRow row = null;
				if (dbLink != null)
				{
					row = new mcmd_MetaLinkRow((int)dbLink);
				}
				else
				{
					row = new mcmd_MetaLinkRow();
				}

				row.MetaClassName = ((MetaLink)value).MetaClassName;
				row.MetaObjectId = ((MetaLink)value).MetaObjectId;
				row.Uid = ((MetaLink)value).Uid;
				row.Update();
				rowSource[columnName] = row.LinkId;
			}
		}

		/// <summary>
		/// For each linked field name that exists on the current property's owner and has a
		/// mapping, it copies the mapped source property into the owner. It relies on
		/// CurrentProperty having been set by PreSave.
		/// </summary>
		private void UpdateLinkedField(MetaField link, string srcMetaClass, MetaObject srcMetaObject)
		{
			string destMetaClass = link.Owner.Name;

			MetaObject destMetaObject = CurrentProperty.OwnerMetaObject;

			// Отображаем связанные поля
			foreach (string fieldLink in link.LinkInformation.LinkedFieldList)
			{
				if(destMetaObject.Properties.Contains(fieldLink))
				{
					MetaFieldMapping mapping = 
						(MetaFieldMapping)link.LinkInformation.FindMapping(
						srcMetaClass, destMetaClass, fieldLink);
					
					// Проверка на случай изменения структуры ссылки, если вдруг появится новое 
					// поле в ссылке
					if(mapping != null)
						destMetaObject.Properties[fieldLink].Value = srcMetaObject.Properties[mapping.SrcMetaFieldName];
				}
			}
		}
		/// <summary>
		/// The column holds the card meta class name, and the value must be a string or null.
		/// Clearing the value on a saved row deletes all card objects of the old class. Switching
		/// to another class name deletes the objects of the old class, while keeping the same name
		/// deletes nothing.
		/// </summary>
		private void SaveCard(MetaField field, CustomTableRow rowSource, object value)
		{
			string columnName = field.DataSource.Columns[0];

			if (value == null || (string)value == string.Empty)
			{
				//Если старое значение ссылка на мета объект удалем объект
				if (rowSource[columnName] != null && rowSource.PrimaryKeyId != null)
				{
					string cardMetaTypeName = (string)rowSource[columnName];
					DeleteCard(field.Owner.Name, rowSource.PrimaryKeyId.Value, cardMetaTypeName);
				}
				rowSource[columnName] = null;
			}
			else
			{

				if (rowSource[columnName] != null)
				{
					string cardMetaTypeName = (string)rowSource[columnName];
					if (cardMetaTypeName != (string)value)
						DeleteCard(field.Owner.Name, rowSource.PrimaryKeyId.Value, cardMetaTypeName);
				}
				rowSource[columnName] = value;
			}
		}

		/// <summary>
		/// A MetaIdentifierValue is persisted only when IsChanged, and its Handle is always written
		/// back. A string updates the text of the existing handle in place, or creates a new item
		/// and stores its handle. Any other value type leaves the column untouched.
		/// </summary>
		private void SaveIdentifier(MetaField field, CustomTableRow rowSource, object value)
		{
			string columnName = field.DataSource.Columns[0];
			// A null value or a MetaIdentifierValue without a value clears the column; MetaObject.Save
			// deletes the identifier item once the row is updated.
			if (value == null || (value is MetaIdentifierValue && ((MetaIdentifierValue)value).Value == null)) // Empty MetaIdentifierValue
			{
				rowSource[columnName] = null;
			}
			else if (value is MetaIdentifierValue)
			{
				if (((IChangeTracking)value).IsChanged)
				{
					MetaIdentifier.UpdateItem((MetaIdentifierValue)value);
				}
				rowSource[columnName] = ((MetaIdentifierValue)value).Handle;
			}
			else if (value is string) 
			{
				if(rowSource[columnName] != null)
				{
					MetaIdentifierValue mdiValue = new MetaIdentifierValue((int)rowSource[columnName], (string)value);
					MetaIdentifier.UpdateItem(mdiValue);
				}
				else
					rowSource[columnName] = MetaIdentifier.CreateItem(field, (string)value).Handle;
			}
		}

		/// <summary>
		/// Deletes the file row the column points to whenever the file is removed or replaced. For
		/// example, a stored handle 5 with a new FileInfo of handle 7 deletes row 5 and writes 7.
		/// The same handle 5 deletes nothing. Each deletion runs in its own transaction.
		/// </summary>
		private void SaveFile(MetaField field, CustomTableRow rowSource, object value)
		{
			string columnName = field.DataSource.Columns[0];
			object dbHandle = rowSource[columnName];
			if(value == null)
			{
				if(dbHandle != null)
				{
					int handle = (int)rowSource[columnName];
					using (SqlTransactionScope scope = SqlContext.Current.BeginTransaction())
					{
						mcmd_MetaFileRow row = new mcmd_MetaFileRow(handle);
						row.Delete();
						scope.Commit();
					}
				}

				rowSource[columnName] = null;
			}
			else
			{
				if(dbHandle != null)
				{
					int handle = (int)rowSource[columnName];
					if (((FileInfo)value).Handle != handle || ((FileInfo)value).Handle == null)
					{
						using (SqlTransactionScope scope = SqlContext.Current.BeginTransaction())
						{
							mcmd_MetaFileRow row = new mcmd_MetaFileRow(handle);
							row.Delete();
							scope.Commit();
						}
					}
				}
				rowSource[columnName] = ((FileInfo)value).Handle;
			}
		}

		/// <summary>
		/// Names are resolved to handles with a case-insensitive match, so "open" selects an item
		/// named "Open". A string becomes an int, and a string[] becomes an int[]. An unknown name
		/// throws InvalidEnumValueException before anything is written. After this step, a
		/// multi-value field expects null or an int[].
		/// </summary>
		private void SaveEnum(MetaField field, CustomTableRow rowSource, object value)
		{
			string columnName = field.DataSource.Columns[0];
			if (value is string)
			{
				foreach (MetaEnumItem item in MetaEnum.GetItems(field.GetMetaType()))
				{
					MetaEnumItem mei = (MetaEnumItem)item;
					if ( String.Compare(mei.Name, (string)value, true)==0 )
					{
						value = mei.Handle;
						break;
					}
				}
				if (value is string)
					throw new InvalidEnumValueException(field.GetMetaType(), (string)value);
			}
			else if (value is string[])
			{
				List<int> values = new List<int>();
				foreach (string val in (string[])value)
				{
					bool foundIt = false;
					foreach (MetaEnumItem item in MetaEnum.GetItems(field.GetMetaType()))
					{
						MetaEnumItem mei = (MetaEnumItem)item;
						if ( String.Compare(mei.Name, val, true)==0 )
						{
							values.Add(mei.Handle);
							foundIt = true;
							break;
						}
					}
					if (!foundIt)
						throw new InvalidEnumValueException(field.GetMetaType(), val);
				}
				value = values.ToArray();
			}

			if (field.Attributes.ContainsKey("MultiValue") && field.Attributes.GetValue<bool>("MultiValue"))
			{
				// A null or empty selection deletes every row under the stored key and clears the
				// column.
				if (value == null || ((int[])value).Length == 0)
				{
					if (rowSource[columnName] != null)
					{
						System.Guid key = (System.Guid)rowSource[columnName];

						using (SqlTransactionScope scope = SqlContext.Current.BeginTransaction())
						{
							mcmd_SelectedEnumValueRow[] values = mcmd_SelectedEnumValueRow.List(FilterElement.EqualElement("Key", key));
							foreach (mcmd_SelectedEnumValueRow val in values)
							{
								val.Delete();
							}
							scope.Commit();
						}
					}
					rowSource[columnName] = null;
				}
				else
				{
					// The first non-empty save generates the group key and writes it to the
					// column. Later saves reuse the stored key.
					System.Guid key;
					if (rowSource[columnName] == null)
					{
						key = System.Guid.NewGuid();
						rowSource[columnName] = key;
					}
					else
						key = (System.Guid)rowSource[columnName];

					// Diffs the requested ids against the stored rows inside one transaction. For
					// example, stored {1,2} and requested {2,3} inserts 3, keeps 2 and deletes 1.
					using (SqlTransactionScope scope = SqlContext.Current.BeginTransaction())
					{
						List<mcmd_SelectedEnumValueRow> dbValues = new List<mcmd_SelectedEnumValueRow>(
							mcmd_SelectedEnumValueRow.List(FilterElement.EqualElement("Key", key))
							);

						foreach (int val in (int[])value)
						{
							bool valueExists = false;
							foreach (mcmd_SelectedEnumValueRow dbValue in dbValues)
							{
								if (dbValue.Id == val)
								{
									valueExists = true;
									// The loop breaks immediately after Remove, so the list is
									// never enumerated after being modified. Rows still left in
									// dbValues afterwards are the ones to delete.
									dbValues.Remove(dbValue);
									break;
								}
							}

							if (!valueExists)
							{
								mcmd_SelectedEnumValueRow value4Save = new mcmd_SelectedEnumValueRow();
								value4Save.Key = key;
								value4Save.TypeName = field.TypeName;
								value4Save.Id = val;
								value4Save.Update();
							}
						}

						foreach (mcmd_SelectedEnumValueRow dbValue in dbValues)
						{
							dbValue.Delete();
						}

						scope.Commit();
					}
				}
			}
			else
			{
				// A single-value field stores the handle, or whatever value was passed, directly
				// in the column.
				rowSource[columnName] = value;
			}
		}

		private void SaveAggregation(MetaField field, CustomTableRow rowSource, object value)
		{
			// ничего не делаем. все сделает PostSave
		}

		/// <summary>
		/// Also used for Reference fields, so a PrimaryKeyId value is written to the column as is.
		/// </summary>
		private void DefaultSave(MetaField field, CustomTableRow rowSource, object value)
		{
			if (field.DataSource.IsExpression)
				return;

			string columnName = field.DataSource.Columns[0];
			rowSource[columnName] = value;
		}

		/// <summary>
		/// Aggregation elements are deleted before the ownership check, and the owner key is cast
		/// to int. Expression fields own no storage. A single-value enum needs no cleanup, and this
		/// method opens no transaction of its own.
		/// </summary>
		public void Delete(MetaObject metaObject, MetaObjectProperty property, CustomTableRow rowSource)
		{
			if (property.GetMetaType().GetMetaType().McDataType == McDataType.Aggregation)
			{
				AggregationUtil.DeleteAllElements(property.GetMetaType(), (int)metaObject.PrimaryKeyId.Value);
			}

			if(property.OwnerMetaObject!=metaObject)
				return;

			MetaField field = property.GetMetaType();
			if (field.DataSource.IsExpression)
				return;

			string columnName = field.DataSource.Columns[0];
			switch(property.GetMetaType().GetOriginalMetaType().McDataType)
			{
				case McDataType.Identifier :
					if(rowSource[columnName] != null)
					{
						MetaIdentifier.DeleteItem((int)rowSource[columnName]);
					}
					break;
				case McDataType.File :
					if(rowSource[columnName] != null)
					{
						int handle = (int)rowSource[columnName];
						mcmd_MetaFileRow fileRow = new mcmd_MetaFileRow(handle);
						fileRow.Delete();
					}
					break;
				case McDataType.Enum :
					if(rowSource[columnName] != null)
					{
						if (field.Attributes.ContainsKey("MultiValue") && field.Attributes.GetValue<bool>("MultiValue"))
						{
							System.Guid key = (System.Guid)rowSource[columnName];
							mcmd_SelectedEnumValueRow[] values = mcmd_SelectedEnumValueRow.List(FilterElement.EqualElement("Key", key));
							foreach (mcmd_SelectedEnumValueRow val in values)
							{
								val.Delete();
							}
						}
					}
					break;
				// Card objects are found through the class name stored in the column and filtered
				// by the owner's primary key, as DeleteCard does.
				case McDataType.Card :
					if(rowSource[columnName] != null)
					{
						MetaClass elementMetaClass = DataContext.Current.GetMetaClass((string)rowSource[columnName]);
						string elementPK = MetaClassManager.GetPrimaryKeyName(field.Owner.Name);
						MetaObject[] rows = 
							MetaObject.List(
							elementMetaClass, 
							FilterElement.EqualElement(elementPK, rowSource.PrimaryKeyId)
							);

						foreach (MetaObject r in rows)
						{
							r.Delete();
						}
						break;
					}
					break;
			}
		}

		/// <summary>
		/// A non-empty Expression becomes a computed column named after the field, which
		/// DefaultLoad reads for expression fields.
		/// </summary>
		public void InitTableConfig(TableConfig config, MetaField field)
		{
			if(config==null) throw new ArgumentNullException("config");
			if(field==null) throw new ArgumentNullException("field");

			if (field.Expression != string.Empty)
			{
				config.ComputedColumns.Add(new ComputedColumn(field.Name, field.Expression));
			}

			// Init the extended card-fileds support...
			if (field.GetOriginalMetaType().McDataType == McDataType.Card)
			{
				// Adds one "card" + class name sub-config per card class of the owner. Each joins
				// the owner's primary table to the card table on the owner's primary key column
				// name, used on both sides.
				MetaClass[] mcArr = field.Owner.GetCards();
				for (int i=0; i<mcArr.Length; i++)
				{
					MetaClass mc = mcArr[i];

					string confName = "card" + mc.Name;
					string tableName = mc.DataSource.PrimaryTable;
					string columnName = SqlContext.Current.GetTable(field.Owner.DataSource.PrimaryTable).PrimaryKey.Name;
					Relationship relationship = new Relationship(field.Owner.DataSource.PrimaryTable, String.Empty, columnName,
						mc.DataSource.PrimaryTable, String.Empty, columnName, true);

					SubTableConfig sCfg = new SubTableConfig(confName, mc.GetTableConfig() , relationship);
					config.SubConfigs.Add(sCfg);
				}
			}

			// Joins the owner key to the element's "<Owner>Id" column under "aggr" + field.Name,
			// which is the name LoadAggregation extracts.
			if (field.GetOriginalMetaType().McDataType == McDataType.Aggregation)
			{
				string confName = "aggr" + field.Name;

				MetaClass mc = AggregationUtil.GetElementMetaClass(field);
				MetaField idField = mc.Fields[field.Owner.Name + "Id"];


				Relationship relationship = new Relationship(field.Owner.DataSource.PrimaryTable, String.Empty, SqlContext.Current.GetTable(
					field.Owner.DataSource.PrimaryTable).PrimaryKey.Name,
					idField.DataSource.Table, String.Empty, idField.DataSource.Columns[0], false);

				SubTableConfig sCfg = new SubTableConfig(confName, mc.GetTableConfig(), relationship);
				// string.Format turns this into "AND [{0}].[<IsDefault field>] = 1", leaving a
				// [{0}] placeholder in the result. The condition limits the join to the default
				// element.
				sCfg.AdditionalJoinCondition = string.Format(CultureInfo.InvariantCulture, "AND {0}.[{1}] = 1", "[{0}]", AggregationUtil.GetIsDefaultElementFieldName(field.Owner));
				config.SubConfigs.Add(sCfg);
			}

			// Joins mcmd_MetaFile on FileId, adding uid, name and length columns prefixed with the
			// field name.
			if (field.GetOriginalMetaType().McDataType == McDataType.File)
			{
				Relationship relationship = new Relationship("mcmd_MetaFile", String.Empty, "FileId", 
					field.Owner.DataSource.PrimaryTable, String.Empty, field.DataSource.Columns[0], false);

				JoinedTable joinedTable = new JoinedTable(relationship, new JoinedColumn[]{} );
				joinedTable.Columns.Add(new JoinedColumn("FileUID", field.Name + "_FileUID"));
				joinedTable.Columns.Add(new JoinedColumn("FileName", field.Name + "_FileName"));
				joinedTable.Columns.Add(new JoinedColumn("Length", field.Name + "_Length"));
				config.Joined.Add(joinedTable);
			}
		}
		#endregion

		/// <summary>
		/// Own, non-aggregation primary-key fields receive the key just assigned to the row. A
		/// property owned by a card object gets the owner's key written into the card's key
		/// property, and the card is then saved.
		/// </summary>
		public void PostSave(MetaObject metaObject, MetaObjectProperty property)
		{
			MetaField field = property.GetMetaType();

			if (property.OwnerMetaObject == metaObject && field.GetMetaType().McDataType != McDataType.Aggregation)
			{
				if (field.DataSource.InPrimaryKey)
				{
					property.SetInnerValue(metaObject.PrimaryKeyId.Value);
				}
			}
			else
			{
				// выставляем ссылку на родителя для Card
				if (property.OwnerMetaObject != metaObject && property.OwnerMetaObject.GetMetaType().IsCard)
				{
					string pkName = MetaClassManager.GetPrimaryKeyName(metaObject.GetMetaType().Name);
					MetaObject md = property.OwnerMetaObject;
					md.Properties[pkName].SetInnerValue(metaObject.PrimaryKeyId);
					md.Save();
				}
				// Сохраняем Aggregation
				else if (field.GetMetaType().McDataType == McDataType.Aggregation)
				{
					MetaObject item = (MetaObject)property.Value;
					// The element to keep as default is passed by key, or -1 when there is no item
					// or it is unsaved. For example, an item with key 42 passes 42, and a null
					// item passes -1. The reset runs before the item is marked as default below.
					AggregationUtil.ResetAllDefaultElement(property.GetMetaType(), (int)metaObject.PrimaryKeyId.Value, item != null ? item.PrimaryKeyId.HasValue ? (int)item.PrimaryKeyId.Value : -1 : -1);

					if (property.Value != null)
					{
						string parentKeyName = AggregationUtil.GetContainerReferenceIdFieldName(metaObject.GetMetaType());
						string isDefaultKeyName = AggregationUtil.GetIsDefaultElementFieldName(metaObject.GetMetaType());

						// The parent id is set through SetInnerValue and the default flag through
						// Value before the element is saved.
						item.Properties[isDefaultKeyName].Value = true;
						item.Properties[parentKeyName].SetInnerValue(metaObject.PrimaryKeyId.Value);
						item.Save();
					}
				}
			}
		}
	}
}
