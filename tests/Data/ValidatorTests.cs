using System;
using System.Data;
using System.Reflection;
using System.Runtime.ExceptionServices;
using Mediachase.Velbero.Data;
using Mediachase.Velbero.Data.Meta;
using Mediachase.Velbero.Data.Meta.Management;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Save runs the class's validators inside its transaction, which needs the server; these
	/// tests call that same validation step (MetaObject.Validate) directly.
	/// </summary>
	public class ValidatorTests
	{
		/// <summary>
		/// Validate is not public, so it is called by reflection.
		/// </summary>
		private static void Validate(MetaObject metaObject)
		{
			try
			{
				typeof(MetaObject).GetMethod("Validate", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(metaObject, null);
			}
			catch (TargetInvocationException e)
			{
				// Reflection wraps the thrown exception in TargetInvocationException. Rethrowing
				// the inner one with its stack lets Assert.Throws see
				// MetaObjectValidationException.
				ExceptionDispatchInfo.Capture(e.InnerException).Throw();
			}
		}

		[Fact]
		public void FieldsAreCheckedByTheValidatorsTheirInstallerGaveThem()
		{
			MetaClassManager model = InMemoryModel.NewModel();
			MetaField title = InMemoryModel.Field("Title", MetaFieldType.Text, false);
			title.Attributes.Add("MaxLength", 5);
			MetaField amount = InMemoryModel.Field("Amount", MetaFieldType.Float, true);
			amount.Attributes.Add("MaxValue", 10.0);
			MetaField due = InMemoryModel.Field("Due", MetaFieldType.DateTime, true);
			due.Attributes.Add("MaxValue", new DateTime(2030, 1, 1));
			MetaField count = InMemoryModel.Field("Count", MetaFieldType.Integer, true);
			count.Attributes.Add("MinValue", 1);
			MetaClass mc = InMemoryModel.AddClass(model, "Task", title, amount, due, count);
			InMemoryModel.Use(model, InMemoryModel.Table("cls_Task", "TaskId", InMemoryModel.Col("Title", SqlDbType.NVarChar),
				InMemoryModel.Col("Amount", SqlDbType.Float), InMemoryModel.Col("Due", SqlDbType.DateTime), InMemoryModel.Col("Count", SqlDbType.Int)));
			// The installer turns each field's attributes, such as MaxLength or MinValue, into
			// validators.
			DefaultMetaFieldInstaller installer = new DefaultMetaFieldInstaller();
			foreach (MetaField field in new[] { title, amount, due, count })
				installer.AssignValidators(field);

			MetaObject task = new MetaObject(mc);
			task.Properties["Title"].Value = "Too long";
			task.Properties["Amount"].Value = 10.5;
			task.Properties["Due"].Value = new DateTime(2031, 1, 1);
			task.Properties["Count"].Value = 0;

			MetaObjectValidationException error = Assert.Throws<MetaObjectValidationException>(() => Validate(task));
			// Every failing validator is reported in field order, not just the first one.
			Assert.Equal(new[] { "Title", "Amount", "Due", "Count" }, Array.ConvertAll(error.InvalidValidator, v => ((IFieldValidator)v).FieldName));

			// The limits are inclusive: a length of 5, a MaxValue of 10.0 and a MinValue of 1 all
			// pass.
			task.Properties["Title"].Value = "Short";
			task.Properties["Amount"].Value = 10.0;
			task.Properties["Due"].Value = new DateTime(2029, 1, 1);
			task.Properties["Count"].Value = 1;
			Validate(task);
		}

		[Theory]
		[InlineData(MetaFieldType.Text, typeof(StringFieldValidator), "MaxLength=3", "abcd", false)]
		[InlineData(MetaFieldType.Text, typeof(StringFieldValidator), "MaxLength=0", "abcd", true)]
		[InlineData(MetaFieldType.Text, typeof(StringFieldValidator), "RegexPattern=a+", "aab", false)]
		[InlineData(MetaFieldType.Text, typeof(StringFieldValidator), "RegexPattern=a+", "aaa", true)]
		[InlineData(MetaFieldType.Text, typeof(StringFieldValidator), "AllowNull=False", null, false)]
		[InlineData(MetaFieldType.Integer, typeof(IntegerFieldValidator), "MinValue=1;MaxValue=5", 6, false)]
		[InlineData(MetaFieldType.Integer, typeof(IntegerFieldValidator), "MinValue=1;MaxValue=5", 5, true)]
		[InlineData(MetaFieldType.Integer, typeof(IntegerFieldValidator), "", "5", false)]
		[InlineData(MetaFieldType.Float, typeof(DoubleFieldValidator), "MaxValue=10", 10.5, false)]
		[InlineData(MetaFieldType.Currency, typeof(CurrencyFieldValidator), "", 1.5, false)]
		[InlineData(MetaFieldType.CheckboxBoolean, typeof(BooleanFieldValidator), "AllowNull=True", null, true)]
		[InlineData(MetaFieldType.CheckboxBoolean, typeof(BooleanFieldValidator), "", 1, false)]
		[InlineData(MetaFieldType.Guid, typeof(GuidFieldValidator), "", "b5f1c1e2-0000-0000-0000-000000000000", false)]
		[InlineData(MetaFieldType.Reference, typeof(ReferenceFieldValidator), "", 5, true)]
		public void ValidatorsCheckTypeNullAndRange(string fieldType, Type validatorType, string parameters, object value, bool valid)
		{
			// The rows show that MaxLength=0 sets no limit and that a pattern must match the whole
			// value ("aab" fails "a+"). A value of another CLR type fails, such as "5" for Integer
			// or 1.5 for Currency.
			MetaClassManager model = InMemoryModel.NewModel();
			MetaClass mc = InMemoryModel.AddClass(model, "Item", InMemoryModel.Field("Value", fieldType, true));
			InMemoryModel.Use(model, InMemoryModel.Table("cls_Item", "ItemId", InMemoryModel.Col("Value", SqlDbType.Variant)));
			Validator validator = new Validator(validatorType);
			validator.Params.Add("FieldName", "Value");
			// Parameters are name=value pairs separated by ';', added as strings, so "MaxLength=3"
			// adds "3". An empty string adds none.
			foreach (string pair in parameters.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
				validator.Params.Add(pair.Split('=')[0], pair.Split('=')[1]);
			mc.Validators.Add(validator);
			MetaObject item = new MetaObject(mc);
			item.Properties["Value"].Value = value;

			if (valid)
				Validate(item);
			else
				Assert.NotEmpty(Assert.Throws<MetaObjectValidationException>(() => Validate(item)).InvalidValidator[0].ErrorMessage);
		}
	}
}
