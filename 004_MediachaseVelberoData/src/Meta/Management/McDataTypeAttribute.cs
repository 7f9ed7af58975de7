/*
 * String keys for meta field attribute collections, grouped by the data kind they belong to.
 * MetaFieldBuilder passes them to AttributeCollection.Add when it creates fields. Several keys
 * share one string, so the same key means different things depending on the field's type.
 */
using System;

namespace Mediachase.Velbero.Data.Meta.Management
{
	public static class McDataTypeAttribute
	{
		/// <summary>
		/// Global installer type
		/// </summary>
		public const string GlobalInstallerType = "_InstallerType";

		/// <summary>
		/// Global binder type
		/// </summary>
		public const string GlobalBinderType = "_BinderType";

		public const string GlobalFactoryName = "GlobalFactoryName";

		/// <summary>
		/// CreateLongText and CreateHtml both store true under this key.
		/// </summary>
		public const string StringLongText = "LongText";

		/// <summary>
		/// CreateText, CreateEmail and CreateUrl set this together with StringIsUnique.
		/// </summary>
		public const string StringMaxLength = "MaxLength";

		public const string StringRegexPattern = "RegexPattern";

		public const string StringUrlTarget = "UrlTarget";

		public const string StringIsUnique = "IsUnique";

		/// <summary>
		/// IntegerMaxValue, DoubleMaxValue and DateTimeMaxValue all equal "MaxValue", and the
		/// MinValue keys match in the same way, so only the field's type tells which range is
		/// meant.
		/// </summary>
		public const string IntegerMaxValue = "MaxValue";

		public const string IntegerMinValue = "MinValue";

		public const string DoubleMaxValue = "MaxValue";

		public const string DoubleMinValue = "MinValue";

		public const string DateTimeMaxValue = "MaxValue";

		public const string DateTimeMinValue = "MinValue";

		/// <summary>
		/// CreateDateTime stores this flag. When it is set, a non-nullable field gets getutcdate()
		/// as its default instead of getdate().
		/// </summary>
		public const string DateTimeUseUserTimeZone = "UseUserTimeZone";

		public const string EnumMultivalue = "MultiValue";

		public const string EnumEditable = "Editable";

		public const string EnumPrivate = "Private";

		/// <summary>
		/// This key and the other MetaClassName keys (ReferencedField, BackReference, Aggregation)
		/// all have the same string value.
		/// </summary>
		public const string ReferenceMetaClassName = "MetaClassName";

		public const string ReferenceCascadeDelete = "CascadeDelete";

		public const string ReferenceUseSecurity = "McSecurity";

		public const string ReferencedFieldMetaClassName = "MetaClassName";

		public const string ReferencedFieldMetaFieldName = "MetaFieldName";

		public const string ReferencedFieldReferenceName = "RefName";

		public const string BackReferenceMetaClassName = "MetaClassName";

		public const string BackReferenceMetaFieldName = "MetaFieldName";

		public const string CurrencyPrecision = "Precision";

		public const string CurrencyAllowNegative = "AllowNegative";

		public const string BooleanLabel = "Label";

		public const string BooleanTrueText = "TrueText";

		public const string BooleanFalseText = "FalseText";

		public const string FileNameRegexPattern = "NameRegexPattern";

		/// <summary>
		/// CreateImage adds the height and width keys only for values above zero, so a zero leaves
		/// them absent.
		/// </summary>
		public const string ImageHeight = "Height";

		public const string ImageWidth = "Width";

		public const string ImageShowBorder = "ShowBorder";


		public const string IdentifierType = "Type";

		public const string IdentifierMask = "Mask";

		public const string IdentifierMaskDigitLength = "MaskDigitLength";

		public const string IdentifierPeriodType = "PeriodType";

		public const string IdentifierReadOnly = "ReadOnly";

		public const string LinkTitleIndex = "TitleIndex";

		public const string LinkLinkedFieldList = "LinkedFieldList";

		public const string LinkAssignedMetaClassList = "AssignedMetaClassList";

		public const string LinkMappingList = "MappingList";

		public const string LinkLinkedFieldReadonly = "LinkedFieldReadonly";

		public const string Expression = "Expression";

		public const string ExpressionType = "ExpressionType";

		public const string AggregationMetaClassName = "MetaClassName";
	}
}
