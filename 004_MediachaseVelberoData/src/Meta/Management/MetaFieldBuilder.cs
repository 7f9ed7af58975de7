using System;
using System.Globalization;
using Mediachase.Velbero.Data.Meta.Management;

namespace Mediachase.Velbero.Data.Meta.Management
{
	/// <summary>
	/// Represents the class that simplifies creation of the fields of the specified <see cref="MetaClass"/>.
	/// </summary>
	public class MetaFieldBuilder : IDisposable
	{
		/// <summary>
		/// The edit scope is opened in the constructor and stays open until SaveChanges commits it
		/// or Dispose discards it; every Create method runs inside it.
		/// </summary>
		MetaClassManagerEditScope _editScope = null;
		MetaClass _metaClass = null;

		/// <summary>
		/// Initializes a new instance of the <see cref="MetaFieldBuilder"/> class.
		/// </summary>
		public MetaFieldBuilder(MetaClass metaClass)
		{
			if (metaClass == null)
				throw new ArgumentNullException("metaClass");

			_metaClass = metaClass;
			// The scope comes from the current DataContext, so the builder must be created on the
			// context whose meta model is being edited.
			_editScope = DataContext.Current.MetaModel.BeginEdit();
		}

		/// <summary>
		/// Gets the <see cref="MetaClass"/>.
		/// </summary>
		/// <value>The meta class.</value>
		public MetaClass MetaClass
		{
			get { return _metaClass; }
		}

		/// <summary>
		/// Saves changes into database.
		/// </summary>
		public void SaveChanges()
		{
			// After the first call the scope is cleared, so a second SaveChanges does nothing and
			// any later field changes are no longer covered by a scope.
			if (_editScope != null)
			{
				_editScope.SaveChanges();
				_editScope = null;
			}
		}

		/// <summary>
		/// Creates the GUID field.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <param name="friendlyName">The friendly name.</param>
		public MetaField CreateGuid(string name, string friendlyName, bool isNullable)
		{
			if (name == null)
				throw new ArgumentNullException("name");
			if (friendlyName == null)
				throw new ArgumentNullException("friendlyName");

			AttributeCollection attributes = new AttributeCollection();
			// A nullable field gets no default; a non-nullable one defaults to an SQL expression
			// that generates a new GUID for each row.
			string defValue = (isNullable) ? String.Empty : "newid()";
			MetaField field = MetaClass.CreateMetaField(name, friendlyName
				, "Guid", isNullable, defValue, attributes);

			return field;
		}

		/// <summary>
		/// Creates the DateTime field.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <param name="friendlyName">The friendly name.</param>
		public MetaField CreateDateTime(string name, string friendlyName, bool isNullable, bool useUserTimeZone)
		{
			if (name == null)
				throw new ArgumentNullException("name");
			if (friendlyName == null)
				throw new ArgumentNullException("friendlyName");

			AttributeCollection attributes = new AttributeCollection();
			// A non-nullable field defaults to the SQL server time, in UTC when the value is shown
			// in the user's time zone and in server local time otherwise.
			string defValue = (isNullable) ? String.Empty : (useUserTimeZone) ? "getutcdate()" : "getdate()";
			attributes.Add(McDataTypeAttribute.DateTimeUseUserTimeZone, useUserTimeZone);
			MetaField field = MetaClass.CreateMetaField(name, friendlyName
				, "DateTime", isNullable, defValue, attributes);

			return field;
		}

		/// <summary>
		/// Creates the Date field.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <param name="friendlyName">The friendly name.</param>
		public MetaField CreateDate(string name, string friendlyName, bool isNullable)
		{
			if (name == null)
				throw new ArgumentNullException("name");
			if (friendlyName == null)
				throw new ArgumentNullException("friendlyName");

			AttributeCollection attributes = new AttributeCollection();
			string defValue = (isNullable) ? String.Empty : "getdate()";
			MetaField field = MetaClass.CreateMetaField(name, friendlyName
				, "Date", isNullable, defValue, attributes);

			return field;
		}

