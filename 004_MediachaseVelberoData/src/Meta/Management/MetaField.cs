using System;
using System.Xml.Serialization;
using System.Data;
using System.ComponentModel;

namespace Mediachase.Velbero.Data.Meta.Management
{
	/// <summary>
	/// This class defines the metadata format for a field defined in a <see cref="Mediachase.Velbero.Data.Meta.Management.MetaClass">metaobject type</see>.
	/// </summary>
	[Serializable]
	public class MetaField : IChangeTracking
	{
		#region Private Variables
		private MetaFieldType _metaFieldType;
		/// <summary>
		/// Null until first asked; after that the result stays cached even if TypeName changes.
		/// </summary>
		private bool? _IsReferencedField = null;

		private bool _isChanged = false;

		#endregion
		#region Public Constructors
		/// <summary>
		/// Initializes a new instance of the <see cref="MetaField"/> class.
		/// </summary>
		public MetaField() { }
		/// <summary>
		/// Initializes a new instance of the <see cref="MetaField"/> class.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <param name="friendlyName">Name of the friendly.</param>
		public MetaField(string name, string friendlyName)
		{
			_name = name;
			_fn = friendlyName;
		}

		/// <summary>
		/// Returns a <see cref="System.String"/> that represents this instance.
		/// </summary>
		/// <returns>
		/// A <see cref="System.String"/> that represents this instance.
		/// </returns>
		public override string ToString()
		{
			// Falls back to the type name until both the field and its owner are named; otherwise
			// the result looks like "Owner.Field".
			if (string.IsNullOrEmpty(Name) || Owner == null || string.IsNullOrEmpty(Owner.Name))
				return base.ToString();
			else
				return Owner.Name + "." + Name;
		}
		#endregion

		#region General Properties
		/// <summary>
		/// Gets or sets the owner.
		/// </summary>
		/// <value>The owner.</value>
		[XmlIgnore]
		public MetaClass Owner
		{
			get
			{
				return _owner;
			}
			internal set
			{
				_owner = value;
			}
		}
		private MetaClass _owner = null;
		/// <summary>
		/// Gets or sets the name.
		/// </summary>
		/// <value>The name.</value>
		public string Name
		{
			get
			{
				return _name;
			}
			set
			{
				SetChanged();
				_name = value;
			}
		}
		private string _name = string.Empty;
		/// <summary>
		/// Gets or sets the name of the friendly.
		/// </summary>
		/// <value>The name of the friendly.</value>
		public string FriendlyName
		{
			get
			{
				return _fn;
			}
			set
			{
				SetChanged();
				_fn = value;
			}
		}
		private string _fn = string.Empty;
		/// <summary>
		/// Gets or sets the data source.
		/// </summary>
		/// <value>The data source.</value>
		public MetaFieldDataSource DataSource
		{
			get
			{
				return _dataSource;
			}
			set
			{
				_dataSource = value;
			}
		}
		private MetaFieldDataSource _dataSource = new MetaFieldDataSource();
		/// <summary>
		/// Gets a value indicating whether [in primary key].
		/// </summary>
		/// <value><c>true</c> if [in primary key]; otherwise, <c>false</c>.</value>
		[XmlIgnore]
		public bool InPrimaryKey
		{
			get
			{
				if (DataSource != null && DataSource.InPrimaryKey)
					return true;
				else
					return false;
			}
		}

