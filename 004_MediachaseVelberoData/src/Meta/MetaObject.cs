using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using Mediachase.Velbero.Data.Meta.Management;
using Mediachase.Velbero.Data.Sql;
using Mediachase.Velbero.Data.Sql.Management;

namespace Mediachase.Velbero.Data.Meta
{
	/// <summary>
	/// An object of a meta class. It holds one row of the class's table configuration and one
	/// property per meta field; the property binders of the field types move the values between
	/// the row and the properties on load, save and delete.
	/// </summary>
	public class MetaObject : IChangeTracking
	{
		#region Fields
		private MetaClass _metaType;
		private CustomTableRow _row;
		private MetaObjectPropertyCollection _properties = new MetaObjectPropertyCollection();
		/// <summary>
		/// The card object whose properties are shown among this object's properties; null when
		/// the card properties are not loaded or no card type is set.
		/// </summary>
		private MetaObject _card;
		private bool _isDeleted;
		#endregion

		#region .ctor
		/// <summary>
		/// Initializes a new instance of the <see cref="MetaObject"/> class that is not saved yet.
		/// </summary>
		/// <param name="metaType">The meta class.</param>
		public MetaObject(MetaClass metaType)
			: this(metaType, MetaObjectOptions.Default)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="MetaObject"/> class that is not saved yet.
		/// </summary>
		/// <param name="metaType">The meta class.</param>
		/// <param name="options">The options.</param>
		public MetaObject(MetaClass metaType, MetaObjectOptions options)
		{
			if (metaType == null)
				throw new ArgumentNullException("metaType");

			Load(metaType, new CustomTableRow(metaType.GetTableConfig()), options);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="MetaObject"/> class and loads it by its key.
		/// </summary>
		/// <param name="metaType">The meta class.</param>
		/// <param name="primaryKeyId">The primary key id.</param>
		public MetaObject(MetaClass metaType, PrimaryKeyId primaryKeyId)
			: this(metaType, primaryKeyId, MetaObjectOptions.Default)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="MetaObject"/> class and loads it by its key.
		/// </summary>
		/// <param name="metaType">The meta class.</param>
		/// <param name="primaryKeyId">The primary key id.</param>
		/// <param name="options">The options.</param>
		/// <exception cref="ObjectNotFoundException">No object has the key.</exception>
		public MetaObject(MetaClass metaType, PrimaryKeyId primaryKeyId, MetaObjectOptions options)
		{
			if (metaType == null)
				throw new ArgumentNullException("metaType");

			TableConfig config = metaType.GetTableConfig();
			CustomTableRow[] rows = CustomTableRow.List(config,
				new FilterElementCollection(FilterElement.EqualElement(config.Primary.PrimaryKey.Name, primaryKeyId)),
				new SortingElementCollection());

			if (rows.Length == 0)
				throw new ObjectNotFoundException(String.Format(CultureInfo.InvariantCulture, "Object '{0}' not found.", GetUniqueKey(metaType.Name, primaryKeyId)));

			Load(metaType, rows[0], options);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="MetaObject"/> class from a loaded row.
		/// </summary>
		/// <param name="metaType">The meta class.</param>
		/// <param name="row">The row.</param>
		public MetaObject(MetaClass metaType, CustomTableRow row)
			: this(metaType, row, MetaObjectOptions.Default)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="MetaObject"/> class from a loaded row.
		/// </summary>
		/// <param name="metaType">The meta class.</param>
		/// <param name="row">The row.</param>
		/// <param name="options">The options.</param>
		public MetaObject(MetaClass metaType, CustomTableRow row, MetaObjectOptions options)
		{
			if (metaType == null)
				throw new ArgumentNullException("metaType");
			if (row == null)
				throw new ArgumentNullException("row");

			Load(metaType, row, options);
		}
		#endregion

		#region Load
		/// <summary>
		/// Creates one property per field and lets the binders fill them from the row. A row without
		/// a key gives the default values of a new object.
		/// </summary>
		private void Load(MetaClass metaType, CustomTableRow row, MetaObjectOptions options)
		{
			_metaType = metaType;
			_row = row;

			foreach (MetaField field in metaType.Fields)
			{
				_properties.Add(new MetaObjectProperty(this, field));
			}

			foreach (MetaObjectProperty property in this.Properties)
			{
				IMetaObjectPropertyBinder binder = GetBinder(property);
				if (binder != null)
					binder.PreLoad(this, property, row);
			}

			foreach (MetaObjectProperty property in this.Properties)
			{
				IMetaObjectPropertyBinder binder = GetBinder(property);
				if (binder != null)
					binder.PostLoad(this, property);
			}

			// The card row is joined into this row under the prefix "card" + card class name.
			if ((options & MetaObjectOptions.LoadCardProperties) != 0 && metaType.SupportsCards)
			{
				string cardName = (string)this.Properties[metaType.GetCardField().Name].Value;
				if (!String.IsNullOrEmpty(cardName))
				{
					MetaClass cardClass = DataContext.Current.GetMetaClass(cardName);
					CustomTableRow cardRow = row.Extract("card" + cardClass.Name);

					if (cardRow.PrimaryKeyId != null)
						SetCard(MetaObjectActivator.CreateInstance(cardClass, cardRow));
					else
						SetCard(MetaObjectActivator.CreateInstance(cardClass));
				}
			}
		}

		/// <summary>
		/// Gets the binder of the property's field type; null when the type has none.
		/// </summary>
		private static IMetaObjectPropertyBinder GetBinder(MetaObjectProperty property)
		{
			return MetaFieldType.GetObjectPropertyBinder(property.GetMetaType().GetMetaType());
		}
		#endregion

		#region Properties
		/// <summary>
		/// Gets the primary key id; null until the object is saved.
		/// </summary>
		/// <value>The primary key id.</value>
		public PrimaryKeyId? PrimaryKeyId
		{
			get { return _row.PrimaryKeyId; }
		}

		/// <summary>
		/// Gets the properties, the card properties included.
		/// </summary>
		/// <value>The properties.</value>
		public MetaObjectPropertyCollection Properties
		{
			get { return _properties; }
		}

		/// <summary>
		/// Gets the state of the object.
		/// </summary>
		/// <value>The state of the object.</value>
		public MetaObjectState ObjectState
		{
			get
			{
				if (_isDeleted)
					return MetaObjectState.Deleted;
				if (!this.PrimaryKeyId.HasValue)
					return MetaObjectState.Created;
				if (this.IsChanged)
					return MetaObjectState.Modified;

				return MetaObjectState.Unchanged;
			}
		}

		/// <summary>
		/// Gets the meta class of the object.
		/// </summary>
		/// <returns>The meta class.</returns>
		public MetaClass GetMetaType()
		{
			return _metaType;
		}
		#endregion

		#region IChangeTracking Members
		/// <summary>
		/// Gets a value indicating whether a property has changed since the object was loaded or
		/// saved. Back references are not stored, so they never count.
		/// </summary>
		/// <value><c>true</c> if this instance is changed; otherwise, <c>false</c>.</value>
		public bool IsChanged
		{
			get
			{
				foreach (MetaObjectProperty property in this.Properties)
				{
					if (!property.GetMetaType().IsBackReference && property.IsChanged)
						return true;
				}

				return false;
			}
		}

		/// <summary>
		/// Makes the current values the original values of the properties.
		/// </summary>
		public void AcceptChanges()
		{
			foreach (MetaObjectProperty property in this.Properties)
			{
				property.AcceptChanges();
			}
		}
		#endregion

		#region Save
		/// <summary>
		/// Saves the object if it is new or changed.
		/// </summary>
		public void Save()
		{
			Save(false);
		}

		/// <summary>
		/// Saves the object: validates it, registers it for the triggers of the transaction and
		/// writes the row through the property binders. An unchanged object is written only when
		/// <paramref name="forceSave"/> is set.
		/// </summary>
		/// <param name="forceSave">if set to <c>true</c> an unchanged object is saved too.</param>
		/// <exception cref="MetaObjectValidationException">A validator of the meta class fails.</exception>
		public virtual void Save(bool forceSave)
		{
			if (!forceSave && this.ObjectState == MetaObjectState.Unchanged)
				return;

			using (TransactionScope scope = DataContext.Current.BeginTransaction())
			{
				Validate();

				TriggerManager.Register(this);

				// The row refers to its identifier and link items by a foreign key, so an item the
				// row lets go of is deleted after the row is updated.
				Dictionary<MetaField, object> items = new Dictionary<MetaField, object>();
				foreach (MetaObjectProperty property in this.Properties)
				{
					McDataType type = property.GetMetaType().GetOriginalMetaType().McDataType;
					if (property.OwnerMetaObject == this && (type == McDataType.Identifier || type == McDataType.Link))
						items.Add(property.GetMetaType(), _row[property.GetMetaType().DataSource.Columns[0]]);

					IMetaObjectPropertyBinder binder = GetBinder(property);
					if (binder != null)
						binder.PreSave(this, property, _row);
				}

				_row.Update();

				foreach (KeyValuePair<MetaField, object> item in items)
				{
					if (item.Value == null || _row[item.Key.DataSource.Columns[0]] != null)
						continue;
					if (item.Key.GetOriginalMetaType().McDataType == McDataType.Identifier)
						MetaIdentifier.DeleteItem((int)item.Value);
					else
						mcmd_MetaLinkRow.Delete((int)item.Value);
				}

				// The key of a new object is known here, so PostSave can give it to the primary key
				// property, the card and the aggregation elements.
				foreach (MetaObjectProperty property in this.Properties)
				{
					IMetaObjectPropertyBinder binder = GetBinder(property);
					if (binder != null)
						binder.PostSave(this, property);
				}

				AcceptChanges();

				scope.Commit();
			}
		}

		/// <summary>
		/// Runs the validators of the meta class. Each <see cref="Validator"/> names the validator
		/// type and gives its property values as parameters.
		/// </summary>
		private void Validate()
		{
			List<IValidator> invalidValidators = new List<IValidator>();

			foreach (Validator item in GetMetaType().Validators)
			{
				IValidator validator = (IValidator)AssemblyUtil.LoadObject(item.TypeName);

				foreach (string name in item.Params.AllKeys)
				{
					PropertyInfo propertyInfo = validator.GetType().GetProperty(name);
					if (propertyInfo != null && propertyInfo.CanWrite)
						propertyInfo.SetValue(validator, AssemblyUtil.GetValueFromString(propertyInfo.PropertyType, item.Params[name]), null);
				}

				if (validator is IFieldValidator)
					((IFieldValidator)validator).ObjectToValidate = this;

				validator.Validate();

				if (!validator.IsValid)
					invalidValidators.Add(validator);
			}

			if (invalidValidators.Count > 0)
				throw new MetaObjectValidationException(invalidValidators.ToArray());
		}
		#endregion

		#region Delete
		/// <summary>
		/// Deletes the object: the binders remove what the fields keep in other tables (files,
		/// cards, aggregation elements), then the row is deleted, then its identifier items.
		/// </summary>
		public virtual void Delete()
		{
			using (TransactionScope scope = DataContext.Current.BeginTransaction())
			{
				TriggerManager.Register(this);

				// The row refers to its identifier items (by a foreign key), so they go after the
				// row; what refers to the row (aggregation elements, cards) goes before it.
				List<MetaObjectProperty> identifiers = new List<MetaObjectProperty>();
				foreach (MetaObjectProperty property in this.Properties)
				{
					if (property.GetMetaType().GetOriginalMetaType().McDataType == McDataType.Identifier)
						identifiers.Add(property);
					else
						DeleteProperty(property);
				}

				_row.Delete();
				_isDeleted = true;

				foreach (MetaObjectProperty property in identifiers)
					DeleteProperty(property);

				scope.Commit();
			}
		}

		private void DeleteProperty(MetaObjectProperty property)
		{
			IMetaObjectPropertyBinder binder = GetBinder(property);
			if (binder != null)
				binder.Delete(this, property, _row);
		}
		#endregion

		#region Reload
		/// <summary>
		/// Reloads the referenced fields of a reference property whose value has changed, from the
		/// object the reference now points to.
		/// </summary>
		/// <param name="property">The reference property.</param>
		internal void ReloadReferencedFields(MetaObjectProperty property)
		{
			MetaField reference = property.GetMetaType();
			MetaField[] referencedFields = GetMetaType().GetReferencedFields(reference.Name);
			if (referencedFields.Length == 0)
				return;

			MetaObject referencedObject = null;
			if (property.Value != null)
				referencedObject = new MetaObject(reference.ReferenceToMetaClass, (PrimaryKeyId)property.Value, MetaObjectOptions.None);

			foreach (MetaField field in referencedFields)
			{
				object value = null;
				if (referencedObject != null)
					value = referencedObject.Properties[(string)field.Attributes["MetaFieldName"]].Value;

				this.Properties[field.Name].SetInnerValue(value);
			}
		}

		/// <summary>
		/// Replaces the card properties after the card type has changed. For a saved object the
		/// stored card of the new type is loaded, otherwise a new card is created.
		/// </summary>
		/// <param name="property">The card property.</param>
		internal void ReloadCard(MetaObjectProperty property)
		{
			string cardName = (string)property.Value;
			MetaObject card = null;

			if (!String.IsNullOrEmpty(cardName))
			{
				MetaClass cardClass = DataContext.Current.GetMetaClass(cardName);

				if (this.PrimaryKeyId.HasValue)
				{
					MetaObject[] cards = List(cardClass, FilterElement.EqualElement(MetaClassManager.GetPrimaryKeyName(GetMetaType().Name), this.PrimaryKeyId.Value));
					if (cards.Length > 0)
						card = cards[0];
				}

				if (card == null)
					card = MetaObjectActivator.CreateInstance(cardClass);
			}

			SetCard(card);
		}

		/// <summary>
		/// Shows the properties of the card among this object's properties. The card's reference to
		/// this object has the name of this object's key field, so it is left out.
		/// </summary>
		private void SetCard(MetaObject card)
		{
			if (_card != null)
			{
				for (int i = this.Properties.Count - 1; i >= 0; i--)
				{
					if (this.Properties[i].OwnerMetaObject == _card)
						_properties.RemoveAt(i);
				}
			}

			_card = card;

			if (_card != null)
			{
				foreach (MetaObjectProperty cardProperty in _card.Properties)
				{
					if (!this.Properties.Contains(cardProperty.Name))
						_properties.Add(cardProperty);
				}
			}
		}

		/// <summary>
		/// Copies the mapped fields of a link's target into the linked fields of this object after
		/// the link has changed; an empty link clears them.
		/// </summary>
		/// <param name="linkProperty">The link property.</param>
		internal void ReloadLinkedField(MetaObjectProperty linkProperty)
		{
			MetaField link = linkProperty.GetMetaType();
			MetaLink value = (MetaLink)linkProperty.Value;
			MetaObject target = value.HasTarget ? value.Target : null;

			foreach (string fieldName in link.LinkInformation.LinkedFieldList)
			{
				if (!this.Properties.Contains(fieldName))
					continue;

				object fieldValue = null;
				if (target != null)
				{
					MetaFieldMapping mapping = link.LinkInformation.FindMapping(target.GetMetaType().Name, GetMetaType().Name, fieldName);
					if (mapping == null)
						continue;

					fieldValue = target.Properties[mapping.SrcMetaFieldName].Value;
				}

				// The original value is kept, so the linked field is saved with the link.
				this.Properties[fieldName].SetInnerValue(fieldValue, false);
			}
		}
		#endregion

		#region ToString
		/// <summary>
		/// Gets the unique key of an object, for example "Task::5".
		/// </summary>
		/// <param name="metaClassName">Name of the meta class.</param>
		/// <param name="primaryKeyId">The primary key id.</param>
		/// <returns>The unique key.</returns>
		public static string GetUniqueKey(string metaClassName, PrimaryKeyId primaryKeyId)
		{
			return String.Format(CultureInfo.InvariantCulture, "{0}::{1}", metaClassName, primaryKeyId);
		}

		/// <summary>
		/// Returns the unique key of a saved object (see <see cref="GetUniqueKey"/>), or the meta
		/// class name of a new one.
		/// </summary>
		public override string ToString()
		{
			if (this.PrimaryKeyId.HasValue)
				return GetUniqueKey(GetMetaType().Name, this.PrimaryKeyId.Value);

			return GetMetaType().Name;
		}
		#endregion

		#region List
		/// <summary>
		/// Lists all objects of the meta class.
		/// </summary>
		/// <param name="metaClass">The meta class.</param>
		public static MetaObject[] List(MetaClass metaClass)
		{
			return List<MetaObject>(metaClass);
		}

		/// <summary>
		/// Lists the objects of the meta class that match the filters.
		/// </summary>
		/// <param name="metaClass">The meta class.</param>
		/// <param name="filters">The filters, stated on meta fields.</param>
		public static MetaObject[] List(MetaClass metaClass, params FilterElement[] filters)
		{
			return List<MetaObject>(metaClass, filters);
		}

		/// <summary>
		/// Lists all objects of the meta class in the given order.
		/// </summary>
		/// <param name="metaClass">The meta class.</param>
		/// <param name="sorting">The sorting.</param>
		public static MetaObject[] List(MetaClass metaClass, params SortingElement[] sorting)
		{
			return List<MetaObject>(metaClass, sorting);
		}

		/// <summary>
		/// Lists the objects of the meta class that match the filters, in the given order.
		/// </summary>
		/// <param name="metaClass">The meta class.</param>
		/// <param name="filters">The filters, stated on meta fields.</param>
		/// <param name="sorting">The sorting.</param>
		public static MetaObject[] List(MetaClass metaClass, FilterElementCollection filters, SortingElementCollection sorting)
		{
			return List<MetaObject>(metaClass, filters, sorting);
		}

		/// <summary>
		/// Lists one page of the objects of the meta class that match the filters.
		/// </summary>
		/// <param name="metaClass">The meta class.</param>
		/// <param name="filters">The filters, stated on meta fields.</param>
		/// <param name="sorting">The sorting.</param>
		/// <param name="start">The index of the first object.</param>
		/// <param name="count">The number of objects.</param>
		public static MetaObject[] List(MetaClass metaClass, FilterElementCollection filters, SortingElementCollection sorting, int start, int count)
		{
			return List<MetaObject>(metaClass, filters, sorting, start, count);
		}

		/// <summary>
		/// Lists all objects of the meta class as <typeparamref name="T"/>.
		/// </summary>
		/// <param name="metaClass">The meta class.</param>
		public static T[] List<T>(MetaClass metaClass) where T : MetaObject
		{
			return List<T>(metaClass, new FilterElementCollection(), new SortingElementCollection());
		}

		/// <summary>
		/// Lists the objects of the meta class that match the filters as <typeparamref name="T"/>.
		/// </summary>
		/// <param name="metaClass">The meta class.</param>
		/// <param name="filters">The filters, stated on meta fields.</param>
		public static T[] List<T>(MetaClass metaClass, params FilterElement[] filters) where T : MetaObject
		{
			return List<T>(metaClass, new FilterElementCollection(filters), new SortingElementCollection());
		}

		/// <summary>
		/// Lists all objects of the meta class in the given order as <typeparamref name="T"/>.
		/// </summary>
		/// <param name="metaClass">The meta class.</param>
		/// <param name="sorting">The sorting.</param>
		public static T[] List<T>(MetaClass metaClass, params SortingElement[] sorting) where T : MetaObject
		{
			return List<T>(metaClass, new FilterElementCollection(), new SortingElementCollection(sorting));
		}

		/// <summary>
		/// Lists the objects of the meta class that match the filters, in the given order, as
		/// <typeparamref name="T"/>.
		/// </summary>
		/// <param name="metaClass">The meta class.</param>
		/// <param name="filters">The filters, stated on meta fields.</param>
		/// <param name="sorting">The sorting.</param>
		public static T[] List<T>(MetaClass metaClass, FilterElementCollection filters, SortingElementCollection sorting) where T : MetaObject
		{
			if (metaClass == null)
				throw new ArgumentNullException("metaClass");

			return CreateInstances<T>(metaClass, CustomTableRow.List(metaClass.GetTableConfig(), TransformFilters(metaClass, filters), sorting));
		}

		/// <summary>
		/// Lists one page of the objects of the meta class that match the filters as
		/// <typeparamref name="T"/>.
		/// </summary>
		/// <param name="metaClass">The meta class.</param>
		/// <param name="filters">The filters, stated on meta fields.</param>
		/// <param name="sorting">The sorting.</param>
		/// <param name="start">The index of the first object.</param>
		/// <param name="count">The number of objects.</param>
		public static T[] List<T>(MetaClass metaClass, FilterElementCollection filters, SortingElementCollection sorting, int start, int count) where T : MetaObject
		{
			if (metaClass == null)
				throw new ArgumentNullException("metaClass");

			return CreateInstances<T>(metaClass, CustomTableRow.List(metaClass.GetTableConfig(), TransformFilters(metaClass, filters), sorting, start, count));
		}

		/// <summary>
		/// Gets the number of objects of the meta class that match the filters.
		/// </summary>
		/// <param name="metaClass">The meta class.</param>
		/// <param name="filters">The filters, stated on meta fields.</param>
		public static int GetTotalCount(MetaClass metaClass, params FilterElement[] filters)
		{
			if (metaClass == null)
				throw new ArgumentNullException("metaClass");

			return CustomTableRow.GetTotalCount(metaClass.GetTableConfig(), TransformFilters(metaClass, new FilterElementCollection(filters)).ToArray());
		}

		/// <summary>
		/// Turns filters on meta fields into filters on the columns of the meta class.
		/// </summary>
		private static FilterElementCollection TransformFilters(MetaClass metaClass, FilterElementCollection filters)
		{
			FilterElementTransformer transformer = new FilterElementTransformer(metaClass, filters.ToArray());
			transformer.Transform();
			return transformer.RowFilters;
		}

		/// <summary>
		/// Creates the objects through <see cref="MetaObjectActivator"/>, so configured factories
		/// and business objects are used.
		/// </summary>
		private static T[] CreateInstances<T>(MetaClass metaClass, CustomTableRow[] rows) where T : MetaObject
		{
			T[] retVal = new T[rows.Length];
			for (int i = 0; i < rows.Length; i++)
			{
				retVal[i] = MetaObjectActivator.CreateInstance<T>(metaClass, rows[i]);
			}
			return retVal;
		}
		#endregion
	}
}