		/// <summary>
		/// Creates the Integer field.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <param name="friendlyName">The friendly name.</param>
		public MetaField CreateInteger(string name, string friendlyName, bool isNullable, int defaultValue)
		{
			if (name == null)
				throw new ArgumentNullException("name");
			if (friendlyName == null)
				throw new ArgumentNullException("friendlyName");

			AttributeCollection attributes = new AttributeCollection();
			// The default is stored as text in invariant culture, so -5 becomes "-5" whatever the
			// current culture is; it is passed even when the field is nullable.
			string defValue = defaultValue.ToString(CultureInfo.InvariantCulture);
			MetaField field = MetaClass.CreateMetaField(name, friendlyName
				, "Integer", isNullable, defValue, attributes);

			return field;
		}

		/// <summary>
		/// Creates the Float field.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <param name="friendlyName">The friendly name.</param>
		public MetaField CreateFloat(string name, string friendlyName, bool isNullable, double defaultValue)
		{
			if (name == null)
				throw new ArgumentNullException("name");
			if (friendlyName == null)
				throw new ArgumentNullException("friendlyName");

			AttributeCollection attributes = new AttributeCollection();
			// The "f" format keeps two decimal places by default, so 3.14159 is stored as "3.14"
			// and 2 as "2.00".
			string defValue = defaultValue.ToString("f", CultureInfo.InvariantCulture);
			MetaField field = MetaClass.CreateMetaField(name, friendlyName
				, "Float", isNullable, defValue, attributes);

			return field;
		}

		/// <summary>
		/// Creates the currency field.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <param name="friendlyName">The friendly name.</param>
		/// <param name="defaultValue">The default value.</param>
		public MetaField CreateCurrency(string name, string friendlyName, bool isNullable, decimal defaultValue, bool allowNegative)
		{
			if (name == null)
				throw new ArgumentNullException("name");
			if (friendlyName == null)
				throw new ArgumentNullException("friendlyName");

			AttributeCollection attributes = new AttributeCollection();
			// The "f" format rounds the decimal to two places, so 12.345 becomes "12.35" as the
			// stored default.
			string defValue = defaultValue.ToString("f", CultureInfo.InvariantCulture);
			attributes.Add(McDataTypeAttribute.CurrencyAllowNegative, allowNegative);
			MetaField field = MetaClass.CreateMetaField(name, friendlyName
				, "Currency", isNullable, defValue, attributes);

			return field;
		}

		/// <summary>
		/// Creates the CheckBox Boolean field.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <param name="friendlyName">The friendly name.</param>
		/// <param name="isNullable">if set to <c>true</c> [is nullable].</param>
		/// <param name="isChecked">if set to <c>true</c> [is checked].</param>
		/// <param name="label">The label.</param>
		public MetaField CreateCheckBoxBoolean(string name, string friendlyName, bool isNullable, bool isChecked, string label)
		{
			if (name == null)
				throw new ArgumentNullException("name");
			if (friendlyName == null)
				throw new ArgumentNullException("friendlyName");

			AttributeCollection attributes = new AttributeCollection();
			// Booleans are stored as "1" or "0", so the default is a bit literal and not "true" or
			// "false".
			string defValue = (isChecked) ? "1" : "0";
			attributes.Add(McDataTypeAttribute.BooleanLabel, label);
			MetaField field = MetaClass.CreateMetaField(name, friendlyName,
				"CheckboxBoolean", isNullable, defValue, attributes);

			return field;
		}

		/// <summary>
		/// Creates the DropDown Boolean field.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <param name="friendlyName">The friendly name.</param>
		/// <param name="isNullable">if set to <c>true</c> [is nullable].</param>
		/// <param name="isChecked">if set to <c>true</c> [is checked].</param>
		/// <param name="trueLabelText">The true label text.</param>
		/// <param name="falseLabelText">The false label text.</param>
		public MetaField CreateDropDownBoolean(string name, string friendlyName, bool isNullable, bool isChecked, string trueLabelText, string falseLabelText)
		{
			if (name == null)
				throw new ArgumentNullException("name");
			if (friendlyName == null)
				throw new ArgumentNullException("friendlyName");

			AttributeCollection attributes = new AttributeCollection();
			string defValue = (isChecked) ? "1" : "0";
			attributes.Add(McDataTypeAttribute.BooleanTrueText, trueLabelText);
			attributes.Add(McDataTypeAttribute.BooleanFalseText, falseLabelText);
			MetaField field = MetaClass.CreateMetaField(name, friendlyName,
				"DropDownBoolean", isNullable, defValue, attributes);

			return field;
		}

