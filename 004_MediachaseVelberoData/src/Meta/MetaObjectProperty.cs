using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;

namespace Mediachase.Velbero.Data.Meta
{
	using Data.Meta.Management;

	/// <summary>
	/// One field's value on a MetaObject, keeping the original value for change tracking.
	/// </summary>
	public class MetaObjectProperty : IChangeTracking
	{
		#region .ctor
		internal MetaObjectProperty(MetaObject owner, MetaField metaType)
		{
			_owner = owner;
			_metaType = metaType;
		}

		internal MetaObjectProperty(MetaObject owner, MetaField metaType, object value)
		{
			_owner = owner;
			_metaType = metaType;
			SetInnerValue(value);
		}
		#endregion

		#region Properties
		MetaObject _owner = null;
		MetaField _metaType = null;
		object _originalValue = null;
		object _value = null;
		#endregion

		#region Public Methods
		/// <summary>
		/// Gets the type of the meta.
		/// </summary>
		/// <returns></returns>
		public MetaField GetMetaType()
		{
			return _metaType;
		}

		/// <summary>
		/// Gets the meta object owner.
		/// </summary>
		/// <value>The meta object owner.</value>
		public MetaObject OwnerMetaObject
		{
			get { return _owner; }
		}
		#endregion

		#region public string Name
		/// <summary>
		/// Gets the name.
		/// </summary>
		/// <value>The name.</value>
		public string Name
		{
			get { return GetMetaType().Name; }
		}
		#endregion

		#region public object OriginalValue
		/// <summary>
		/// Aggregated values track changes themselves, so the original value is not exposed for
		/// them.
		/// </summary>
		public object OriginalValue
		{
			get
			{
				if (_value is IAggregatedValue)
					throw new NotSupportedException();

				return _originalValue;
			}
		}
		#endregion

		#region public void SetInnerValue(object value)
		/// <summary> 
		/// Sets the inner value.(Unsafe) 
		/// </summary> 
		public void SetInnerValue(object value)
		{
			// Also overwrites the original value, so the property reads as unchanged afterwards.
			SetInnerValue(value, true);
		}

		/// <summary> 
		/// Sets the inner value. (Unsafe) 
		/// </summary> 
		public void SetInnerValue(object value, bool rewriteOriginalValue)
		{
			// Map inner value
			if (GetMetaType().GetOriginalMetaType() != null)
			{
				// Reference fields hold PrimaryKeyId, so raw int or Guid keys are wrapped.
				// Example: 5 becomes new PrimaryKeyId(5). Mapping is skipped when there is no
				// original meta type.
				McDataType mcDataType = GetMetaType().GetOriginalMetaType().McDataType;

				if (mcDataType == McDataType.Reference)
				{
					if (value is Int32)
						value = new PrimaryKeyId((int)value);
					else if (value is Guid)
						value = new PrimaryKeyId((Guid)value);
				}
			}

			_value = value;
			if (rewriteOriginalValue)
				_originalValue = value;
		}
		#endregion

		#region public object GetInnerValue()
		public object GetInnerValue()
		{
			return _value;
		}
		#endregion

		#region public T GetValue<T>()
		public T GetValue<T>()
		{
			return (T)Value;
		}
		#endregion

		#region public T GetValue<T>(T defaultValue)
		public T GetValue<T>(T defaultValue)
		{
			if (Value == null)
				return defaultValue;

			return (T)Value;
		}
		#endregion

		#region public void SetValue<T>(T value)
		public void SetValue<T>(T value)
		{
			Value = value;
		}
		#endregion

		#region public object Value
		/// <summary>
		/// Gets or sets the value.
		/// </summary>
		/// <value>The value.</value>
		public object Value
		{
			get
			{
				// Back references are not stored. Each read queries the objects of MetaClassName
				// whose MetaFieldName equals the owner's key. An owner without a key yields an
				// empty array.
				if (OwnerMetaObject != null && GetMetaType().GetMetaType().McDataType == McDataType.BackReference)
				{
					if (!OwnerMetaObject.PrimaryKeyId.HasValue)
						return new MetaObject[] { };

					string referenceClassName = (string)GetMetaType().Attributes["MetaClassName"];
					string referenceFieldName = (string)GetMetaType().Attributes["MetaFieldName"];

					MetaClass referencedClass = DataContext.Current.MetaModel.MetaClasses[referenceClassName];

					MetaObject[] referencedObjects = MetaObject.List(referencedClass, FilterElement.EqualElement(referencedClass.Fields[referenceFieldName].Name, OwnerMetaObject.PrimaryKeyId));

					return referencedObjects;
				}
				else if (_value is IAggregatedValue)
				{
					return (_value as IAggregatedValue).GetValue();
				}
				else
					return _value;
			}
			set
			{
				if (IsReadOnly)
					throw new InvalidOperationException("The property is readonly.");

				// Null is rejected for non-nullable fields before the equality check, so this
				// throws even if the current value is already null.
				if (value == null && !GetMetaType().IsNullable)
					throw new ArgumentNullException("Value");

				// Check is value equal to the current value of the property
				if (object.Equals(_value, value))
					return;

				// Map inner value
				if (GetMetaType().GetOriginalMetaType() != null && GetMetaType().GetOriginalMetaType().McDataType == McDataType.Reference)
				{
					if (value is Int32)
						value = new PrimaryKeyId((int)value);
					else if (value is Guid)
						value = new PrimaryKeyId((Guid)value);
				}

				// Set property value
				if (_value is IAggregatedValue)
				{
					// Set aggregated value
					(_value as IAggregatedValue).SetValue(value);
				}
				else
					_value = value;

				// Only a real change reaches this point, since equal assignments return earlier. A
				// reference change reloads the owner's referenced fields and a card change reloads
				// the card.
				if (GetMetaType().GetOriginalMetaType() != null)
				switch (GetMetaType().GetOriginalMetaType().McDataType)
				{
					case McDataType.Reference:
						{
							OwnerMetaObject.ReloadReferencedFields(this);
							break;
						}
					case McDataType.Card:
						{
							OwnerMetaObject.ReloadCard(this);
							break;
						}
				}
			}
		}
		#endregion