		/// <summary>
		/// Gets or sets the name of the type.
		/// </summary>
		/// <value>The name of the type.</value>
		public string TypeName
		{
			get
			{
				return _typeName;
			}
			set
			{
				SetChanged();
				_typeName = value;
			}
		}
		private string _typeName = string.Empty;
		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="MetaField"/> is readonly.
		/// </summary>
		/// <value><c>true</c> if readonly; otherwise, <c>false</c>.</value>
		public bool ReadOnly {
			get
			{
				return _readOnly;
			}
			set
			{
				SetChanged();
				_readOnly = value;
			}
		}
		private bool _readOnly = false;
		/// <summary>
		/// Gets or sets a value indicating whether this instance is nullable.
		/// </summary>
		/// <value><c>true</c> if this instance is nullable; otherwise, <c>false</c>.</value>
		public bool IsNullable
		{
			get
			{
				return _nullable;
			}
			set
			{
				SetChanged();
				_nullable = value;
			}
		}
		private bool _nullable = false;
		/// <summary>
		/// Gets or sets the default value.
		/// </summary>
		/// <value>The default value.</value>
		public string DefaultValue
		{
			get
			{
				return _defaultValue;
			}
			set
			{
				SetChanged();
				_defaultValue = value;
			}
		}
		private string _defaultValue = string.Empty;
		/// <summary>
		/// Gets or sets the attributes.
		/// </summary>
		/// <value>The attributes.</value>
		public AttributeCollection Attributes
		{
			get
			{
				return _attributes;
			}
			set
			{
				_attributes = value;
			}
		}
		private AttributeCollection _attributes = new AttributeCollection();

		/// <summary>
		/// Gets the expression.
		/// </summary>
		/// <value>The expression.</value>
		[XmlIgnore]
		public string Expression
		{
			get
			{
				return Attributes.GetValue<string>("Expression", string.Empty);
			}
			set
			{
				Attributes.Set("Expression", value);
			}
		}
		#endregion


		#region Helper functions
		private MetaFieldType _originalMetaType = null;
		/// <summary>
		/// Link information is built again on demand after deserialization.
		/// </summary>
		[NonSerialized]
		private MetaLinkInformation _linkInfo = null;

		/// <summary>
		/// Gets the meta type.
		/// </summary>
		/// <returns></returns>
		public MetaFieldType GetMetaType()
		{
			// Once found, the type is cached and TypeName is not consulted again.
			if (_metaFieldType != null)
				return _metaFieldType;
			// A referenced field takes the type of the field it points to, named by the
			// MetaClassName and MetaFieldName attributes.
			if (IsReferencedField)
			{
				string refClassName = (string)Attributes["MetaClassName"];
				string refFieldName = (string)Attributes["MetaFieldName"];

				MetaClass refClass = DataContext.Current.GetMetaClass(refClassName);
				MetaField refField = refClass.Fields[refFieldName];
				_metaFieldType = refField.GetMetaType();

				// When that field is itself a reference, the type becomes the key type of the
				// class it refers to, Guid or Integer.
				if (_metaFieldType.McDataType == McDataType.Reference)
				{
					switch (refField.ReferenceToMetaClass.PrimaryKeyType)
					{
						case PrimaryKeyId.ValueType.Guid:
							_metaFieldType = DataContext.Current.MetaModel.RegisteredTypes["Guid"];
							break;
						case PrimaryKeyId.ValueType.Integer:
							_metaFieldType = DataContext.Current.MetaModel.RegisteredTypes["Integer"];
							break;
					}
				}

				return _metaFieldType;
			}
			else
			{
				_metaFieldType = GetOriginalMetaType();
				return _metaFieldType;
			}
		}

		/// <summary>
		/// Gets the type of the original meta.
		/// </summary>
		/// <returns></returns>
		public MetaFieldType GetOriginalMetaType()
		{
			// Looked up under a lock, checked again inside, so only one lookup writes the cached
			// type.
			if (_originalMetaType == null)
			{
				lock (this)
				{
					if (_originalMetaType == null)
					{
						_originalMetaType = DataContext.Current.MetaModel.RegisteredTypes[TypeName];
					}
				}
			}
			return _originalMetaType;
		}

		/// <summary>
		/// Gets a value indicating whether this instance is referenced field.
		/// </summary>
		/// <value><c>true</c> if this instance is referenced field; otherwise, <c>false</c>.</value>
		public bool IsReferencedField
		{
			get
			{
				if (_IsReferencedField.HasValue)
					return _IsReferencedField.Value;
				else
				{
					_IsReferencedField = GetOriginalMetaType().McDataType == McDataType.ReferencedField;
					return _IsReferencedField.Value;
				}

			}
		}