		/// <summary>
		/// Creates the Text field.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <param name="friendlyName">The friendly name.</param>
		public MetaField CreateText(string name, string friendlyName, bool isNullable, int maxLength, bool isUnique)
		{
			if (name == null)
				throw new ArgumentNullException("name");
			if (friendlyName == null)
				throw new ArgumentNullException("friendlyName");

			AttributeCollection attributes = new AttributeCollection();
			// A non-nullable text field defaults to the SQL empty string literal, so new rows get
			// '' rather than NULL.
			string defValue = (isNullable) ? String.Empty : "''";
			attributes.Add(McDataTypeAttribute.StringMaxLength, maxLength);
			attributes.Add(McDataTypeAttribute.StringIsUnique, isUnique);
			MetaField field = MetaClass.CreateMetaField(name, friendlyName
				, "Text", isNullable, defValue, attributes);

			return field;
		}

		/// <summary>
		/// Creates the email field.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <param name="friendlyName">The friendly name.</param>
		/// <param name="isNullable">if set to <c>true</c> [is nullable].</param>
		/// <param name="maxLength">The max length.</param>
		public MetaField CreateEmail(string name, string friendlyName, bool isNullable, int maxLength, bool isUnique)
		{
			if (name == null)
				throw new ArgumentNullException("name");
			if (friendlyName == null)
				throw new ArgumentNullException("friendlyName");

			AttributeCollection attributes = new AttributeCollection();
			string defValue = (isNullable) ? String.Empty : "''";
			attributes.Add(McDataTypeAttribute.StringMaxLength, maxLength);
			attributes.Add(McDataTypeAttribute.StringIsUnique, isUnique);
			attributes.Add(McDataTypeAttribute.StringRegexPattern, @"\w+([-+.]\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*");
			MetaField field = MetaClass.CreateMetaField(name, friendlyName
				, "EMail", isNullable, defValue, attributes);

			return field;
		}

		/// <summary>
		/// Creates the URL field.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <param name="friendlyName">The friendly name.</param>
		/// <param name="isNullable">if set to <c>true</c> [is nullable].</param>
		/// <param name="maxLength">The max length.</param>
		/// <param name="isUnique">if set to <c>true</c> [is unique].</param>
		/// <param name="target">The target.</param>
		public MetaField CreateUrl(string name, string friendlyName, bool isNullable, int maxLength, bool isUnique, string target)
		{
			if (name == null)
				throw new ArgumentNullException("name");
			if (friendlyName == null)
				throw new ArgumentNullException("friendlyName");

			AttributeCollection attributes = new AttributeCollection();
			string defValue = (isNullable) ? String.Empty : "''";
			attributes.Add(McDataTypeAttribute.StringMaxLength, maxLength);
			attributes.Add(McDataTypeAttribute.StringIsUnique, isUnique);
			attributes.Add(McDataTypeAttribute.StringRegexPattern, @"^[\w-_./:\?&=]+");
			attributes.Add(McDataTypeAttribute.StringUrlTarget, target);
			MetaField field = MetaClass.CreateMetaField(name, friendlyName
				, "Url", isNullable, defValue, attributes);

			return field;
		}

		/// <summary>
		/// Creates the LongText field.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <param name="friendlyName">The friendly name.</param>
		public MetaField CreateLongText(string name, string friendlyName, bool isNullable)
		{
			if (name == null)
				throw new ArgumentNullException("name");
			if (friendlyName == null)
				throw new ArgumentNullException("friendlyName");

			AttributeCollection attributes = new AttributeCollection();
			string defValue = (isNullable) ? String.Empty : "''";
			attributes.Add(McDataTypeAttribute.StringLongText, true);
			MetaField field = MetaClass.CreateMetaField(name, friendlyName
				, "LongText", isNullable, defValue, attributes);

			return field;
		}

		/// <summary>
		/// Creates the HTML field.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <param name="friendlyName">The friendly name.</param>
		/// <param name="isNullable">if set to <c>true</c> [is nullable].</param>
		public MetaField CreateHtml(string name, string friendlyName, bool isNullable)
		{
			if (name == null)
				throw new ArgumentNullException("name");
			if (friendlyName == null)
				throw new ArgumentNullException("friendlyName");

			AttributeCollection attributes = new AttributeCollection();
			string defValue = (isNullable) ? String.Empty : "''";
			attributes.Add(McDataTypeAttribute.StringLongText, true);
			MetaField field = MetaClass.CreateMetaField(name, friendlyName
				, "Html", isNullable, defValue, attributes);

			return field;
		}