		#region public bool IsReadOnly
		/// <summary>
		/// Gets a value indicating whether this instance is read only.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if this instance is read only; otherwise, <c>false</c>.
		/// </value>
		public bool IsReadOnly
		{
			get
			{
				MetaField metaField = GetMetaType();
				// Read-only if the field is, or if a link field of the owner's class marks this
				// field as linked read-only. The setter throws in either case.
				return metaField.ReadOnly || IsReadOnlyLinked;
			}
		}

		/// <summary>
		/// Gets a value indicating whether this instance is linked.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if this instance is linked; otherwise, <c>false</c>.
		/// </value>
		protected bool IsReadOnlyLinked
		{
			get
			{
				MetaField[] metaFields = OwnerMetaObject.GetMetaType().GetLinks();

				foreach (MetaField metaField in metaFields)
				{
					if (metaField.LinkInformation.LinkedFieldReadonly)
					{
						if (metaField.LinkInformation.LinkedFieldList.Contains(this.Name))
							return true;
					}
				}

				return false;
			}
		}
		#endregion

		#region IChangeTracking Members
		/// <summary>
		/// When implemented by a class, gets a value indicating whether the current instance is changed.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if this instance is changed; otherwise, <c>false</c>.
		/// </value>
		public bool IsChanged
		{
			get
			{
				// Values that track their own changes decide for themselves.
				if (_value is IChangeTracking)
				{
					return (_value as IChangeTracking).IsChanged;
				}
				else
				{
					// Lists of equal length are compared item by item, so a new list with the same
					// items is not a change. Lists of different length fall through to Equals.
					if (this.OriginalValue is IList && this.Value is IList)
					{
						IList list1 = (IList)this.OriginalValue;
						IList list2 = (IList)this.Value;

						if (list1.Count == list2.Count)
						{
							for (int i = 0; i < list1.Count; i++)
							{
								if (!object.Equals(list1[i], list2[i]))
									return true;
							}

							return false;
						}

					}

					return !object.Equals(this.OriginalValue, this.Value);
				}
			}
		}

		/// <summary>
		/// Causes the underlying object to accept all modifications made to the object since the time <see cref="AcceptChanges"/> was last called.
		/// </summary>
		public void AcceptChanges()
		{
			// Self-tracking values accept their own changes. Otherwise the current value becomes
			// the new baseline for IsChanged.
			if (_value is IChangeTracking)
			{
				(_value as IChangeTracking).AcceptChanges();
			}
			else
				_originalValue = _value;
		}
		#endregion

		public static bool CheckUniqueValue(MetaField field, object value)
		{
			if (field == null)
				throw new ArgumentNullException("field");

			// Only fields with the IsUnique attribute are checked, and others always pass. A null
			// value counts rows already holding null, so a second null is not unique.
			if (field.Attributes.GetValue<bool>("IsUnique", false))
			{
				int countRow = 0;
				if (value == null)
					countRow = MetaObject.GetTotalCount(field.Owner, new FilterElement[] { FilterElement.IsNullElement(field.Name) });
				else
					countRow = MetaObject.GetTotalCount(field.Owner, new FilterElement[] { FilterElement.EqualElement(field.Name, value) });

				// No row is excluded from the count, so a value already stored on the object being
				// checked counts against it.
				return countRow == 0;
			}
			else
			    return true; 
		}

		public static bool CheckUniqueValue(MetaObjectProperty property)
		{
			if (property == null)
				throw new ArgumentNullException("property");

			// An unchanged value of a saved object is the one stored in its own row, which would
			// otherwise count against it.
			if (property.OwnerMetaObject != null && property.OwnerMetaObject.PrimaryKeyId.HasValue && !property.IsChanged)
				return true;

			return CheckUniqueValue(property.GetMetaType(), property.Value);
		}
	}
}
