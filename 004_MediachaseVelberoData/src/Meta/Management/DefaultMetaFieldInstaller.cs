/*
 * Turns a meta field definition into physical storage and validation rules. AssignDataSource
 * builds a SQL column for the field's original data type and places it in the owner's primary
 * table. If the estimated row size would reach the limit, it uses an existing or new numbered
 * extension table instead. It then adds keys or constraints and regenerates the owner's load
 * procedure, all inside one transaction. AssignValidators attaches to the owner class a validator
 * keyed by the field name, and RemoveValidators removes validators by that same key.
 * RemoveDataSource reverses the storage side: it drops relations, deletes dependent rows in shared
 * tables, and drops the column and any extension table left with only its key.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using Mediachase.Velbero.Data.Sql;
using Mediachase.Velbero.Data.Sql.Management;
using Mediachase.Velbero.Data.Meta.Management;

namespace Mediachase.Velbero.Data.Meta.Management
{
	public class DefaultMetaFieldInstaller : IMetaFieldInstaller
	{
		#region Calculate methods

		/// <summary>
		/// Estimates the bytes a column adds to a row. Numeric, date, bit and GUID types have fixed
		/// sizes, and NText, Text and Image count as 16. Binary and single-byte character types use
		/// the declared length, while NChar and NVarChar use twice the length, so an NVarChar of 50
		/// counts as 100. Any other SqlDbType throws NotSupportedException, which aborts the
		/// caller's size check.
		/// </summary>
		private static int CalculateColumnLength(Column column)
		{
			switch (column.SqlDbType)
			{
				case SqlDbType.BigInt:
					return 8;
				case SqlDbType.Binary:
					return column.Length;
				case SqlDbType.Bit:
					return 1;
				case SqlDbType.Char:
					return column.Length;
				case SqlDbType.DateTime:
					return 8;
				case SqlDbType.Decimal:
					return 9;
				case SqlDbType.Float:
					return 8;
				case SqlDbType.Image:
					return 16;
				case SqlDbType.Int:
					return 4;
				case SqlDbType.Money:
					return 8;
				case SqlDbType.NChar:
					return 2 * column.Length;
				case SqlDbType.NText:
					return 16;
				case SqlDbType.NVarChar:
					return 2 * column.Length;
				case SqlDbType.Real:
					return 4;
				case SqlDbType.SmallDateTime:
					return 4;
				case SqlDbType.SmallInt:
					return 2;
				case SqlDbType.SmallMoney:
					return 4;
				case SqlDbType.Text:
					return 16;
				case SqlDbType.Timestamp:
					return 8;
				case SqlDbType.TinyInt:
					return 1;
				case SqlDbType.UniqueIdentifier:
					return 16;
				case SqlDbType.VarBinary:
					return column.Length;
				case SqlDbType.VarChar:
					return column.Length;
				default:
					{
						throw new NotSupportedException(String.Format("The method doesn't support SqlDbType '{0}'.", column.SqlDbType));
					}
			}
		}

		/// <summary>
		/// Sums the estimates of every column already in the table; one column of an unsupported
		/// type makes the whole sum throw.
		/// </summary>
		private static int CalculateTableRowLength(Table table)
		{
			int result = 0;
			foreach (Column column in table.Columns)
			{
				result += CalculateColumnLength(column);
			}
			return result;
		}
		#endregion

		/// <summary>
		/// A column fits only if the table's current estimate plus the new column stays strictly
		/// below 8094. For example, a table holding an Int key (4) and an NVarChar(50) (100) totals
		/// 104. Adding an NVarChar(4000) (8000) gives 8104, so the column is refused and must go to
		/// an extension table.
		/// </summary>
		private static bool CanAddColumn(Table table, Column column)
		{
			int size = CalculateTableRowLength(table);
			size += CalculateColumnLength(column);

			return size < 8094;
		}

		#region IMetaFieldInstaller Members

		/// <summary>
		/// Only fields with an empty expression get storage. The chosen table name and column name
		/// are recorded on the field's data source, which is where RemoveDataSource later looks for
		/// them.
		/// </summary>
		public void AssignDataSource(MetaField field)
		{
			using (TransactionScope tran = DataContext.Current.BeginTransaction())
			{
				if (field.Expression == String.Empty)
				{
					#region Table updating
					string tableSourceName = field.Owner.DataSource.PrimaryTable;
					string columnSourceName = field.Name;

					// The owner's extension tables are loaded up front so they can be tried in
					// their listed order.
					Table tableSource = SqlContext.Current.GetTable(tableSourceName);
					List<Table> exTables = new List<Table>();
					foreach (string exTableName in field.Owner.DataSource.ExtendedTables)
					{
						exTables.Add(SqlContext.Current.GetTable(exTableName));
					}

					// Null means the type needs no column of its own: referenced, back-referenced
					// and aggregation fields, or a type with no case. The helpers already set the
					// data source where needed, so no table is touched.
					Column newColumn = CreateSqlColumn(field, columnSourceName);
					if (newColumn != null)
					{
						if (!CanAddColumn(tableSource, newColumn))
						{
							Table exTable = null;
							// The first listed extension table with room wins; a new one is
							// created only when none fits.
							foreach (Table exTablesItem in exTables)
							{
								if (CanAddColumn(exTablesItem, newColumn))
								{
									exTable = exTablesItem;
									break;
								}
							}

							if (exTable == null)
							{
								exTable = CreateNewExtendedTable(field, tableSource, exTables);
							}

							// The relation or constraint is created after the column exists, since
							// it refers to the column by name.
							exTable.AddColumn(newColumn);
							CreateSqlRelation(field, exTable, newColumn);
							field.DataSource.Table = exTable.Name;
							field.DataSource.Columns.Add(columnSourceName);
						}
						else
						{
							tableSource.AddColumn(newColumn);
							CreateSqlRelation(field, tableSource, newColumn);
							field.DataSource.Table = tableSource.Name;
							field.DataSource.Columns.Add(columnSourceName);
						}
					}
					#endregion
				}
				else
				{
					// It is a virtual field, it has the expression and do not have the table source
					field.DataSource.Type = MetaFieldDataSourceType.Expression;
					// Marking the field read-only keeps writes away from a field that has no
					// column behind it.
					field.ReadOnly = true;
				}

				// Updating MetaClasses spLoad
				Database.ExecuteTableSPCreateScript(field.Owner.GetTableConfig());
				// When the owner class is a card, its card owner's cached table config is reset
				// and that owner's procedure is regenerated as well.
				if (field.Owner.IsCard)
				{
					field.Owner.CardOwner.ResetTableConfig();
					Database.ExecuteTableSPCreateScript(field.Owner.CardOwner.GetTableConfig());
				}
				// Commit is reached only after the column, relation, data source and procedures
				// have all been handled without an exception.
				tran.Commit();
			}
		}

		/// <summary>
		/// Maps the field's original meta type to a column definition. Scalar types take
		/// nullability and default from the field. File, Identifier, Reference, Link and Card
		/// columns are always nullable with an empty default, whatever the field says.
		/// </summary>
		private Column CreateSqlColumn(MetaField field, string newColumnName)
		{
			Column column = null;
			switch (field.GetOriginalMetaType().McDataType)
			{
				case McDataType.Boolean:
					column = new Column(newColumnName, SqlDbType.Bit,
										field.IsNullable,
										1,
										field.DefaultValue,
										false, false, 0, 0);
					break;
				case McDataType.Currency:
					column = new Column(newColumnName, SqlDbType.Money,
										field.IsNullable,
										8,
										field.DefaultValue,
										false, false, 19, 4);
					break;
				case McDataType.DateTime:
					column = Column.CreateDateTime(newColumnName,
												field.IsNullable,
												field.DefaultValue);
					break;
				case McDataType.Double:
					column = new Column(newColumnName, SqlDbType.Float,
										field.IsNullable,
										8,
										field.DefaultValue,
										false, false, 53, 0);
					break;
				case McDataType.Guid:
					column = new Column(newColumnName, SqlDbType.UniqueIdentifier,
										field.IsNullable,
										16,
										field.DefaultValue,
										false, false, 0, 0);
					break;
				case McDataType.Integer:
					column = Column.CreateInt(newColumnName,
												field.IsNullable,
												field.DefaultValue);
					break;
				case McDataType.String:
					column = CreateStringColumn(field, newColumnName);
					break;
				case McDataType.File:
					column = Column.CreateInt(newColumnName,
												true,
												String.Empty);
					break;
				case McDataType.Enum:
					column = CreateEnumColumn(field, newColumnName);
					break;
				case McDataType.Reference:
					column = CreateReferenceColumn(field, newColumnName);
					break;
				case McDataType.ReferencedField:
					column = CreateReferencedFieldColumn(field);
					break;
				case McDataType.BackReference:
					column = CreateBackReferenceColumn(field);
					break;
				case McDataType.Card:
					column = CreateCardColumn(field, newColumnName);
					break;
				case McDataType.Identifier:
					column = Column.CreateInt(newColumnName,
												true,
												String.Empty);
					break;
				case McDataType.Link:
					column = CreateLinkColumn(field, newColumnName);
					break;
				case McDataType.Aggregation:
					// Aggregation fields have no storage, so the data source type is cleared and
					// null is returned.
					field.DataSource.Type = MetaFieldDataSourceType.NotSet;
					break;
			}
			return column;
		}

		/// <summary>
		/// Card fields use a nullable NVarChar(50), which the size check counts as 100 bytes.
		/// </summary>
		private Column CreateCardColumn(MetaField field, string newColumnName)
		{
			Column column = new Column(newColumnName, SqlDbType.NVarChar,
										true,
										50,
										String.Empty,
										false, false, 0, 0);
			return column;
		}

		/// <summary>
		/// Reuses the storage of the field named by the MetaClassName and MetaFieldName attributes
		/// by copying that field's table and columns into this field's data source. The field
		/// becomes read-only, and null is returned so no column is created.
		/// </summary>
		private Column CreateBackReferenceColumn(MetaField field)
		{
			string className = (string)field.Attributes["MetaClassName"];
			string fieldName = (string)field.Attributes["MetaFieldName"];

			field.DataSource.Type = MetaFieldDataSourceType.BackReference;
			field.ReadOnly = true;

			MetaClass referendedClass = DataContext.Current.GetMetaClass(className);
			MetaField referencedField = referendedClass.Fields[fieldName];

			field.DataSource.Table = referencedField.DataSource.Table;
			foreach (string columnName in referencedField.DataSource.Columns)
			{
				field.DataSource.Columns.Add(columnName);
			}

			return null;
		}

		/// <summary>
		/// Same copy as CreateBackReferenceColumn, but the data source type becomes Reference.
		/// </summary>
		private Column CreateReferencedFieldColumn(MetaField field)
		{
			string className = (string)field.Attributes["MetaClassName"];
			string fieldName = (string)field.Attributes["MetaFieldName"];

			field.DataSource.Type = MetaFieldDataSourceType.Reference;
			field.ReadOnly = true;

			MetaClass referendedClass = DataContext.Current.GetMetaClass(className);
			MetaField referencedField = referendedClass.Fields[fieldName];

			field.DataSource.Table = referencedField.DataSource.Table;
			foreach (string columnName in referencedField.DataSource.Columns)
			{
				field.DataSource.Columns.Add(columnName);
			}

			return null;
		}

		/// <summary>
		/// The foreign key column's type follows the referenced class's primary key: Integer gives
		/// a nullable int and Guid a nullable uniqueidentifier. Any other key type yields null, and
		/// the field gets no column.
		/// </summary>
		private Column CreateReferenceColumn(MetaField reference, string newColumnName)
		{
			Column column = null;
			switch (reference.ReferenceToMetaClass.PrimaryKeyType)
			{
				case PrimaryKeyId.ValueType.Integer:
					{
						column = Column.CreateInt(newColumnName,
													true,
													String.Empty);
						break;
					}
				case PrimaryKeyId.ValueType.Guid:
					{
						column = Column.CreateUniqueIdentifier(newColumnName,
																true,
																String.Empty);
						break;
					}
			}
			return column;
		}

		/// <summary>
		/// Multi-value enums get a uniqueidentifier column defaulted by the SQL expression NewId(),
		/// so each row gets its own key. When the field is removed, rows of mcmd_SelectedEnumValue
		/// whose Key matches that value are deleted. Single-value enums are a plain int column.
		/// </summary>
		private Column CreateEnumColumn(MetaField field, string newColumnName)
		{
			Column column = null;

			if (field.Attributes.ContainsKey("MultiValue") && field.Attributes.GetValue<bool>("MultiValue"))
			{
				column = new Column(newColumnName, SqlDbType.UniqueIdentifier,
										field.IsNullable,
										16,
										"NewId()",
										false, false, 0, 0);

				if (!field.IsNullable)
				{ }
			}
			else
			{
				column = Column.CreateInt(newColumnName,
											  field.IsNullable,
											  field.DefaultValue);
			}
			return column;
		}

		/// <summary>
		/// Only the presence of LongText matters, not its value: it selects NText. Otherwise the
		/// length is MaxLength or 50, the same default AssignValidators applies.
		/// </summary>
		private Column CreateStringColumn(MetaField field, string newColumnName)
		{
			Column column = null;
			if (field.Attributes.ContainsKey("LongText"))
			{
				column = new Column(newColumnName, SqlDbType.NText,
										field.IsNullable,
										16,
										field.DefaultValue,
										false, false, 0, 0);
			}
			else
			{
				int maxLength = 50;
				if (field.Attributes.ContainsKey("MaxLength"))
					maxLength = field.Attributes.GetValue<int>("MaxLength");

				column = new Column(newColumnName, SqlDbType.NVarChar,
										field.IsNullable,
										maxLength,
										field.DefaultValue,
										false, false, 0, 0);
			}
			return column;
		}

		/// <summary>
		/// Link fields are read-only and stored as a nullable int that CreateSqlRelation ties to
		/// mcmd_MetaLink.
		/// </summary>
		private Column CreateLinkColumn(MetaField field, string newColumnName)
		{
			field.ReadOnly = true;

			Column column = Column.CreateInt(newColumnName,
											true,
											String.Empty);
			return column;
		}

		/// <summary>
		/// Adds what the new column needs once it exists; srcTable is wherever AssignDataSource
		/// placed it, primary or extension. Types without a case get nothing.
		/// </summary>
		private void CreateSqlRelation(MetaField field, Table srcTable, Column newColumn)
		{
			switch (field.GetOriginalMetaType().McDataType)
			{
				case McDataType.Reference:
					MetaClass refMetaClass = DataContext.Current.GetMetaClass((string)field.Attributes["MetaClassName"]);
					Table dstTable = SqlContext.Current.GetTable(refMetaClass.DataSource.PrimaryTable);

					// Determine whether to set Cascade Delete For Card TAB reference or 
					// link column.

					bool isCascadeDelete =
						field.Owner.Attributes.ContainsKey("IsCard") ||
						field.Attributes.GetValue<bool>("CascadeDelete", false);

					// The first table passed is the referenced one, and srcTable holds the foreign
					// key column. An IsCard key on the owner turns cascade delete on whatever its
					// value; otherwise the CascadeDelete attribute decides, defaulting to false.
					SqlContext.Current.Database.CreateRelation(dstTable, srcTable, newColumn.Name, isCascadeDelete);
					break;
				case McDataType.String:
					if (field.Attributes.ContainsKey("IsUnique") && field.Attributes.GetValue<bool>("IsUnique"))
					{
						srcTable.AddUniqueConstraint(newColumn.Name);
					}
					break;
				case McDataType.Identifier:
					// Identifier values point at rows of mcmd_MetaIdentifier. The presence of a
					// ReadOnly key, not its value, makes the field read-only.
					Table identTable = SqlContext.Current.GetTable("mcmd_MetaIdentifier");
					SqlContext.Current.Database.CreateRelation(identTable, srcTable, newColumn.Name, false);

					if (field.Attributes.ContainsKey("ReadOnly"))
						field.ReadOnly = true;

					break;
				case McDataType.File:
					break;
				case McDataType.Link:
					// Links are tied to mcmd_MetaLink the same way, without cascade delete.
					Table linkTable = SqlContext.Current.GetTable("mcmd_MetaLink");
					SqlContext.Current.Database.CreateRelation(linkTable, srcTable, newColumn.Name, false);

					if (field.Attributes.ContainsKey("ReadOnly"))
						field.ReadOnly = true;

					break;
			}
		}

		/// <summary>
		/// Picks the first name of the form {primary}_Ex{n}, counting n from 0, that is not already
		/// in the owner's ExtendedTables list. With _Ex0 and _Ex1 listed, _Ex2 is chosen; with only
		/// _Ex1 listed, _Ex0 is reused. The new table holds just a primary key named by
		/// MetaClassManager.GetPrimaryKeyName and typed like the primary table's key, related to
		/// the primary table on that key. The name is registered on the owner and the table is
		/// appended to the caller's list.
		/// </summary>
		private Table CreateNewExtendedTable(MetaField field, Table primaryTable, List<Table> exTables)
		{
			Table exTable = null;
			string tableSourceName;
			string pkName = MetaClassManager.GetPrimaryKeyName(field.Owner.Name);
			bool tableExist = false;
			int counter = -1;
			do
			{
				tableExist = false;
				counter++;
				tableSourceName = String.Format("{0}_Ex{1}", field.Owner.DataSource.PrimaryTable, counter);
				foreach (string exTable1 in field.Owner.DataSource.ExtendedTables)
				{
					if (String.Compare(tableSourceName, exTable1) == 0)
					{
						tableExist = true;
						break;

					}
				}
			} while (tableExist);

			exTable = SqlContext.Current.Database.CreateTable(tableSourceName,
					Column.CreatePrimaryKey(pkName,
					primaryTable.PrimaryKey.SqlDbType,
					false));

			SqlContext.Current.Database.CreateRelation(primaryTable, exTable, pkName);

			field.Owner.DataSource.ExtendedTables.Add(tableSourceName);
			exTables.Add(exTable);

			return exTable;
		}

		/// <summary>
		/// Adds at most one validator per call, chosen by the field's original meta type. Each
		/// validator carries FieldName, which RemoveValidators matches on, and AllowNull as "True"
		/// or "False". Optional attributes are passed as strings only when present.
		/// ReferencedField, Link, Aggregation and types without a case get no validator.
		/// </summary>
		public void AssignValidators(MetaField field)
		{
			MetaClass owner = field.Owner;

			switch (field.GetOriginalMetaType().McDataType)
			{
				case McDataType.Boolean:
					{
						Validator boolVal = new Validator(typeof(BooleanFieldValidator));
						boolVal.Params.Add("FieldName", field.Name);
						boolVal.Params.Add("AllowNull", field.IsNullable.ToString());
						owner.Validators.Add(boolVal);
						break;
					}
				case McDataType.Currency:
					{
						Validator curVal = new Validator(typeof(CurrencyFieldValidator));
						curVal.Params.Add("FieldName", field.Name);
						curVal.Params.Add("AllowNull", field.IsNullable.ToString());
						owner.Validators.Add(curVal);
						break;
					}
				case McDataType.DateTime:
					{
						Validator dateVal = new Validator(typeof(DateTimeFieldValidator));
						dateVal.Params.Add("FieldName", field.Name);
						dateVal.Params.Add("AllowNull", field.IsNullable.ToString());
						if (field.Attributes.ContainsKey("MaxValue"))
							dateVal.Params.Add("MaxValue", field.Attributes["MaxValue"].ToString());
						if (field.Attributes.ContainsKey("MinValue"))
							dateVal.Params.Add("MinValue", field.Attributes["MinValue"].ToString());
						owner.Validators.Add(dateVal);
						break;
					}
				case McDataType.Double:
					{
						Validator doubleVal = new Validator(typeof(DoubleFieldValidator));
						doubleVal.Params.Add("FieldName", field.Name);
						doubleVal.Params.Add("AllowNull", field.IsNullable.ToString());
						if (field.Attributes.ContainsKey("MaxValue"))
							doubleVal.Params.Add("MaxValue", field.Attributes["MaxValue"].ToString());
						if (field.Attributes.ContainsKey("MinValue"))
							doubleVal.Params.Add("MinValue", field.Attributes["MinValue"].ToString());
						owner.Validators.Add(doubleVal);
						break;
					}
				case McDataType.Guid:
					{
						Validator guidVal = new Validator(typeof(GuidFieldValidator));
						guidVal.Params.Add("FieldName", field.Name);
						guidVal.Params.Add("AllowNull", field.IsNullable.ToString());
						owner.Validators.Add(guidVal);
						break;
					}
				case McDataType.Integer:
					{
						Validator intVal = new Validator(typeof(IntegerFieldValidator));
						intVal.Params.Add("FieldName", field.Name);
						intVal.Params.Add("AllowNull", field.IsNullable.ToString());
						if (field.Attributes.ContainsKey("MaxValue"))
							intVal.Params.Add("MaxValue", field.Attributes["MaxValue"].ToString());
						if (field.Attributes.ContainsKey("MinValue"))
							intVal.Params.Add("MinValue", field.Attributes["MinValue"].ToString());
						owner.Validators.Add(intVal);
						break;
					}
				case McDataType.String:
					{
						Validator stringVal = new Validator(typeof(StringFieldValidator));
						stringVal.Params.Add("FieldName", field.Name);
						stringVal.Params.Add("AllowNull", field.IsNullable.ToString());
						// Mirrors CreateStringColumn: with neither MaxLength nor LongText, the
						// 50-character column default applies, and LongText alone leaves the
						// length unchecked.
						if (field.Attributes.ContainsKey("MaxLength"))
						{
							stringVal.Params.Add("MaxLength", field.Attributes["MaxLength"].ToString());
						}
						else if (!field.Attributes.ContainsKey("LongText"))
						{
							stringVal.Params.Add("MaxLength", 50.ToString());
						}
						if (field.Attributes.ContainsKey("RegexPattern"))
							stringVal.Params.Add("RegexPattern", field.Attributes["RegexPattern"].ToString());
						owner.Validators.Add(stringVal);
						break;
					}
				case McDataType.File:
					{
						Validator fileVal = new Validator(typeof(FileFieldValidator));
						fileVal.Params.Add("FieldName", field.Name);
						fileVal.Params.Add("AllowNull", field.IsNullable.ToString());
						// The file name pattern is passed under a different parameter name,
						// ValidationExpression.
						if (field.Attributes.ContainsKey("NameRegexPattern"))
							fileVal.Params.Add("ValidationExpression", field.Attributes["NameRegexPattern"].ToString());
						owner.Validators.Add(fileVal);
						break;
					}
				case McDataType.Enum:
					{
						Validator enumVal = new Validator(typeof(EnumFieldValidator));
						enumVal.Params.Add("FieldName", field.Name);
						enumVal.Params.Add("AllowNull", field.IsNullable.ToString());
						// The enum type name comes from the original meta type, not from the
						// field.
						enumVal.Params.Add("EnumTypeName", field.GetOriginalMetaType().Name);
						if (field.Attributes.ContainsKey("MultiValue"))
							enumVal.Params.Add("IsMultivalue", field.Attributes["MultiValue"].ToString());
						owner.Validators.Add(enumVal);
						break;
					}
				case McDataType.Reference:
					{
						Validator refVal = new Validator(typeof(ReferenceFieldValidator));
						refVal.Params.Add("FieldName", field.Name);
						refVal.Params.Add("AllowNull", field.IsNullable.ToString());
						owner.Validators.Add(refVal);
						break;
					}
				case McDataType.ReferencedField:
					{

						break;
					}
				case McDataType.Card:
					{
						Validator cardVal = new Validator(typeof(CardFieldValidator));
						cardVal.Params.Add("FieldName", field.Name);
						cardVal.Params.Add("AllowNull", field.IsNullable.ToString());
						owner.Validators.Add(cardVal);
						break;
					}
				case McDataType.Link:
					{
						break;
					}
				case McDataType.Aggregation:
					{

						break;
					}
			}
		}

		/// <summary>
		/// Only table-stored fields are handled; any other data source type returns at once. An
		/// empty recorded table falls back to the owner's primary table, and an empty column list
		/// falls back to the field name. Only the first recorded column is used.
		/// </summary>
		public void RemoveDataSource(MetaClass owner, MetaField field)
		{
			if (field.DataSource.Type == MetaFieldDataSourceType.Table)
			{

				using (TransactionScope tran = DataContext.Current.BeginTransaction())
				{
					string tableSourceName = String.Empty;
					if (field.DataSource.Table == String.Empty)
						tableSourceName = owner.DataSource.PrimaryTable;
					else
						tableSourceName = field.DataSource.Table;

					string columnSourceName = String.Empty;
					if (field.DataSource.Columns.Count == 0)
						columnSourceName = field.Name;
					else
						columnSourceName = field.DataSource.Columns[0];


					Table tableSrc = SqlContext.Current.GetTable(owner.DataSource.PrimaryTable);
					Table tableSource = SqlContext.Current.GetTable(tableSourceName);
					List<Table> exTables = new List<Table>();
					foreach (string exTableName in owner.DataSource.ExtendedTables)
					{
						exTables.Add(SqlContext.Current.GetTable(exTableName));
					}

					// Relations whose only foreign key column is this one are dropped first, since
					// SQL Server refuses to drop a column that a constraint still uses.
					foreach (Relationship relation in tableSource.GetRelationships())
					{
						if (relation.ForeignKeyColumns.Length == 1 && relation.ForeignKeyColumns[0] == columnSourceName)
						{
							SqlContext.Current.Database.DropRelation(relation);
						}
					}

					// Cleanup runs before the drop because its DELETE statements read the ids from
					// this column.
					CleanUpData(field, tableSourceName, columnSourceName);

					// Drop table or column
					tableSource.DropColumn(tableSource.Columns[columnSourceName]);

					// Check if the table is empty we can remove it!					
					if (tableSource.Name.StartsWith(String.Format("{0}_Ex", owner.DataSource.PrimaryTable)))
					{
						// Only a name starting with {primary}_Ex marks an extension table. Once
						// just its key is left, its relations and the table itself are dropped,
						// and the name leaves ExtendedTables so CreateNewExtendedTable can reuse
						// it.
						if (tableSource.Columns.Count == 1) // this is a primary column
						{
							// Need to remove the relation
							foreach (Relationship rel in tableSource.GetRelationships())
							{
								SqlContext.Current.Database.DropRelation(rel);
							}

							SqlContext.Current.Database.DropTable(tableSource);
							owner.DataSource.ExtendedTables.Remove(tableSource.Name);
							foreach (Table exTab in exTables)
							{
								if (tableSource.Name == exTab.Name)
								{
									exTables.Remove(exTab);
									break;
								}
							}
						}
					}

					// Updating spLoad stored procedure
					Database.ExecuteTableSPCreateScript(owner.GetTableConfig());
					// As in AssignDataSource, the procedures are rebuilt from the updated config,
					// the card owner's included, before commit.
					if (owner.IsCard)
					{
						owner.CardOwner.ResetTableConfig();
						Database.ExecuteTableSPCreateScript(owner.CardOwner.GetTableConfig());
					}
					tran.Commit();
				}
			}
		}

		/// <summary>
		/// Deletes rows in shared tables that the field's column points to; Reference and other
		/// types leave referenced rows alone. Multi-value enum cleanup needs a MultiValue attribute
		/// on the meta type and a true MultiValue on the field.
		/// </summary>
		private void CleanUpData(MetaField field, string tableSourceName, string columnSourceName)
		{
			// Check if we need to delete some data
			switch (field.GetOriginalMetaType().McDataType)
			{
				case McDataType.File:
					CleanUpFileTable(tableSourceName, columnSourceName);
					break;
				case McDataType.Enum:
					if (field.GetOriginalMetaType().Attributes.ContainsKey("MultiValue") &&  field.Attributes.GetValue<bool>("MultiValue"))
						CleanUpSelectedMultiEnumTable(tableSourceName, columnSourceName);
					break;
				case McDataType.Identifier:
					CleanUpIdentifierTable(tableSourceName, columnSourceName);
					break;

				case McDataType.Link:
					CleanUpLinkTable(tableSourceName, columnSourceName);
					break;
			}
		}
		
		/// <summary>
		/// Each cleanup issues one DELETE whose subquery reads every value of the column. Names go
		/// inside square brackets with any ] doubled, so a column named a]b becomes [a]]b].
		/// </summary>
		private void CleanUpLinkTable(string tableSourceName, string columnSourceName)
		{
			StringBuilder sql = new StringBuilder(255);
			sql.AppendFormat("DELETE FROM [mcmd_MetaLink] WHERE [LinkId] IN (SELECT [{1}] FROM [{0}])"
				, tableSourceName.Replace("]", "]]"), columnSourceName.Replace("]", "]]"));
			SqlHelper.ExecuteNonQuery(SqlContext.Current, CommandType.Text, sql.ToString());
		}

		/// <summary>
		/// Same pattern against mcmd_MetaIdentifier by IdentifierId.
		/// </summary>
		private void CleanUpIdentifierTable(string tableSourceName, string columnSourceName)
		{
			StringBuilder sql = new StringBuilder(255);
			sql.AppendFormat("DELETE FROM [mcmd_MetaIdentifier] WHERE [IdentifierId] IN (SELECT [{1}] FROM [{0}])"
				, tableSourceName.Replace("]", "]]"), columnSourceName.Replace("]", "]]"));
			SqlHelper.ExecuteNonQuery(SqlContext.Current, CommandType.Text, sql.ToString());
		}

		/// <summary>
		/// Same pattern against mcmd_SelectedEnumValue by Key, matching the GUID column
		/// CreateEnumColumn makes for multi-value enums.
		/// </summary>
		private void CleanUpSelectedMultiEnumTable(string tableSourceName, string columnSourceName)
		{
			StringBuilder sql = new StringBuilder(255);
			sql.AppendFormat("DELETE FROM [mcmd_SelectedEnumValue] WHERE [Key] IN (SELECT [{1}] FROM [{0}])"
				, tableSourceName.Replace("]", "]]"), columnSourceName.Replace("]", "]]"));
			SqlHelper.ExecuteNonQuery(SqlContext.Current, CommandType.Text, sql.ToString());
		}

		/// <summary>
		/// Same pattern against mcmd_MetaFile by FileId.
		/// </summary>
		private void CleanUpFileTable(string tableSourceName, string columnSourceName)
		{
			StringBuilder sql = new StringBuilder(255);
			sql.AppendFormat("DELETE FROM [mcmd_MetaFile] WHERE [FileId] IN (SELECT [{1}] FROM [{0}])"
				, tableSourceName.Replace("]", "]]"), columnSourceName.Replace("]", "]]"));
			SqlHelper.ExecuteNonQuery(SqlContext.Current, CommandType.Text, sql.ToString());
		}

		/// <summary>
		/// Walks backwards so RemoveAt never shifts an entry not yet visited. Every validator whose
		/// FieldName equals the field name is removed, duplicates included.
		/// </summary>
		public void RemoveValidators(MetaClass owner, MetaField field)
		{
			for (int i = owner.Validators.Count - 1; i >= 0; i--)
			{
				Validator fieldVal = owner.Validators[i];
				if (fieldVal.Params["FieldName"] == field.Name)
					owner.Validators.RemoveAt(i);
			}
		}

		public void UpdateDataSource(MetaField field)
		{
		}

		public void UpdateValidators(MetaField field)
		{
		}
		#endregion
	}
}