		/// <summary>
		/// Creates the File field.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <param name="friendlyName">The friendly name.</param>
		/// <param name="isNullable">if set to <c>true</c> [is nullable].</param>
		/// <param name="fileNameRegexPattern">The file name regex pattern.</param>
		public MetaField CreateFile(string name, string friendlyName, bool isNullable, string fileNameRegexPattern)
		{
			if (name == null)
				throw new ArgumentNullException("name");
			if (friendlyName == null)
				throw new ArgumentNullException("friendlyName");

			AttributeCollection attributes = new AttributeCollection();
			// File fields never get a default value, whether they are nullable or not.
			string defValue = string.Empty;
			attributes.Add(McDataTypeAttribute.FileNameRegexPattern, fileNameRegexPattern);
			MetaField field = MetaClass.CreateMetaField(name, friendlyName
				, "File", isNullable, defValue, attributes);

			return field;
		}

		/// <summary>
		/// Creates the image.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <param name="friendlyName">The friendly name.</param>
		/// <param name="isNullable">if set to <c>true</c> [is nullable].</param>
		/// <param name="imageWidth">Width of the image.</param>
		/// <param name="imageHeight">Height of the image.</param>
		/// <param name="showBorder">if set to <c>true</c> [show border].</param>
		/// <param name="fileNameRegexPattern">The file name regex pattern.</param>
		public MetaField CreateImage(string name, string friendlyName, bool isNullable, int imageWidth, int imageHeight, bool showBorder, string fileNameRegexPattern)
		{
			if (name == null)
				throw new ArgumentNullException("name");
			if (friendlyName == null)
				throw new ArgumentNullException("friendlyName");

			AttributeCollection attributes = new AttributeCollection();
			string defValue = string.Empty;
			// A zero or negative height or width is left out, so the attribute is only present
			// when a positive size is given.
			if (imageHeight>0)
				attributes.Add(McDataTypeAttribute.ImageHeight, imageHeight);
			if (imageWidth>0)
				attributes.Add(McDataTypeAttribute.ImageWidth, imageWidth);
			attributes.Add(McDataTypeAttribute.ImageShowBorder, showBorder);
			attributes.Add(McDataTypeAttribute.FileNameRegexPattern, fileNameRegexPattern);
			MetaField field = MetaClass.CreateMetaField(name, friendlyName
				, "Image", isNullable, defValue, attributes);

			return field;
		}

		/// <summary>
		/// Creates the reference.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <param name="friendlyName">The friendly name.</param>
		/// <param name="parentMetaClassName">Name of the parent meta class.</param>
		public MetaField CreateReference(string name, string friendlyName, bool isNullable, string parentMetaClassName, bool cascadeDelete)
		{
			if (name == null)
				throw new ArgumentNullException("name");
			if (friendlyName == null)
				throw new ArgumentNullException("friendlyName");

			MetaField field = MetaClass.CreateReference(parentMetaClassName, name, friendlyName, isNullable, cascadeDelete);

			return field;
		}

		/// <summary>
		/// Creates the referenced field.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <param name="friendlyName">The friendly name.</param>
		/// <param name="referenceFieldName">Name of the reference field.</param>
		/// <param name="referencedFieldName">Name of the referenced field.</param>
		public MetaField CreateReferencedField(string name, string friendlyName, string referenceFieldName, string referencedFieldName)
		{
			if (name == null)
				throw new ArgumentNullException("name");
			if (friendlyName == null)
				throw new ArgumentNullException("friendlyName");

			// A reference field name without the "Id" suffix gets it appended, so "Owner" is
			// looked up as "OwnerId".
			if (!referenceFieldName.EndsWith("Id"))
				referenceFieldName += "Id";

			// Get reference MetaField
			MetaField referenceField = this.MetaClass.Fields[referenceFieldName];

			// Get referenced MetaClass
			string referencedMetaClassName = referenceField.ReferenceToMetaClassName;
			// The referenced field is looked up on the class the reference field points to, not on
			// this builder's class.
			MetaClass referencedMetaClass = DataContext.Current.GetMetaClass(referencedMetaClassName);

			// Get referenced MetaField
			MetaField referencedField = referencedMetaClass.Fields[referencedFieldName];

			// Create referenced field
			MetaField field = MetaClass.CreateReferencedField(referenceField, referencedField, name, friendlyName);

			return field;
		}

