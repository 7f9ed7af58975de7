/*
 * Checks the object models that code generation loads. A spec's ObjectModel element must carry its
 * attributes into the model's properties, and the static type-mapping helpers of BusinessObject
 * and TableObject must give the expected .NET, C# and SQL type names. Each theory row is one case
 * traced through one or a few helper calls. The only shared state is the model that
 * NetTypeFollowsTheFieldsDataType hands to InMemoryModel.Use for each row.
 */
using System;
using System.Data;
using System.Xml;
using Mediachase.CodeGen;
using Mediachase.Velbero.Data.Meta.Management;
using Mediachase.Velbero.ObjectModel;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The database object models of 006: the settings a spec hands them and the type names they give
	/// a template.
	/// </summary>
	public class ObjectModelTests
	{
		/// <summary>
		/// Each row names an ObjectModel type and an extra attribute. The attribute name doubles as
		/// the property name read back by reflection, so a row only works where the model has a
		/// public property of exactly that name.
		/// </summary>
		[Theory]
		[InlineData("Mediachase.Velbero.ObjectModel.TableObject", "Table", "Contact")]
		[InlineData("Mediachase.Velbero.ObjectModel.BusinessObject", "MetaClass", "Task")]
		public void SpecSettingsReachTheModel(string type, string setting, string value)
		{
			// LoadObjectModel takes this by ref; it starts null and the test never looks at what
			// comes back in it.
			XmlNode node = null;
			IObjectModel model = ObjectModelFactory.LoadObjectModel(string.Format(
				"<McGen><Generator template=\"t.aspx\"><ObjectModel type=\"{0}, Mediachase.Velbero.ObjectModel\" ConnectionString=\"Data Source=db\" {1}=\"{2}\" /></Generator></McGen>",
				type, setting, value), ref node);

			// Properties are read by reflection, so one test covers both model types without a
			// cast. GetProperty gives null for a missing property, and the call on it then throws.
			Assert.Equal("Data Source=db", model.GetType().GetProperty("ConnectionString").GetValue(model, null));
			Assert.Equal(value, model.GetType().GetProperty(setting).GetValue(model, null));
		}

		/// <summary>
		/// Nullable value types come out as Nullable&lt;...&gt;, while a non-nullable Currency
		/// stays plain System.Decimal. A nullable Reference is a nullable id, but with the
		/// MultiValue attribute it becomes an Int32 array. Enum falls back to System.Object.
		/// </summary>
		[Theory]
		[InlineData(McDataType.Integer, true, null, "Nullable<System.Int32>")]
		[InlineData(McDataType.Currency, false, null, "System.Decimal")]
		[InlineData(McDataType.Double, true, null, "Nullable<System.Double>")]
		[InlineData(McDataType.Reference, true, null, "Nullable<System.Int32>")]
		[InlineData(McDataType.Reference, true, "MultiValue", "System.Int32[]")]
		[InlineData(McDataType.String, true, null, "System.String")]
		[InlineData(McDataType.File, true, null, "Mediachase.Velbero.Data.Meta.FileInfo")]
		[InlineData(McDataType.Link, false, null, "Mediachase.Velbero.Data.Meta.MetaLink")]
		[InlineData(McDataType.MultiReference, false, null, "Mediachase.Velbero.Data.Meta.MultiReferenceObject")]
		[InlineData(McDataType.Enum, false, null, "System.Object")]
		public void NetTypeFollowsTheFieldsDataType(McDataType dataType, bool isNullable, string attribute, string expected)
		{
			MetaClassManager model = new MetaClassManager();
			// The field type "T" is registered under the row's data type so that the field below
			// resolves to it. A new manager per row keeps earlier rows' types out.
			model.RegisteredTypes.Add(new MetaFieldType("T", dataType));
			InMemoryModel.Use(model);
			MetaField field = InMemoryModel.Field("F", "T", isNullable);
			// The attribute is added with the value false, yet the MultiValue row still expects an
			// array, so only the key's presence decides that case.
			if (attribute != null)
				field.Attributes.Add(attribute, false);

			Assert.Equal(expected, BusinessObject.GetNetTypeByMetaField(field));
		}

		/// <summary>
		/// Each row checks five helpers on one SqlDbType: the C# name, whether it is primitive,
		/// binary or string, and the SQL name. Money gives "object" for both names, while Variant
		/// gives "object" as its C# name but SqlVariant as its SQL name.
		/// </summary>
		[Theory]
		[InlineData(SqlDbType.Int, "int", true, false, false, "Int")]
		[InlineData(SqlDbType.Real, "Single", true, false, false, "Real")]
		[InlineData(SqlDbType.Image, "byte[]", false, true, false, "Image")]
		[InlineData(SqlDbType.VarBinary, "byte[]", false, false, false, "VarBinary")]
		[InlineData(SqlDbType.NVarChar, "string", false, false, true, "NVarChar")]
		[InlineData(SqlDbType.NText, "string", false, false, false, "NText")]
		[InlineData(SqlDbType.Variant, "object", false, false, false, "SqlVariant")]
		[InlineData(SqlDbType.Money, "object", false, false, false, "object")]
		public void ColumnTypeNames(SqlDbType type, string csType, bool isPrimitive, bool isBinary, bool isString, string sqlType)
		{
			Assert.Equal(csType, TableObject.GetCSType(type));
			Assert.Equal(isPrimitive, TableObject.IsPrimitive(type));
			Assert.Equal(isBinary, TableObject.IsBinary(type));
			Assert.Equal(isString, TableObject.IsString(type));
			Assert.Equal(sqlType, TableObject.GetSqlType(type));
		}

		/// <summary>
		/// The overload on the management SqlDataType enum must give the same names as the
		/// SqlDbType one, including the "object" fallback, here for Numeric.
		/// </summary>
		[Theory]
		[InlineData(Mediachase.Velbero.Data.Sql.Management.SqlDataType.Datetime, "DateTime")]
		[InlineData(Mediachase.Velbero.Data.Sql.Management.SqlDataType.NVarchar, "NVarChar")]
		[InlineData(Mediachase.Velbero.Data.Sql.Management.SqlDataType.SqlVariant, "SqlVariant")]
		[InlineData(Mediachase.Velbero.Data.Sql.Management.SqlDataType.Numeric, "object")]
		public void ManagementTypeNamesMatchTheSqlDbTypeNames(Mediachase.Velbero.Data.Sql.Management.SqlDataType type, string sqlType)
		{
			Assert.Equal(sqlType, TableObject.GetSqlType(type));
		}
	}
}
