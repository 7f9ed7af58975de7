/*
 * Tests MetaObject on an in-memory Task class whose fields cover text, number, boolean, guid,
 * date, reference and file, with Title kept in a column named TaskTitle. Load builds a loaded
 * object from a one-row data reader. The other tests capture the SELECT written by
 * MetaObject.List, GetTotalCount or a unique-value check, using InMemoryModel.CaptureSelect, and
 * assert on its SQL text and parameters. Several tests add fields or classes and then call
 * InMemoryModel.Use again, so the in-memory schema matches the changed model.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Mediachase.Velbero.Core;
using Mediachase.Velbero.Data;
using Mediachase.Velbero.Data.Meta;
using Mediachase.Velbero.Data.Meta.Management;
using Mediachase.Velbero.Data.Sql;
using Xunit;
using FileInfo = Mediachase.Velbero.Data.Meta.FileInfo;

namespace Tests
{
	/// <summary>
	/// Business objects over an in-memory class "Task" on table cls_Task. Loading and listing build
	/// their rows and SELECTs without a server; only the round trip to it is missing.
	/// </summary>
	public class MetaObjectTests
	{
		/// <summary>
		/// Field initializers run for each test instance, so every test starts from a new model.
		/// </summary>
		private readonly MetaClassManager _model = InMemoryModel.NewModel();
		private readonly MetaClass _task;

		public MetaObjectTests()
		{
			MetaField title = InMemoryModel.Field("Title", MetaFieldType.Text, false);
			// The defaults are SQL expressions: a quoted N literal, a number, a bit and newid().
			// NewObjectStartsWithTheFieldDefaults shows what each one reads as.
			title.DefaultValue = "N'It''s new'";
			MetaField amount = InMemoryModel.Field("Amount", MetaFieldType.Float, false);
			amount.DefaultValue = "2.50";
			MetaField done = InMemoryModel.Field("Done", MetaFieldType.CheckboxBoolean, false);
			done.DefaultValue = "1";
			MetaField uid = InMemoryModel.Field("Uid", MetaFieldType.Guid, false);
			uid.DefaultValue = "newid()";
			MetaField due = InMemoryModel.Field("Due", MetaFieldType.DateTime, true);
			MetaField owner = InMemoryModel.Field("OwnerId", MetaFieldType.Reference, true);
			owner.Attributes.Add("MetaClassName", "Task");
			MetaField file = InMemoryModel.Field("Attachment", MetaFieldType.File, true);
			_task = InMemoryModel.AddClass(_model, "Task", title, amount, done, uid, due, owner, file);
			// The title is kept in a column of another name.
			title.DataSource.Columns[0] = "TaskTitle";

			// The table holds the columns the fields map to, with TaskTitle in place of Title.
			InMemoryModel.Use(_model, InMemoryModel.Table("cls_Task", "TaskId",
				InMemoryModel.Col("TaskTitle", SqlDbType.NVarChar), InMemoryModel.Col("Amount", SqlDbType.Float),
				InMemoryModel.Col("Done", SqlDbType.Bit), InMemoryModel.Col("Uid", SqlDbType.UniqueIdentifier),
				InMemoryModel.Col("Due", SqlDbType.DateTime), InMemoryModel.Col("OwnerId", SqlDbType.Int),
				InMemoryModel.Col("Attachment", SqlDbType.Int)));
		}

		/// <summary>
		/// Values come in the order of the columns below: the key, the seven fields, then the
		/// file's FileUID, FileName and Length, eleven in all.
		/// </summary>
		private MetaObject Load(params object[] values)
		{
			DataTable table = new DataTable();
			// The Attachment_ columns carry the file's details next to its handle, which is what
			// the file field reads.
			foreach (string column in new[] { "TaskId", "TaskTitle", "Amount", "Done", "Uid", "Due", "OwnerId", "Attachment", "Attachment_FileUID", "Attachment_FileName", "Attachment_Length" })
				table.Columns.Add(column, typeof(object));
			table.Rows.Add(values);
			using (IDataReader reader = table.CreateDataReader())
			{
				// The reader has to be moved onto its single row before CustomTableRow reads from
				// it.
				reader.Read();
				return new MetaObject(_task, new CustomTableRow(_task.GetTableConfig(), reader));
			}
		}

		[Fact]
		public void NewObjectStartsWithTheFieldDefaults()
		{
			MetaObject task = new MetaObject(_task);

			Assert.Equal(MetaObjectState.Created, task.ObjectState);
			// A new object has no key until it is saved.
			Assert.Null(task.PrimaryKeyId);
			// The default N'It''s new' reads as "It's new": the prefix and outer quotes are
			// dropped, and the doubled quote becomes one.
			Assert.Equal("It's new", task.Properties["Title"].Value);
			Assert.Equal(2.5, task.Properties["Amount"].Value);
			// A default of "1" reads as true for a checkbox.
			Assert.Equal(true, task.Properties["Done"].Value);
			// newid() yields a fresh guid, not Guid.Empty.
			Assert.NotEqual(Guid.Empty, task.Properties["Uid"].Value);
			Assert.Null(task.Properties["Due"].Value);
			// Without a key, ToString gives only the class name; with key 7 it gives "Task::7".
			Assert.Equal("Task", task.ToString());
			Assert.IsType<BusinessObject>(MetaObjectActivator.CreateInstance<BusinessObject>(_task));
		}

		[Fact]
		public void LoadedObjectReadsItsRowAndTracksChanges()
		{
			Guid fileUid = Guid.NewGuid();
			// Amount is null in the row. The file has handle 11 and its three details.
			MetaObject task = Load(7, "Write tests", null, false, Guid.Empty, new DateTime(2024, 5, 1), 3, 11, fileUid, "spec.pdf", 2048);

			Assert.Equal(MetaObjectState.Unchanged, task.ObjectState);
			Assert.Equal(new PrimaryKeyId(7), task.PrimaryKeyId);
			Assert.Equal("Task::7", task.ToString());
			Assert.Equal("Write tests", task.Properties["Title"].Value);
			// A stored null in a field that is not nullable reads as the default.
			Assert.Equal(2.5, task.Properties["Amount"].Value);
			// A reference reads back as a PrimaryKeyId, and so does an int assigned to it.
			Assert.Equal(new PrimaryKeyId(3), task.Properties["OwnerId"].Value);
			FileInfo file = (FileInfo)task.Properties["Attachment"].Value;
			Assert.Equal(new object[] { 11, fileUid, "spec.pdf", 2048 }, new object[] { file.Handle, file.FileUID, file.Name, file.Length });

			task.Properties["OwnerId"].Value = 4;
			Assert.Equal(new PrimaryKeyId(4), task.Properties["OwnerId"].Value);
			Assert.Equal(MetaObjectState.Modified, task.ObjectState);
			task.AcceptChanges();
			Assert.Equal(MetaObjectState.Unchanged, task.ObjectState);
			// The key field is read-only, and Title is not nullable, so null is refused.
			Assert.Throws<InvalidOperationException>(() => task.Properties["TaskId"].Value = 8);
			Assert.Throws<ArgumentNullException>(() => task.Properties["Title"].Value = null);
		}

		[Fact]
		public void TheLayoutFollowsFieldsAddedAndRemoved()
		{
			// Before the change, the SELECT joins the file table for Attachment.
			string before = InMemoryModel.CaptureSelect(() => MetaObject.List(_task)).ToString();
			MetaField ownerTitle = InMemoryModel.Field("OwnerTitle", MetaFieldType.ReferencedField, true);
			ownerTitle.Attributes.Add("MetaClassName", "Task");
			ownerTitle.Attributes.Add("MetaFieldName", "Title");
			ownerTitle.Attributes.Add("RefName", "OwnerId");
			ownerTitle.DataSource.Table = "cls_Task";
			ownerTitle.DataSource.Columns.Add("TaskTitle");
			// OwnerTitle is a referenced field: the Title of the Task that OwnerId points to.
			_task.Fields.Add(ownerTitle);
			_task.Fields.Remove(_task.Fields["Attachment"]);

			// The layout is rebuilt from the current fields: the file join is gone and the
			// referenced field appears as OwnerTitle.
			string after = InMemoryModel.CaptureSelect(() => MetaObject.List(_task)).ToString();
			Assert.Contains("[mcmd_MetaFile]", before);
			Assert.DoesNotContain("[mcmd_MetaFile]", after);
			Assert.Contains("AS [OwnerTitle]", after);
			Assert.Null(new MetaObject(_task).Properties["OwnerTitle"].Value);
		}

		[Fact]
		public void ClearingAnIdentifierOrALinkOnlyClearsTheColumnBeforeTheRowIsUpdated()
		{
			// A field type of the Identifier data type, used by the Number field.
			_model.RegisteredTypes.Add(new MetaFieldType("Number", McDataType.Identifier));
			MetaClass order = InMemoryModel.AddClass(_model, "Order", InMemoryModel.Field("Number", "Number", true), InMemoryModel.Field("Link", MetaFieldType.Link, true));
			InMemoryModel.Use(_model, InMemoryModel.Table("cls_Order", "OrderId", InMemoryModel.Col("Number", SqlDbType.Int), InMemoryModel.Col("Link", SqlDbType.Int)));
			CustomTableRow row = new CustomTableRow(order.GetTableConfig());
			// The identifier's string form is loaded under its own key, next to its int column.
			row.Load(new Dictionary<string, object> { { "OrderId", 7 }, { "Number", 5 }, { "Number_MetaIdentifier_StringValue", "O-5" } });
			MetaObject item = new MetaObject(order, row);
			// The link is set on the row directly, so the row holds link id 3.
			row["Link"] = 3;
			item.Properties["Number"].Value = null;

			// The items go after the row lets go of them (Save); deleting them here reached for the server.
			DefaultMetaObjectPropertyBinder binder = new DefaultMetaObjectPropertyBinder();
			// PreSave runs once for each field; after both calls the Number and Link columns must
			// be null.
			binder.PreSave(item, item.Properties["Number"], row);
			binder.PreSave(item, item.Properties["Link"], row);

			Assert.Equal(new object[] { null, null }, new object[] { row["Number"], row["Link"] });
		}

		[Fact]
		public void ListFiltersOnTheFieldsColumnsAndSorts()
		{
			// Two filters (Title equal to "a", and the key In 1 and 2) plus a descending sort on
			// Amount.
			SqlScript select = InMemoryModel.CaptureSelect(() => MetaObject.List(_task,
				new FilterElementCollection(FilterElement.EqualElement("Title", "a"), new FilterElement("PrimaryKeyId", FilterElementType.In, new[] { 1, 2 })),
				new SortingElementCollection(new SortingElement("Amount", SortingElementType.Desc))));

			string sql = select.ToString();
			Assert.StartsWith("SELECT [t01].[TaskId] AS [TaskId], [t01].[TaskTitle] AS [TaskTitle]", sql);
			// A LEFT JOIN keeps tasks that have no file in the result.
			Assert.Contains("LEFT JOIN [mcmd_MetaFile] AS [t02] ON [t01].[Attachment] = [t02].[FileId]", sql);
			// PrimaryKeyId maps to TaskId. The list goes in as one parameter, "1,2,", which the
			// server's Split function breaks into items.
			Assert.Contains("WHERE ([t01].[TaskTitle]=@Param0) AND ([t01].[TaskId]IN (SELECT Item FROM Split(@Param1)))", sql);
			Assert.Contains("ORDER BY [t01].[Amount] DESC", sql);
			Assert.Equal(new object[] { "a", "1,2," }, new object[] { select.Parameters[0].Value, select.Parameters[1].Value });
		}

		[Theory]
		[InlineData(FilterElementType.NotEqual, "x", "([t01].[TaskTitle]<>@Param0)", "x")]
		[InlineData(FilterElementType.IsNotNull, null, "([t01].[TaskTitle] IS NOT NULL)", null)]
		[InlineData(FilterElementType.Like, "a_", "([t01].[TaskTitle] LIKE @Param0)", "a_")]
		[InlineData(FilterElementType.NotLike, "a_", "([t01].[TaskTitle] NOT LIKE @Param0)", "a_")]
		[InlineData(FilterElementType.Contains, "x", "([t01].[TaskTitle] LIKE @Param0)", "%x%")]
		[InlineData(FilterElementType.NotStartsWith, "x", "([t01].[TaskTitle] NOT LIKE @Param0)", "x%")]
		[InlineData(FilterElementType.EndsWith, "x", "([t01].[TaskTitle] LIKE @Param0)", "%x")]
		[InlineData(FilterElementType.Custom, "1 = 1", "1 = 1", null)]
		public void EachFilterKindBecomesItsCondition(FilterElementType type, string value, string condition, string parameter)
		{
			// Each case puts one filter on Title, then checks its WHERE text and its first
			// parameter. Pattern kinds wrap the value in %, IsNotNull adds no parameter, and
			// Custom puts its value in as SQL text with no parameter.
			SqlScript select = InMemoryModel.CaptureSelect(() => MetaObject.List(_task, new FilterElement("Title", type, value)));

			Assert.Contains("WHERE " + condition + Environment.NewLine, select.ToString());
			Assert.Equal(parameter, select.Parameters.Count == 0 ? null : select.Parameters[0].Value);
		}

		[Fact]
		public void BlocksAndTemplatesAreTransformedToo()
		{
			// An Or block of two Due conditions, plus an interval on Amount.
			SqlScript select = InMemoryModel.CaptureSelect(() => MetaObject.List(_task,
				new OrBlockFilterElement(FilterElement.IsNullElement("Due"), new FilterElement("Due", FilterElementType.Greater, "{DateTime:Today}", true)),
				new IntervalFilterElement("Amount", 1.0, 2.0)));

			// The interval becomes BETWEEN with two parameters after the Or block's one.
			Assert.Contains("WHERE (([t01].[Due] IS NULL) OR ([t01].[Due]>@Param0)) AND ([t01].[Amount] BETWEEN @Param1 AND @Param2)", select.ToString());
			// The "{DateTime:Today}" template reaches the SQL as today's date.
			Assert.Equal(DateTime.Today, select.Parameters[0].Value);
		}

		[Fact]
		public void AFilterOnALinkedFieldKeepsItsValueAsAParameter()
		{
			MetaField link = InMemoryModel.Field("Link", MetaFieldType.Link, true);
			link.DataSource.Columns.Add("Link");
			_task.Fields.Add(link);
			// The table is remade with only TaskTitle and Link, which are all this test's SELECT
			// needs.
			InMemoryModel.Use(_model, InMemoryModel.Table("cls_Task", "TaskId", InMemoryModel.Col("TaskTitle", SqlDbType.NVarChar), InMemoryModel.Col("Link", SqlDbType.Int)));

			// "Link:MetaClassName" filters on a value of the linked item rather than on the
			// column.
			SqlScript select = InMemoryModel.CaptureSelect(() => MetaObject.List(_task, FilterElement.EqualElement("Title", "abc"), FilterElement.EqualElement("Link:MetaClassName", "Task")));

			// The filter becomes a subquery on mcmd_MetaLink, and its parameter is named
			// Link0Param0, so it cannot clash with the outer Param0.
			Assert.Contains("WHERE ([t01].[TaskTitle]=@Param0) AND ([t01].[Link]IN (SELECT [LinkId] FROM mcmd_MetaLink WHERE ([MetaClassName]=@Link0Param0)))", select.ToString());
			Assert.Equal(new object[] { "@Param0", "abc", "@Link0Param0", "Task" },
				new object[] { select.Parameters[0].ParameterName, select.Parameters[0].Value, select.Parameters[1].ParameterName, select.Parameters[1].Value });
		}

		[Fact]
		public void MultiValueEnumsMatchObjectsWithAnyOfTheValues()
		{
			MetaFieldType tags = new MetaFieldType("Tags", McDataType.Enum);
			// The type and the field are both marked MultiValue.
			tags.Attributes.Add("MultiValue", true);
			_model.RegisteredTypes.Add(tags);
			MetaField field = InMemoryModel.Field("Tags", "Tags", true);
			field.Attributes.Add("MultiValue", true);
			field.DataSource.Columns.Add("Tags");
			_task.Fields.Add(field);
			InMemoryModel.Use(_model, InMemoryModel.Table("cls_Task", "TaskId", InMemoryModel.Col("Tags", SqlDbType.UniqueIdentifier)));

			SqlScript select = InMemoryModel.CaptureSelect(() => MetaObject.List(_task, new FilterElement("Tags", FilterElementType.In, new[] { 1, 2 })));

			// Each value of the In filter becomes a quoted [Id] condition in the SQL text of a
			// subquery on mcmd_SelectedEnumValue, not a parameter.
			Assert.Contains("WHERE ([t01].[Tags]IN (SELECT [Key] FROM mcmd_SelectedEnumValue WHERE [Id] = '1' OR [Id] = '2'))", select.ToString());
		}

		/// <summary>
		/// A link keeps the target assigned to it, though the object that it names is cached as
		/// stored; once the link names another object, that one is loaded.
		/// </summary>
		[Fact]
		public void ALinkKeepsTheTargetAssignedToIt()
		{
			MetaObject stored = Load(7, "Stored", null, false, Guid.Empty, null, null, null, null, null, null);
			// Both objects have key 7 but different titles; only stored goes into the cache, under
			// "Task::7".
			MetaObject edited = Load(7, "Edited", null, false, Guid.Empty, null, null, null, null, null, null);
			MetaClass order = InMemoryModel.AddClass(_model, "Order", InMemoryModel.Field("Link", MetaFieldType.Link, true));
			InMemoryModel.Use(_model, InMemoryModel.Table("cls_Order", "OrderId", InMemoryModel.Col("Link", SqlDbType.Int)));
			DataContext.Current.Cache.Insert(stored.ToString(), stored);
			MetaLink link = (MetaLink)new MetaObject(order).Properties["Link"].Value;

			// Assigning a target keeps that object, even though the cache holds another object
			// under the same key.
			link.Target = edited;

			Assert.Same(edited, link.Target);
			// Switching to id 8 and back to 7 drops the assigned target, so 7 is looked up again
			// and the cached object is found.
			link.MetaObjectId = 8;
			link.MetaObjectId = 7;
			Assert.Same(stored, link.Target);
		}

		[Fact]
		public void ALinkWithoutATitleValueHasAnEmptyTitle()
		{
			MetaClass order = InMemoryModel.AddClass(_model, "Order", InMemoryModel.Field("Link", MetaFieldType.Link, true), InMemoryModel.Field("LinkTitle", MetaFieldType.Text, true));
			// LinkTitle is listed as the link's linked field.
			order.Fields["Link"].LinkInformation.LinkedFieldList.Add("LinkTitle");
			InMemoryModel.Use(_model, InMemoryModel.Table("cls_Order", "OrderId", InMemoryModel.Col("Link", SqlDbType.Int), InMemoryModel.Col("LinkTitle", SqlDbType.NVarChar)));

			// A new object has no LinkTitle, so the title reads as an empty string, not null.
			Assert.Equal(string.Empty, ((MetaLink)new MetaObject(order).Properties["Link"].Value).Title);
		}

		/// <summary>
		/// A row without a value in the grouped field belongs to the group whose key is empty.
		/// </summary>
		[Fact]
		public void ARowWithoutTheGroupedValueFollowsTheEmptyGroup()
		{
			MetaObject due = Load(7, "Due", null, false, Guid.Empty, new DateTime(2024, 5, 1), null, null, null, null, null);
			MetaObject none = Load(8, "None", null, false, Guid.Empty, null, null, null, null, null, null);
			McMetaViewPreference preference = new McMetaViewPreference();
			// Collapses the primary group whose key is the empty string.
			MetaViewGroupUtil.Collapse(MetaViewGroupByType.Primary, preference, string.Empty);

			// Grouped on Due, the task without a date falls into the collapsed empty group and is
			// left out.
			Assert.Equal(new[] { due }, MetaViewGroupUtil.ExcludeCollapsed(MetaViewGroupByType.Primary, new GroupByElement("Due"), null, preference, new[] { due, none }));
		}

		/// <summary>
		/// The stored value of a saved object is its own: only a changed value is counted.
		/// </summary>
		[Fact]
		public void AnUnchangedValueOfASavedObjectIsUnique()
		{
			_task.Fields["Title"].Attributes.Add("IsUnique", true);
			MetaObject task = Load(7, "Write tests", null, false, Guid.Empty, null, null, null, null, null, null);

			// The unchanged stored value passes without a query, so nothing reaches the server
			// here.
			Assert.True(MetaObjectProperty.CheckUniqueValue(task.Properties["Title"]));
			task.Properties["Title"].Value = "Other";
			// Once the value has changed, the check queries for tasks with the same title,
			// filtering on TaskTitle.
			Assert.Contains("WHERE ([t01].[TaskTitle]=@Param0)", InMemoryModel.CaptureSelect(() => MetaObjectProperty.CheckUniqueValue(task.Properties["Title"])).ToString());
		}

		[Fact]
		public void CountingUsesTheSameFilters()
		{
			// GetTotalCount writes COUNT(*) with the same WHERE clause that List would use.
			SqlScript count = InMemoryModel.CaptureSelect(() => MetaObject.GetTotalCount(_task, FilterElement.EqualElement("Title", "a")));

			Assert.StartsWith("SELECT COUNT(*)", count.ToString());
			Assert.Contains("WHERE ([t01].[TaskTitle]=@Param0)", count.ToString());
		}
	}
}