		/// <summary>
		/// Creates the back reference.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <param name="friendlyName">The friendly name.</param>
		/// <param name="referenceClass">The reference class.</param>
		/// <param name="referenceFieldName">Name of the reference field.</param>
		public MetaField CreateBackReference(string name, string friendlyName
			, string referenceClass, string referenceFieldName)
		{
			if (name == null)
				throw new ArgumentNullException("name");
			if (friendlyName == null)
				throw new ArgumentNullException("friendlyName");
			if (referenceClass == null)
				throw new ArgumentNullException("referenceClass");
			if (referenceFieldName == null)
				throw new ArgumentNullException("referenceFieldName");

			// The back reference is built from an existing reference field on another class, which
			// must already exist under the given names.
			MetaClass refMetaClass = DataContext.Current.GetMetaClass(referenceClass);
			MetaField refMetaField = refMetaClass.Fields[referenceFieldName];

			MetaField field = MetaClass.CreateBackReference(refMetaField, name, friendlyName);

			return field;
		}

		/// <summary>
		/// Creates the card field.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <param name="friendlyName">The friendly name.</param>
		public MetaField CreateCardField(string name, string friendlyName, bool isNullable)
		{
			if (name == null)
				throw new ArgumentNullException("name");
			if (friendlyName == null)
				throw new ArgumentNullException("friendlyName");

			MetaField field = MetaClass.CreateCardField(name, friendlyName, isNullable);

			return field;
		}

		/// <summary>
		/// Creates the enum field.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <param name="friendlyName">The friendly name.</param>
		/// <param name="enumName">Name of the enum.</param>
		/// <param name="defaultValue">The default value.</param>
		public MetaField CreateEnumField(string name, string friendlyName, string enumName, bool isNullable, string defaultValue, bool enumEditable)
		{
			if (name == null)
				throw new ArgumentNullException("name");
			if (friendlyName == null)
				throw new ArgumentNullException("friendlyName");

			AttributeCollection attributes = new AttributeCollection();
			attributes.Add(McDataTypeAttribute.EnumEditable, enumEditable);
			// The enum name is passed where other methods pass a fixed type name, so the field's
			// type is the named enumeration.
			MetaField field = MetaClass.CreateMetaField(name, friendlyName, enumName, isNullable, defaultValue, attributes);

			return field;
		}

		/// <summary>
		/// Creates the Aggregation field.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <param name="friendlyName">The friendly name.</param>
		/// <param name="childMetaClassName">Child meta class</param>
		/// <param name="elementContainerRefFieldFriendlyName">Element container reference field friendly name.</param>
		/// <param name="defaultElementFieldFriendlyName">Default element field friendly name.</param>
		public MetaField CreateAggregation(string name, string friendlyName, string childMetaClassName, string elementContainerRefFieldFriendlyName, string defaultElementFieldFriendlyName)
		{
			if (name == null)
				throw new ArgumentNullException("name");
			if (friendlyName == null)
				throw new ArgumentNullException("friendlyName");
			if (friendlyName == null)
				throw new ArgumentNullException("childMetaClassName");

			MetaField field = MetaClass.CreateAggregation(
				childMetaClassName, name, friendlyName, elementContainerRefFieldFriendlyName, defaultElementFieldFriendlyName);

			return field;
		}

		/// <summary>
		/// Set flag - IsSystem attribute
		/// </summary>
		/// <param name="field">The field</param>
		public void SetIsSystem(MetaField field)
		{
			// The flag is added to the field's attributes and is not saved until SaveChanges runs.
			field.Attributes.Add(MetaClassAttribute.IsSystem, true);
		}

		/// <summary>
		/// Releases unmanaged and - optionally - managed resources
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			System.GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Releases unmanaged and - optionally - managed resources
		/// </summary>
		/// <param name="freeManagedResources"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
		protected virtual void Dispose(bool freeManagedResources)
		{
			// Disposing without SaveChanges disposes the scope without its SaveChanges call; after
			// SaveChanges the field is null and nothing is disposed.
			if (_editScope != null)
			{
				_editScope.Dispose();
				_editScope = null;
			}
		}
	}
}
