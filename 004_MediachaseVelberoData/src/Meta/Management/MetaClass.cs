using System;
using System.Collections.Generic;

namespace Mediachase.Velbero.Data.Meta.Management
{
	/// <summary>
	/// Represents a metaclass.
	/// </summary>
	[Serializable()]
	public class MetaClass : IChangeTracking
	{
		bool _isChanged = false;
		string _namespace = string.Empty;
		string _name = string.Empty;
		string _friendlyName = string.Empty;
		string _pluralName = string.Empty;
		MetaClassDataSource _source = new MetaClassDataSource();
		MetaFieldCollection _fields = null;
		ValidatorCollection _validators = new ValidatorCollection();
		AttributeCollection _attributes = new AttributeCollection();
		string _titleField = String.Empty;
		Sql.Management.TableConfig _tableConfig = null;
		MetaField[] _bridgeFields = null;

		/// <summary>
		/// Initializes a new instance of the <see cref="MetaClass"/> class.
		/// </summary>
		public MetaClass()
		{
			// The field collection is created with this class as its owner.
			_fields = new MetaFieldCollection(this);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="MetaClass"/> class.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <param name="friendlyName">Name of the friendly.</param>
		public MetaClass(string name, string friendlyName)
		{
			_fields = new MetaFieldCollection(this);

			_name = name;
			_friendlyName = friendlyName;
		}

		/// <summary>
		/// Returns a <see cref="T:System.String"/> that represents the current <see cref="T:System.Object"/>.
		/// </summary>
		/// <returns>
		/// A <see cref="T:System.String"/> that represents the current <see cref="T:System.Object"/>.
		/// </returns>
		public override string ToString()
		{
			// With no name set, falls back to the default type-name text.
			if (String.IsNullOrEmpty(Name))
				return base.ToString();
			return _name;
		}

		#region XML Helper

		/// <summary>
		/// Serializes the obj to XML.
		/// </summary>
		/// <param name="item">The item.</param>
		/// <returns></returns>
		public static string XmlSerialize(MetaClass item)
		{
			System.Runtime.Serialization.Formatters.Soap.SoapFormatter formatter = new System.Runtime.Serialization.Formatters.Soap.SoapFormatter();
			using (System.IO.MemoryStream memStream = new System.IO.MemoryStream(1024))
			{
				formatter.Serialize(memStream, item);
				memStream.Flush();
				// GetBuffer returns the whole underlying array, which is usually longer than the
				// data written. Length limits the decode to the serialized bytes.
				return System.Text.Encoding.UTF8.GetString(memStream.GetBuffer(), 0, (int)memStream.Length);
			}
		}

		/// <summary>
		/// Deserializes the specified STR.
		/// </summary>
		/// <param name="str">The STR.</param>
		/// <returns></returns>
		public static MetaClass XmlDeserialize(string str)
		{
			System.Runtime.Serialization.Formatters.Soap.SoapFormatter formatter = new System.Runtime.Serialization.Formatters.Soap.SoapFormatter();
			using (System.IO.MemoryStream memStream = new System.IO.MemoryStream(1024))
			{
				byte[] b = System.Text.Encoding.UTF8.GetBytes(str);
				memStream.Write(b, 0, b.Length);
				memStream.Flush();
				// Rewinds after writing, because Deserialize reads from the current position,
				// which is at the end.
				memStream.Position = 0;
				return (MetaClass)formatter.Deserialize(memStream);
			}
		}
		#endregion

		/// <summary>
		/// Resets the table config.
		/// </summary>
		internal void ResetTableConfig()
		{
			lock (this)
			{
				_tableConfig = null;
			}
		}

		/// <summary>
		/// Gets the table config.
		/// </summary>
		/// <returns></returns>
		public Sql.Management.TableConfig GetTableConfig()
		{
			// Returns the cached config without locking. ResetTableConfig clears it under the same
			// lock, so the next call after a reset rebuilds it from the current DataSource and
			// Fields.
			if (_tableConfig != null)
				return _tableConfig;
			
			lock (this)
			{
				// Double checked locking.
				if (_tableConfig != null)
					return _tableConfig;

				Sql.Management.TableConfig config = new Sql.Management.TableConfig();
				config.Owner = this;
				config.Primary = Sql.SqlContext.Current.GetTable(DataSource.PrimaryTable);

				foreach (string et in DataSource.ExtendedTables)
				{
					// Extended tables are added in the order listed in DataSource.ExtendedTables.
					Sql.Management.Table table = Sql.SqlContext.Current.GetTable(et);
					config.Extended.Add(table);
				}

				// Add joined tables.
				config.Joined.AddRange(GetJoinedTableList());

				// Load all fields.
				foreach (MetaField field in Fields)
				{
					// Binders run last, so each one receives a config whose primary, extended and
					// joined tables are already filled in.
					IMetaObjectPropertyBinder binder = MetaFieldType.GetObjectPropertyBinder(field.GetMetaType().Name);
					binder.InitTableConfig(config, field);
				}

				// The cache is published only after every table and binder step has finished, so
				// the unlocked check at the top never returns a half-built config. If any step
				// throws, the cache stays null and the next call builds it again.
				_tableConfig = config;
				return _tableConfig;
			}
		}

		private Sql.Management.JoinedTable[] GetJoinedTableList()
		{
			List<Sql.Management.JoinedTable> tables = new List<Sql.Management.JoinedTable>();

			// Add references joins.
			foreach (MetaField field in Fields)
			{
				if (field.GetOriginalMetaType().McDataType == McDataType.ReferencedField)
				{
					Sql.Management.JoinedColumn column = new Mediachase.Velbero.Data.Sql.Management.JoinedColumn();
					column.Alias = field.Name;
					// Only the first column of the field's data source is joined.
					column.Name = field.DataSource.Columns[0];

					string metaClassName = (string)field.Attributes["MetaClassName"];
					string metaRefName = (string)field.Attributes["RefName"];
					MetaField refMetaField = field.Owner.GetReferenceByName(metaRefName);

					MetaClass referencedClass = DataContext.Current.GetMetaClass(metaClassName);
					Sql.Management.Relationship relation = new Mediachase.Velbero.Data.Sql.Management.Relationship(
						field.DataSource.Table,
						String.Empty,
						Sql.SqlContext.Current.GetTable(referencedClass.DataSource.PrimaryTable).PrimaryKey.Name,
						refMetaField.DataSource.Table,
						String.Empty,
						refMetaField.DataSource.Columns[0],
						false);

					bool found = false;
					foreach (Sql.Management.JoinedTable jt in tables)
					{
						// Referenced fields that go through the same reference produce equal
						// relations. A match appends the column to the existing join instead of
						// adding a second join to the same table.
						if (jt.Relation == relation)
						{
							found = true;
							jt.Columns.Add(column);
							break;
						}
					}

					if (!found)
						tables.Add(new Sql.Management.JoinedTable(relation, column));
				}
				else if (field.GetOriginalMetaType().McDataType == McDataType.Identifier)
				{
					// Simple identifier.
					Sql.Management.JoinedColumn column = new Mediachase.Velbero.Data.Sql.Management.JoinedColumn();
					// Each identifier field gets its own join to mcmd_MetaIdentifier. The alias is
					// built from the field's first column, so column "Code" is exposed as
					// "Code_MetaIdentifier_StringValue".
					column.Alias = String.Format("{0}_MetaIdentifier_StringValue", field.DataSource.Columns[0]);
					column.Name = "Value";

					Sql.Management.Relationship relation = new Mediachase.Velbero.Data.Sql.Management.Relationship("mcmd_MetaIdentifier", String.Empty, new string[] { "IdentifierId" }, field.DataSource.Table, String.Empty, new string[] { field.DataSource.Columns[0] }, false);
					Sql.Management.JoinedTable jt = new Mediachase.Velbero.Data.Sql.Management.JoinedTable(relation, column);

					tables.Add(jt);
				}
			}

			return tables.ToArray();
		}

		/// <summary>
		/// Gets or sets the namespace.
		/// </summary>
		/// <value>The namespace.</value>
		public string Namespace
		{
			get { return _namespace; }
			// Each of these setters marks the class changed before storing the value, even when
			// the value is the same.
			set { SetChanged(); _namespace = value; }
		}

		/// <summary>
		/// Gets or sets the name.
		/// </summary>
		/// <value>The name.</value>
		public string Name
		{
			get { return _name; }
			set { SetChanged(); _name = value; }
		}

		/// <summary>
		/// Gets or sets the name of the friendly.
		/// </summary>
		/// <value>The name of the friendly.</value>
		public string FriendlyName
		{
			get { return _friendlyName; }
			set { SetChanged(); _friendlyName = value; }
		}

		/// <summary>
		/// Gets or sets the name of the plural.
		/// </summary>
		/// <value>The name of the plural.</value>
		public string PluralName
		{
			get { return _pluralName; }
			set { SetChanged(); _pluralName = value; }
		}

		/// <summary>
		/// Gets or sets the name of the title field.
		/// </summary>
		/// <value>The name of the title field.</value>
		public string TitleFieldName
		{
			get { return _titleField; }
			set { SetChanged(); _titleField = value; }
		}

		/// <summary>
		/// Gets the type of the primary key.
		/// </summary>
		/// <value>The type of the primary key.</value>
		[System.Xml.Serialization.XmlIgnore()]
		public PrimaryKeyId.ValueType PrimaryKeyType
		{
			get
			{
				PrimaryKeyId.ValueType type = PrimaryKeyId.ValueType.Unknown;
				foreach (MetaField field in Fields)
				{
					// Only the first field flagged InPrimaryKey decides the result. Key types
					// other than Integer or Guid, or a class with no key field, give Unknown.
					if (field.InPrimaryKey)
					{
						switch (field.GetOriginalMetaType().McDataType)
						{
							case McDataType.Integer:
								type = PrimaryKeyId.ValueType.Integer;
								break;

							case McDataType.Guid:
								type = PrimaryKeyId.ValueType.Guid;
								break;
						}

						break;
					}
				}

				return type;
			}
		}


		/// <summary>
		/// Gets or sets the data source.
		/// </summary>
		/// <value>The data source.</value>
		public MetaClassDataSource DataSource
		{
			get { return _source; }
			// Replacing the data source does not mark the class as changed.
			set { _source = value; }
		}

		/// <summary>
		/// Gets the fields.
		/// </summary>
		/// <value>The fields.</value>
		public MetaFieldCollection Fields
		{
			get { return _fields; }
		}

		/// <summary>
		/// Gets the validators.
		/// </summary>
		/// <value>The validators.</value>
		public ValidatorCollection Validators
		{
			get { return _validators; }
		}

		/// <summary>
		/// Gets or sets the attributes.
		/// </summary>
		/// <value>The attributes.</value>
		public AttributeCollection Attributes
		{
			get { return _attributes; }
			// Replacing the collection does not set the class flag. IsChanged then reflects the
			// new collection's own state.
			set { _attributes = value; }
		}

		/// <summary>
		/// Gets a value indicating whether this <see cref="MetaClass"/> is card.
		/// </summary>
		/// <value><c>true</c> if card; otherwise, <c>false</c>.</value>
		public bool IsCard
		{
			get
			{
				return Attributes.ContainsKey("OwnerMetaClass");
			}
		}

		/// <summary>
		/// Gets a value indicating whether this <see cref="MetaClass"/> is bridge.
		/// </summary>
		/// <value><c>true</c> if bridge; otherwise, <c>false</c>.</value>
		public bool IsBridge
		{
			get
			{
				return Attributes.ContainsKey("IsBridge");
			}
		}

		/// <summary>
		/// Gets the card owner.
		/// </summary>
		/// <value>The card owner.</value>
		public MetaClass CardOwner
		{
			get
			{
				// Not a card when "OwnerMetaClass" is absent, and null is returned.
				if (IsCard)
				{
					string metaClassName = Attributes.GetValue<string>("OwnerMetaClass");
					return DataContext.Current.GetMetaClass(metaClassName);
				}
				else
					return null;
			}
		}

		#region CreateMetaField
		/// <summary>
		/// Creates a meta field with unique name. Handles persistence operations also.
		/// </summary>
		/// <param name="Name">Unique name of the field.</param>
		/// <param name="FriendlyName">Friendly name of the field.</param>
		/// <param name="TypeName">Data type name of the field.</param>
		/// <param name="DefaultValue">Default value of the field.</param>
		/// <param name="attributes">Attributes.</param>
		/// <returns></returns>
		/// <exception cref="MetaFieldAlreadyExistsException">Thrown when a field with the specified name is already exists.</exception>
		public MetaField CreateMetaField(string Name, string FriendlyName, string TypeName, string DefaultValue, AttributeCollection attributes)
		{
			// Fields created through this overload are not nullable.
			return CreateMetaField(Name, FriendlyName, TypeName, false, DefaultValue, attributes);
		}

		/// <summary>
		/// Creates a meta field with unique name. Handles persistence operations also.
		/// </summary>
		/// <param name="Name">Unique name of the field.</param>
		/// <param name="FriendlyName">Friendly name of the field.</param>
		/// <param name="TypeName">Data type name of the field.</param>
		/// <param name="attributes">Attributes.</param>
		/// <returns></returns>
		/// <exception cref="MetaFieldAlreadyExistsException">Thrown when a field with the specified name is already exists.</exception>
		public MetaField CreateMetaField(string Name, string FriendlyName, string TypeName, AttributeCollection attributes)
		{
			// Fields created through this overload are nullable with an empty default.
			return CreateMetaField(Name, FriendlyName, TypeName, true, String.Empty, attributes);
		}

		/// <summary>
		/// Creates a meta field with unique name. Handles persistence operations also.
		/// </summary>
		/// <param name="Name">Unique name of the field.</param>
		/// <param name="FriendlyName">Friendly name of the field.</param>
		/// <param name="TypeName">The data type name of the field.</param>
		/// <param name="IsNullable">if set to <c>true</c> [is nullable].</param>
		/// <param name="DefaultValue">The default value of the field.</param>
		/// <param name="Attributes">The attributes.</param>
		/// <returns></returns>
		/// <exception cref="MetaFieldAlreadyExistsException">Thrown when a field with the specified name is already exists.</exception>
		public MetaField CreateMetaField(string Name, string FriendlyName, string TypeName, bool IsNullable, string DefaultValue, AttributeCollection Attributes)
		{
			if (Name == null)
				throw new ArgumentNullException("Name");
			if (TypeName == null)
				throw new ArgumentNullException("TypeName");
			// A null friendly name falls back to the field name.
			if (FriendlyName == null)
				FriendlyName = Name;
			if (Attributes == null)
				Attributes = new AttributeCollection();

			// Check if already exists.
			if (Fields.Contains(Name))
				throw new MetaFieldAlreadyExistsException();

			// If card, check if owner already has a field with the same name.
			if (this.Attributes.ContainsKey("IsCard"))
			{
				MetaClass owner = DataContext.Current.GetMetaClass(this.Attributes.GetValue<string>("OwnerMetaClass"));
				if (owner.Fields.Contains(Name) && !owner.Fields[Name].DataSource.InPrimaryKey)
					throw new MetaFieldAlreadyExistsException();
			}

			// Manager edit scope.
			using (MetaClassManagerEditScope scope = DataContext.Current.MetaModel.BeginEdit())
			{
				// Create the meta-field description.
				MetaField field = new MetaField(Name, FriendlyName);
				field.TypeName = TypeName;
				field.IsNullable = IsNullable;

				// Copy type attributes.
				field.Attributes.AddRange(DataContext.Current.MetaModel.RegisteredTypes[TypeName].Attributes);

				// Add extra attributes.
				field.Attributes.AddRange(Attributes);

				// Set default value.
				field.DefaultValue = DefaultValue;

				// Fire MetaFieldCreating event.
				DataContext.Current.MetaModel.RaiseMetaFieldCreating(this, field);

				// Add to the collection.
				Fields.Add(field);

				// Assign data source and validators.
				IMetaFieldInstaller installer = MetaFieldType.GetInstaller(TypeName);
				if (installer != null)
				{
					installer.AssignDataSource(field);
					installer.AssignValidators(field);
				}

				// Fire MetaFieldCreated event.
				DataContext.Current.MetaModel.RaiseMetaFieldCreated(this, field);

				// Save changes.
				scope.SaveChanges();
				return field;
			}
		}

		/// <summary>
		/// Creates a meta field.
		/// </summary>
		/// <param name="srcMetaField">The SRC meta field.</param>
		/// <returns></returns>
		/// <exception cref="NotSupportedException">Aggregation is not supported</exception>
		public MetaField CreateMetaField(MetaField srcMetaField)
		{
			if (srcMetaField == null)
				throw new ArgumentNullException("srcMetaField");

			if (srcMetaField.IsReference)
			{
				// Получим имя.
				string name = srcMetaField.Name.Substring(0, (srcMetaField.Name.Length - 2));
				MetaField retVal = CreateReference(srcMetaField.ReferenceToMetaClass, name, srcMetaField.FriendlyName, srcMetaField.IsNullable, srcMetaField.Attributes.GetValue<bool>("CascadeDelete", false));
				// Copied after creation, so attributes set by the create call (MetaClassName,
				// CascadeDelete, IsSystem) keep their new values. Only the source's other keys are
				// added.
				InnerCopyNewAttributes(srcMetaField.Attributes, retVal.Attributes);
				return retVal;
			}
			else if (srcMetaField.IsReferencedField)
			{
				string refName = srcMetaField.Attributes.GetValue<string>("RefName");
				string className = srcMetaField.Attributes.GetValue<string>("MetaClassName");
				string curFieldName = srcMetaField.Attributes.GetValue<string>("MetaFieldName");

				MetaField retVal = CreateReferencedField(refName, className, curFieldName, srcMetaField.Name, srcMetaField.FriendlyName);
				InnerCopyNewAttributes(srcMetaField.Attributes, retVal.Attributes);
				return retVal;
			}
			else if (srcMetaField.IsBackReference)
			{
				string fieldName = srcMetaField.Attributes.GetValue<string>("MetaFieldName");

				MetaField retVal = CreateBackReference(srcMetaField.ReferenceToMetaClassName, fieldName, srcMetaField.Name, srcMetaField.FriendlyName);
				InnerCopyNewAttributes(srcMetaField.Attributes, retVal.Attributes);
				return retVal;
			}
			else
			{
				if (srcMetaField.GetMetaType().McDataType == McDataType.Aggregation)
				{
					throw new NotSupportedException("Aggregation Type is not supported.");
				}

				if (srcMetaField.GetMetaType().McDataType == McDataType.Card)
				{
					MetaField retVal = CreateCardField(srcMetaField.Name, srcMetaField.FriendlyName, srcMetaField.IsNullable);
					InnerCopyNewAttributes(srcMetaField.Attributes, retVal.Attributes);
					return retVal;
				}

				// Обычное поле.
				return CreateMetaField(srcMetaField.Name, srcMetaField.FriendlyName, srcMetaField.TypeName, srcMetaField.IsNullable, srcMetaField.DefaultValue, srcMetaField.Attributes);
			}
		}

		/// <summary>
		/// Inners the copy new attributes.
		/// </summary>
		/// <param name="srcAttr">The SRC attr.</param>
		/// <param name="destAttr">The dest attr.</param>
		private static void InnerCopyNewAttributes(AttributeCollection srcAttr, AttributeCollection destAttr)
		{
			for (int i = 0; i < srcAttr.Count; i++)
			{
				string key = srcAttr.GetKey(i);
				// Keys already present in the destination are never overwritten. The destination's
				// values win on any clash.
				if (!destAttr.ContainsKey(key))
				{
					destAttr.Add(key, srcAttr.GetValue(i));
				}
			}
		}
		#endregion

		#region DeleteMetaField
		/// <summary>
		/// Deletes a field.
		/// </summary>
		/// <param name="Name">The field name.</param>
		/// <exception cref="MetaFieldReferencedException"></exception>
		public void DeleteMetaField(string Name)
		{
			if (Name == null)
				throw new ArgumentNullException("Name");

			// An unknown name is silently ignored.
			if (Fields.Contains(Name))
				DeleteMetaField(Fields[Name]);
		}

		/// <summary>
		/// Deletes a field.
		/// </summary>
		/// <param name="field">The field.</param>
		/// <exception cref="MetaFieldReferencedException"></exception>
		public void DeleteMetaField(MetaField field)
		{
			if (field == null)
				throw new ArgumentNullException("field");

			// Find references.
			foreach (MetaClass mc_ref in DataContext.Current.MetaModel.MetaClasses)
			{
				if (mc_ref == field.Owner)
					continue;

				foreach (MetaField mf_ref in mc_ref.Fields)
				{
					if (mf_ref.GetOriginalMetaType().McDataType == McDataType.ReferencedField)
					{	// Referenced field.
						string metaClassName = (string)mf_ref.Attributes["MetaClassName"];
						string metaFieldName = (string)mf_ref.Attributes["MetaFieldName"];

						// Check names.
						if (metaFieldName == field.Name && metaClassName == field.Owner.Name)
						{
							throw new MetaFieldReferencedException(mc_ref);
						}
					}
				}
			}

			MetaClassManagerEditScope scope = DataContext.Current.MetaModel.BeginEdit();
			try
			{
				// Remove fields from connected views.
				foreach (MetaView view in DataContext.Current.MetaModel.GetMetaViews(this))
				{
					view.AvailableFields.Remove(field);
				}

				if (field.GetMetaType().McDataType == McDataType.Reference)
				{
					// Delete all references to this field.
					for (int i = Fields.Count - 1; i >= 0; i--)
					{
						// Walks the fields from the end because each nested DeleteMetaField
						// removes an entry from Fields. Going backwards keeps the indices not yet
						// visited pointing at the same fields.
						if (Fields[i].GetOriginalMetaType().McDataType == McDataType.ReferencedField && (string)Fields[i].Attributes["RefName"] == field.Name)
						{
							DeleteMetaField(Fields[i]);
						}
					}

					// Look for back reference fields.
					foreach (MetaClass mc in DataContext.Current.MetaModel.MetaClasses)
					{
						MetaField bf = mc.GetBackReference(field);

						if (bf != null)
						{
							mc.DeleteMetaField(bf);
						}
					}
				}

				if (field.GetMetaType().McDataType == McDataType.Aggregation)
				{
					// An aggregation owns two helper fields in the element class: the container
					// reference and the is-default flag. CreateAggregation adds them, and they are
					// removed here along with it.
					MetaClass mc = AggregationUtil.GetElementMetaClass(field);
					// Helper field names are derived from this container class, not from the
					// aggregation field's name.
					mc.DeleteMetaField(AggregationUtil.GetContainerReferenceIdFieldName(this));
					mc.DeleteMetaField(AggregationUtil.GetIsDefaultElementFieldName(this));
				}

				// Fire MetaFieldDeleting event.
				DataContext.Current.MetaModel.RaiseMetaFieldDeleting(this, field);

				Fields.Remove(field);

				IMetaFieldInstaller installer = MetaFieldType.GetInstaller(field.TypeName);
				if (installer != null)
				{
					// Validators are removed before the data source. An installer of null leaves
					// both untouched.
					installer.RemoveValidators(this, field);
					installer.RemoveDataSource(this, field);
				}

				// Fire MetaFieldDeleted event.
				DataContext.Current.MetaModel.RaiseMetaFieldDeleted(this, field);

				scope.SaveChanges();
			}
			finally
			{
				// Hand-written equivalent of a using block. The scope is disposed even when a
				// nested delete or an event handler throws before SaveChanges.
				if (scope != null)
					scope.Dispose();
			}
		}
		#endregion

		#region Reference
		/// <summary>
		/// Gets the references.
		/// </summary>
		/// <returns></returns>
		public MetaField[] GetReferences()
		{
			List<MetaField> al = new List<MetaField>();
			foreach (MetaField field in Fields)
			{
				if (field.GetOriginalMetaType().McDataType == McDataType.Reference)
				{
					al.Add(field);
				}
			}

			return al.ToArray();
		}

		/// <summary>
		/// Gets the references.
		/// </summary>
		/// <param name="MetaClassName">Name of the meta class.</param>
		/// <returns></returns>
		public MetaField[] GetReferences(string MetaClassName)
		{
			List<MetaField> al = new List<MetaField>();
			foreach (MetaField field in Fields)
			{
				if (field.GetOriginalMetaType().McDataType == McDataType.Reference && field.ReferenceToMetaClassName == MetaClassName)
				{
					al.Add(field);
				}
			}

			return al.ToArray();
		}

		/// <summary>
		/// Gets the reference by name.
		/// </summary>
		/// <param name="referenceName">Name of the reference.</param>
		/// <returns></returns>
		public MetaField GetReferenceByName(string referenceName)
		{
			if (referenceName == null)
				throw new ArgumentNullException("referenceName");

			foreach (MetaField field in Fields)
			{
				// Returns null when the name belongs to a field that is not a Reference.
				if (field.GetOriginalMetaType().McDataType == McDataType.Reference && field.Name == referenceName)
				{
					return field;
				}
			}

			return null;
		}

		/// <summary>
		/// Creates a reference.
		/// </summary>
		/// <param name="parentMetaClass">The parent meta class.</param>
		/// <param name="Name">The name.</param>
		/// <param name="FriendlyName">The friendly name.</param>
		/// <param name="IsNullable">if set to <c>true</c> [is nullable].</param>
		/// <param name="cascadeDelete">If set to <c>true</c> cascade delete. Otherwise - null.</param>
		/// <returns></returns>
		public MetaField CreateReference(MetaClass parentMetaClass, string Name, string FriendlyName, bool IsNullable, bool cascadeDelete)
		{
			if (parentMetaClass == null)
				throw new ArgumentNullException("parentMetaClass");

			// Form edit scope.
			using (MetaClassManagerEditScope scope = DataContext.Current.MetaModel.BeginEdit())
			{
				// Add attributes.
				AttributeCollection attributes = new AttributeCollection();
				attributes.Add("MetaClassName", parentMetaClass.Name);
				// CascadeDelete is written only when true. Its absence reads as false, matching
				// the default used in the copy overload.
				if (cascadeDelete)
					attributes.Add("CascadeDelete", true);

				// Create Reference field.
				MetaField referenceField = CreateMetaField(MetaClassManager.GetPrimaryKeyName(Name), FriendlyName, "Reference", IsNullable, String.Empty, attributes);

				// Create referenced (UI-hint) field.
				MetaField referencedField = CreateReferencedField(referenceField, parentMetaClass.Fields[parentMetaClass.TitleFieldName], Name, FriendlyName);
				// Added after creation, so IsSystem goes into the referenced field's attributes
				// after that field's own creation attributes.
				referencedField.Attributes.Add("IsSystem", true);

				scope.SaveChanges();
				return referenceField;
			}
		}

		/// <summary>
		/// Creates a reference.
		/// </summary>
		/// <param name="parentMetaClass">The parent meta class.</param>
		/// <param name="Name">The name.</param>
		/// <param name="FriendlyName">The friendly name.</param>
		/// <param name="IsNullable">if set to <c>true</c> [is nullable].</param>
		/// <returns></returns>
		public MetaField CreateReference(MetaClass parentMetaClass, string Name, string FriendlyName, bool IsNullable)
		{
			return CreateReference(parentMetaClass, Name, FriendlyName, IsNullable, false);
		}

		/// <summary>
		/// Creates a reference.
		/// </summary>
		/// <param name="MetaClassName">Name of the meta class.</param>
		/// <param name="Name">The name.</param>
		/// <param name="FriendlyName">The friendly name.</param>
		/// <param name="IsNullable">if set to <c>true</c> [is nullable].</param>
		/// <returns></returns>
		public MetaField CreateReference(string MetaClassName, string Name, string FriendlyName, bool IsNullable)
		{
			if (MetaClassName == null)
				throw new ArgumentNullException("MetaClassName");

			MetaClass mc = DataContext.Current.GetMetaClass(MetaClassName);
			return CreateReference(mc, Name, FriendlyName, IsNullable);
		}

		/// <summary>
		/// Creates the reference.
		/// </summary>
		/// <param name="MetaClassName">Name of the meta class.</param>
		/// <param name="Name">The name.</param>
		/// <param name="FriendlyName">The friendly name.</param>
		/// <param name="IsNullable">if set to <c>true</c> [is nullable].</param>
		/// <param name="cascadeDelete">If set to <c>true</c> cascade delete. Otherwise - null.</param>
		/// <returns></returns>
		public MetaField CreateReference(string MetaClassName, string Name, string FriendlyName, bool IsNullable, bool cascadeDelete)
		{
			if (MetaClassName == null)
				throw new ArgumentNullException("MetaClassName");

			MetaClass mc = DataContext.Current.GetMetaClass(MetaClassName);
			return CreateReference(mc, Name, FriendlyName, IsNullable, cascadeDelete);
		}
		#endregion

		#region Referenced Field
		/// <summary>
		/// Gets the referenced fields.
		/// </summary>
		/// <param name="referenceName">Name of the reference.</param>
		/// <returns></returns>
		public MetaField[] GetReferencedFields(string referenceName)
		{
			List<MetaField> list = new List<MetaField>();
			foreach (MetaField field in Fields)
			{
				if (field.IsReferencedField)
				{
					if (referenceName == (string)field.Attributes["RefName"])
					{
						list.Add(field);
					}
				}
			}

			return list.ToArray();
		}

		/// <summary>
		/// Creates a referenced field.
		/// </summary>
		/// <param name="reference">The reference.</param>
		/// <param name="referencedField">The referenced field.</param>
		/// <param name="name">The name of the field.</param>
		/// <param name="friendlyName">Name of the friendly.</param>
		/// <returns></returns>
		public MetaField CreateReferencedField(MetaField reference, MetaField referencedField, string name, string friendlyName)
		{
			// A field that is not a Reference is rejected with the same ArgumentNullException as a
			// null one.
			if (reference == null || reference.GetMetaType().McDataType != McDataType.Reference)
				throw new ArgumentNullException("reference");
			if (referencedField == null)
				throw new ArgumentNullException("referencedField");
			if (name == null)
				throw new ArgumentNullException("name");

			using (MetaClassManagerEditScope scope = DataContext.Current.MetaModel.BeginEdit())
			{
				// Add attributes.
				AttributeCollection attributes = new AttributeCollection();
				attributes.Add("MetaClassName", referencedField.Owner.Name);
				attributes.Add("MetaFieldName", referencedField.Name);
				attributes.Add("RefName", reference.Name);

				// Referenced fields are always created non-nullable with an empty default.
				MetaField mf = CreateMetaField(name, friendlyName, "ReferencedField", false, String.Empty, attributes);

				scope.SaveChanges();
				return mf;
			}
		}

		/// <summary>
		/// Creates a referenced field.
		/// </summary>
		/// <param name="referenceFieldName">Name of the reference field.</param>
		/// <param name="referencedClassName">Name of the referenced class.</param>
		/// <param name="referencedFieldName">Name of the referenced field.</param>
		/// <param name="name">The name of the field.</param>
		/// <param name="friendlyName">Name of the friendly.</param>
		/// <returns></returns>
		public MetaField CreateReferencedField(string referenceFieldName, string referencedClassName, string referencedFieldName, string name, string friendlyName)
		{
			MetaClass referencedClass = DataContext.Current.GetMetaClass(referencedClassName);
			MetaField field = CreateReferencedField(Fields[referenceFieldName], referencedClass.Fields[referencedFieldName], name, friendlyName);
			return field;
		}
		#endregion

		#region Find References
		/// <summary>
		/// Finds references (from this class) that has no back-reference field in the referenced class.
		/// </summary>
		/// <param name="metaClass">The meta class.</param>
		/// <returns></returns>
		public static MetaField[] FindReferencesWithoutBack(MetaClass metaClass)
		{
			List<MetaField> list = new List<MetaField>();
			foreach (MetaClass mc in DataContext.Current.MetaModel.MetaClasses)
			{
				// References from the class to itself are skipped.
				if (mc == metaClass)
					continue;
				foreach (MetaField field in mc.Fields)
				{
					if (field.GetOriginalMetaType().McDataType == McDataType.Reference)
					{
						// Matches on the stored MetaClassName attribute. FindReferencesTo matches
						// on ReferenceToMetaClass instead.
						if ((string)field.Attributes["MetaClassName"] == metaClass.Name)
						{
							if (metaClass.GetBackReference(field) == null)
							{
								list.Add(field);
							}
						}
					}
				}
			}

			return list.ToArray();
		}

		/// <summary>
		/// Finds references to this meta class.
		/// </summary>
		/// <returns></returns>
		public MetaField[] FindReferencesTo()
		{
			return FindReferencesTo(this);
		}

		/// <summary>
		/// Finds referencesof the specified meta class.
		/// </summary>
		/// <param name="metaClassName">Name of the meta class.</param>
		/// <returns></returns>
		public static MetaField[] FindReferencesTo(string metaClassName)
		{
			if (metaClassName == null)
				throw new ArgumentNullException("metaClassName");

			return FindReferencesTo(DataContext.Current.GetMetaClass(metaClassName));
		}

		/// <summary>
		/// Finds referencesof the specified meta class.
		/// </summary>
		/// <param name="metaClass">The meta class.</param>
		/// <returns></returns>
		public static MetaField[] FindReferencesTo(MetaClass metaClass)
		{
			if (metaClass == null)
				throw new ArgumentNullException("metaClass");

			List<MetaField> list = new List<MetaField>();
			foreach (MetaClass mc in DataContext.Current.MetaModel.MetaClasses)
			{
				// Self-references are excluded here as well.
				if (mc == metaClass)
					continue;
				foreach (MetaField field in mc.Fields)
				{
					if (field.GetOriginalMetaType().McDataType == McDataType.Reference)
					{
						if (field.ReferenceToMetaClass == metaClass)
						{
							list.Add(field);
						}
					}
				}
			}

			return list.ToArray();
		}

		/// <summary>
		/// Finds references without a back-reference
		/// </summary>
		/// <returns></returns>
		public MetaField[] FindReferencesWithoutBack()
		{
			return FindReferencesWithoutBack(this);
		}
		#endregion

		#region Back Reference
		/// <summary>
		/// Gets all back references.
		/// </summary>
		/// <returns></returns>
		public MetaField[] GetBackReferences()
		{
			List<MetaField> list = new List<MetaField>();
			foreach (MetaField field in Fields)
			{
				if (field.GetOriginalMetaType().McDataType == McDataType.BackReference)
				{
					list.Add(field);
				}
			}

			return list.ToArray();
		}

		/// <summary>
		/// Gets all back references from the specified meta class.
		/// </summary>
		/// <param name="MetaClassName">Name of the meta class.</param>
		/// <returns></returns>
		public MetaField[] GetBackReferences(string MetaClassName)
		{
			List<MetaField> list = new List<MetaField>();
			foreach (MetaField field in Fields)
			{
				if (field.GetOriginalMetaType().McDataType == McDataType.BackReference && field.Attributes["MetaClassName"].ToString() == MetaClassName)
				{
					list.Add(field);
				}
			}

			return list.ToArray();
		}

		/// <summary>
		/// Gets the back reference.
		/// </summary>
		/// <param name="field">The field.</param>
		/// <returns></returns>
		public MetaField GetBackReference(MetaField field)
		{
			// Only Reference fields are accepted. The lookup then matches on the owner's class
			// name and the field name stored on the back reference.
			if (field.GetOriginalMetaType().McDataType != McDataType.Reference)
				throw new ArgumentException("Meta field should be reference");

			return GetBackReference(field.Owner.Name, field.Name);
		}

		/// <summary>
		/// Gets the back reference by class name and field name.
		/// </summary>
		/// <param name="MetaClassName">Name of the meta class.</param>
		/// <param name="MetaFieldName">Name of the meta field.</param>
		/// <returns></returns>
		public MetaField GetBackReference(string MetaClassName, string MetaFieldName)
		{
			foreach (MetaField field in Fields)
			{
				if (field.GetOriginalMetaType().McDataType == McDataType.BackReference && field.Attributes["MetaClassName"].ToString() == MetaClassName && field.Attributes["MetaFieldName"].ToString() == MetaFieldName)
				{
					return field;
				}
			}

			return null;
		}

		/// <summary>
		/// Gets the back reference by name.
		/// </summary>
		/// <param name="referenceName">Name of the reference.</param>
		/// <returns></returns>
		public MetaField GetBackReferenceByName(string referenceName)
		{
			if (referenceName == null)
				throw new ArgumentNullException("referenceName");

			foreach (MetaField field in Fields)
			{
				if (field.GetOriginalMetaType().McDataType == McDataType.BackReference && field.Name == referenceName)
				{
					return field;
				}
			}

			return null;
		}

		/// <summary>
		/// Creates a back-reference field.
		/// </summary>
		/// <param name="refMetaClassName">Name of the reference meta class.</param>
		/// <param name="refMetaFieldName">Name of the reference meta field.</param>
		/// <param name="Name">Name</param>
		/// <param name="FriendlyName">Name of the friendly.</param>
		/// <returns></returns>
		/// <exception cref="ArgumentException"></exception>
		public MetaField CreateBackReference(string refMetaClassName, string refMetaFieldName, string Name, string FriendlyName)
		{
			if (refMetaClassName == null)
				throw new ArgumentNullException("refMetaClassName");
			if (refMetaFieldName == null)
				throw new ArgumentNullException("refMetaFieldName");

			MetaClass mc = DataContext.Current.GetMetaClass(refMetaClassName);
			MetaField mf = mc.Fields[refMetaFieldName];
			// A missing field name is reported as an ArgumentException naming both class and
			// field.
			if (mf == null)
				throw new ArgumentException(String.Format("Unknown meta field name '{0}'.'{1}'.", refMetaClassName, refMetaFieldName), "refMetaClassName");

			// Create back reference field.
			return CreateBackReference(mf, Name, FriendlyName);
		}

		/// <summary>
		/// Creates a back - reference field.
		/// </summary>
		/// <param name="reference">The reference.</param>
		/// <param name="Name">Name</param>
		/// <param name="FriendlyName">Name of the friendly.</param>
		/// <returns></returns>
		/// <exception cref="ArgumentNullException">Thrown when reference is null.</exception>
		/// <exception cref="ArgumentException">Thrown when reference is not real reference field.</exception>
		public MetaField CreateBackReference(MetaField reference, string Name, string FriendlyName)
		{
			if (Name == null)
				throw new ArgumentNullException("Name");
			if (FriendlyName == null)
				FriendlyName = Name;

			#region Checks
			if (reference == null)
				throw new ArgumentNullException("reference");
			// The reference must be a Reference field whose target class name equals this class's
			// name. Otherwise it throws ArgumentException.
			if (reference.GetMetaType().McDataType != McDataType.Reference || reference.ReferenceToMetaClassName != this.Name)
				throw new ArgumentException(String.Format("Can not create a back reference. Meta Field '{0}'.'{1}' is not reference to Meta Class '{2}'.", reference.Owner.Name, reference.Name, this.Name), "reference");
			#endregion

			using (MetaClassManagerEditScope scope = DataContext.Current.MetaModel.BeginEdit())
			{
				// Add attributes.
				AttributeCollection attributes = new AttributeCollection();
				attributes.Add("MetaClassName", reference.Owner.Name);
				attributes.Add("MetaFieldName", reference.Name);

				// Create meta field.
				MetaField mf = CreateMetaField(Name, FriendlyName, "BackReference", true, String.Empty, attributes);

				// Save changes.
				scope.SaveChanges();
				return mf;
			}
		}
		#endregion

		#region Card
		/// <summary>
		/// Gets a value indicating whether this <see cref="MetaClass"/> supports card.
		/// </summary>
		/// <value><c>true</c> if supports card; otherwise, <c>false</c>.</value>
		public bool SupportsCards
		{
			get
			{
				foreach (MetaField mf in Fields)
				{
					if (mf.GetOriginalMetaType().McDataType == McDataType.Card)
						return true;
				}

				return false;
			}
		}

		/// <summary>
		/// Gets the name of the card field.
		/// </summary>
		/// <returns></returns>
		public MetaField GetCardField()
		{
			// Get field with Card-Type
			foreach (MetaField mf in Fields)
			{
				if (mf.GetOriginalMetaType().McDataType == McDataType.Card)
					return mf;
			}

			return null;
		}

		/// <summary>
		/// Gets the cards.
		/// </summary>
		/// <returns></returns>
		/// <exception cref="MetaException">Thrown when meta class doesn't contains a card.</exception>
		public MetaClass[] GetCards()
		{
			// A class without a Card field throws here rather than returning an empty array.
			if (!SupportsCards)
				throw new MetaException("Meta class doesn't support cards.");

			List<MetaClass> list = new List<MetaClass>();
			MetaField[] cardFields = Fields.GetByOriginalDataType(McDataType.Card);
			// Card classes are collected only when exactly one Card field exists. With two or
			// more, the result is empty rather than an error.
			if (cardFields.Length == 1)
			{
				foreach (MetaClass mc in DataContext.Current.MetaModel.MetaClasses)
				{
					// A card class must carry both "IsCard" and "OwnerMetaClass", with the owner
					// equal to this class's name.
					if (mc.Attributes.ContainsKey("IsCard") && mc.Attributes.ContainsKey("OwnerMetaClass") && mc.Attributes.GetValue<string>("OwnerMetaClass") == Name)
					{
						list.Add(mc);
					}
				}
			}

			return list.ToArray();
		}

		/// <summary>
		/// Creates the card field.
		/// </summary>
		/// <param name="Name">The name.</param>
		/// <param name="Friendly">The friendly.</param>
		/// <param name="IsNullable">if set to <c>true</c> [is nullable].</param>
		/// <returns></returns>
		/// <exception cref="MetaException">Thrown when meta class supports cards.</exception>
		public MetaField CreateCardField(string Name, string Friendly, bool IsNullable)
		{
			// At most one card field per class. A second call throws instead of adding another.
			if (SupportsCards)
				throw new MetaException("Meta class already supports cards.");

			using (MetaClassManagerEditScope scope = DataContext.Current.MetaModel.BeginEdit())
			{
				AttributeCollection attributes = new AttributeCollection();
				attributes.Add("IsSystem", true);
				MetaField myCard = CreateMetaField(Name, Friendly, "Card", IsNullable, String.Empty, attributes);

				scope.SaveChanges();
				return myCard;
			}
		}
		#endregion

		/// <summary>
		/// Gets the bridges fields.
		/// </summary>
		/// <returns></returns>
		public MetaField[] GetBridgeFields()
		{
			// Computed on the first call and then reused as is. A non-bridge class caches an empty
			// array.
			if (_bridgeFields == null)
			{
				List<MetaField> list = new List<MetaField>(2);
				if (Attributes.ContainsKey("IsBridge"))
				{
					// Parse references. We need bridge end and bridge start.
					foreach (MetaField field in Fields.GetByDataType(McDataType.Reference))
					{
						// Only system-marked Reference fields count as bridge ends. The first two
						// in Fields order are taken, and any further ones are ignored.
						if (field.Attributes.ContainsKey("IsSystem"))
						{
							list.Add(field);
							if (list.Count == 2)
								break;
						}
					}
				}
				_bridgeFields = list.ToArray();
			}
			return _bridgeFields;
		}

		/// <summary>
		/// Gets the links.
		/// </summary>
		/// <returns></returns>
		public MetaField[] GetLinks()
		{
			// Fields.Count is an upper bound on the number of links, so the list never grows.
			List<MetaField> links = new List<MetaField>(Fields.Count);
			// Enumerate fields
			foreach (MetaField field in Fields)
			{
				if (field.GetOriginalMetaType().McDataType == McDataType.Link)
					links.Add(field);
			}

			return links.ToArray();
		}

		/// <summary>
		/// Creates the aggregation field.
		/// </summary>
		/// <param name="childMetaClassName">Name of the child meta class name.</param>
		/// <param name="name">The name.</param>
		/// <param name="friendlyName">Name of the friendly.</param>
		/// <param name="elementContainerRefFieldFriendlyName">Name of the element container ref field friendly.</param>
		/// <param name="defaultElementFieldFriendlyName">Name of the default element field friendly.</param>
		/// <returns></returns>
		public MetaField CreateAggregation(string childMetaClassName, string name, string friendlyName, string elementContainerRefFieldFriendlyName, string defaultElementFieldFriendlyName)
		{
			if (childMetaClassName == null)
				throw new ArgumentNullException("childMetaClassName");

			return CreateAggregation(DataContext.Current.GetMetaClass(childMetaClassName), name, friendlyName, elementContainerRefFieldFriendlyName, defaultElementFieldFriendlyName);
		}

		/// <summary>
		/// Creates the aggregation field.
		/// </summary>
		/// <param name="childMetaClass">The child meta class.</param>
		/// <param name="name">The name.</param>
		/// <param name="friendlyName">Name of the friendly.</param>
		/// <param name="elementContainerRefFieldFriendlyName">Name of the element container ref field friendly.</param>
		/// <param name="defaultElementFieldFriendlyName">Name of the default element field friendly.</param>
		/// <returns></returns>
		/// <exception cref="ArgumentNullException"></exception>
		public MetaField CreateAggregation(MetaClass childMetaClass, string name, string friendlyName, string elementContainerRefFieldFriendlyName, string defaultElementFieldFriendlyName)
		{
			if (childMetaClass == null)
				throw new ArgumentNullException("childMetaClass");
			if (name == null)
				throw new ArgumentNullException("name");
			if (friendlyName == null)
				throw new ArgumentNullException("friendlyName");
			if (elementContainerRefFieldFriendlyName == null)
				throw new ArgumentNullException("elementContainerRefFieldFriendlyName");
			if (defaultElementFieldFriendlyName == null)
				throw new ArgumentNullException("defaultElementFieldFriendlyName");

			using (MetaClassManagerEditScope scope = DataContext.Current.MetaModel.BeginEdit())
			{
				// Add Backward Reference
				MetaField backReference;
				// The child's back reference to this container and its is-default flag are saved
				// through the builder before the aggregation field exists. All of it happens
				// inside the outer edit scope.
				using (MetaFieldBuilder mfb = new MetaFieldBuilder(childMetaClass))
				{
					backReference = mfb.CreateReference(AggregationUtil.GetContainerReferenceFieldName(this), elementContainerRefFieldFriendlyName, true, Name, false);
					// The child's container reference is marked system, like the other generated
					// helper fields.
					backReference.Attributes.Add("IsSystem", true);

					MetaField isDefaultElementField = mfb.CreateCheckBoxBoolean(AggregationUtil.GetIsDefaultElementFieldName(this), defaultElementFieldFriendlyName, false, false, String.Empty);
					// The is-default field is marked system so that it counts as part of the
					// aggregation rather than as a user field.
					isDefaultElementField.Attributes.Add("IsSystem", true);

					mfb.SaveChanges();
				}

				AttributeCollection attributes = new AttributeCollection();
				attributes.Add("MetaClassName", childMetaClass.Name);

				// The aggregation field records only the child class name. DeleteMetaField finds
				// the helper fields again through AggregationUtil.
				MetaField retVal = CreateMetaField(name, friendlyName, "Aggregation", false, String.Empty, attributes);
				scope.SaveChanges();

				return retVal;
			}
		}

		private void SetChanged()
		{
			_isChanged = true;
		}

		#region IChangeTracking Members

		bool IChangeTracking.IsChanged
		{
			// Field changes are not part of this flag. Only the class's own properties, attributes
			// and validators count.
			get { return _isChanged || ((IChangeTracking)_attributes).IsChanged || ((IChangeTracking)_validators).IsChanged; }
		}

		void IChangeTracking.AcceptChanges()
		{
			// Clears the class flag together with the attribute and validator states, so IsChanged
			// reads false afterwards.
			_isChanged = false;
			((IChangeTracking)_attributes).AcceptChanges();
			((IChangeTracking)_validators).AcceptChanges();
		}

		#endregion
	}
}