		/// <summary>
		/// Gets a value indicating whether this instance is reference.
		/// </summary>
		/// <value><c>true</c> if this instance is reference; otherwise, <c>false</c>.</value>
		public bool IsReference
		{
			get
			{
				return GetOriginalMetaType().McDataType == McDataType.Reference;
			}
		}
		/// <summary>
		/// Gets the name of the reference to meta class.
		/// </summary>
		/// <value>The name of the reference to meta class.</value>
		public string ReferenceToMetaClassName
		{
			get
			{
				if (IsReference)
					return Attributes.GetValue<string>("MetaClassName");
				else if (IsReferencedField)
					return Attributes.GetValue<string>("MetaClassName");
				else
					return null;
			}
		}
		/// <summary>
		/// Gets the reference to meta class.
		/// </summary>
		/// <value>The reference to meta class.</value>
		public MetaClass ReferenceToMetaClass
		{
			get
			{
				string metaClass = ReferenceToMetaClassName;
				if (!string.IsNullOrEmpty(metaClass))
					return DataContext.Current.GetMetaClass(metaClass);
				else
					return null;
			}
		}
		/// <summary>
		/// Gets a value indicating whether this instance is back reference.
		/// </summary>
		/// <value><c>true</c> if this instance is back reference; otherwise, <c>false</c>.</value>
		public bool IsBackReference
		{
			get
			{
				return GetOriginalMetaType().McDataType == McDataType.BackReference;
			}
		}

		/// <summary>
		/// Gets a value indicating whether this instance is enum.
		/// </summary>
		/// <value><c>true</c> if this instance is enum; otherwise, <c>false</c>.</value>
		public bool IsEnum
		{
			get
			{
				return GetOriginalMetaType().McDataType == McDataType.Enum;
			}
		}

		/// <summary>
		/// Gets a value indicating whether this instance is link.
		/// </summary>
		/// <value><c>true</c> if this instance is link; otherwise, <c>false</c>.</value>
		public bool IsLink
		{
			get
			{
				return GetOriginalMetaType().McDataType == McDataType.Link;
			}
		}

		/// <summary>
		/// Gets a value indicating whether this instance is multivalue enum.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if this instance is multivalue enum; otherwise, <c>false</c>.
		/// </value>
		public bool IsMultivalueEnum
		{
			get
			{
				// MultiValue is read only when the attribute exists, so a missing attribute gives
				// false.
				return IsEnum && Attributes.ContainsKey("MultiValue") && Attributes.GetValue<bool>("MultiValue");
			}
		}

		/// <summary>
		/// Gets the link information.
		/// </summary>
		/// <value>The link information.</value>
		public MetaLinkInformation LinkInformation
		{
			get
			{
				// Created only for Link fields; every other field returns null.
				if (GetOriginalMetaType().McDataType == McDataType.Link && _linkInfo == null)
				{
					_linkInfo = new MetaLinkInformation(this);
				}
				return _linkInfo;
			}
		}
		#endregion


		#region IChangeTracking Members

		private void SetChanged()
		{
			_isChanged = true;
		}

		bool IChangeTracking.IsChanged
		{
			get
			{
				// Changes in attributes or the data source count as changes to the field.
				if (_isChanged || ((IChangeTracking)_attributes).IsChanged || ((IChangeTracking)_dataSource).IsChanged)
					return true;

				return false;
			}
		}

		/// <summary>
		/// Clears change tracking on the attributes, the data source and the field itself.
		/// </summary>
		void IChangeTracking.AcceptChanges()
		{
			((IChangeTracking)_attributes).AcceptChanges();
			((IChangeTracking)_dataSource).AcceptChanges();
			_isChanged = false;
		}

		#endregion
	}

}
