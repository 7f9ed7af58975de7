/*
 * Round-trips meta model objects through XML by turning each into a string with McXmlSerializer
 * and its serializer class, then reading it back. The objects include whole classes, attribute and
 * validator collections, field data sources, table name lists, view filters and sortings. Each
 * test compares the objects read back with the ones written, value by value, since these types are
 * compared by their contents here rather than by reference. The last test checks change tracking,
 * which decides what gets written.
 */
using System;
using Mediachase.Velbero.Data;
using Mediachase.Velbero.Data.Meta;
using Mediachase.Velbero.Data.Meta.Management;
using Mediachase.Velbero.Data.Sql;
using Microsoft.Xml.Serialization.GeneratedAssembly;
using Xunit;
using AttributeCollection = Mediachase.Velbero.Data.Meta.Management.AttributeCollection;
using ValidatorCollection = Mediachase.Velbero.Data.Meta.Management.ValidatorCollection;

namespace Tests
{
	/// <summary>
	/// The meta model is stored as XML (the XS* columns that SqlSerializer writes and reads, and the
	/// elements of the schema sync), through McXmlSerializer and the serializer classes.
	/// </summary>
	public class MetaModelXmlTests
	{
		[Fact]
		public void MetaClassKeepsFieldsDataSourcesAttributesAndValidators()
		{
			MetaClass mc = new MetaClass("Task", "Task");
			mc.PluralName = "Tasks";
			mc.TitleFieldName = "Title";
			mc.DataSource.PrimaryTable = "cls_Task";
			mc.DataSource.ExtendedTables.Add("cls_Task_Ex1");
			mc.Attributes.Add("IsSystem", true);
			// The friendly name has non-ASCII characters to show they survive serialization
			// unchanged.
			MetaField title = new MetaField("Title", "Betreff – Größe");
			title.TypeName = MetaFieldType.Text;
			title.IsNullable = true;
			title.DefaultValue = "''";
			title.DataSource.Table = "cls_Task_Ex1";
			title.DataSource.Columns.Add("Title");
			title.Attributes.Add("MaxLength", 100);
			mc.Fields.Add(title);
			Validator validator = new Validator(typeof(StringFieldValidator));
			validator.Params.Add("FieldName", "Title");
			validator.Params.Add("MaxLength", "100");
			mc.Validators.Add(validator);

			// GetString and GetObject take the same serializer type, so the class written is the
			// class read.
			MetaClass back = McXmlSerializer.GetObject<MetaClassSerializer, MetaClass>(McXmlSerializer.GetString<MetaClassSerializer, MetaClass>(mc));

			Assert.Equal(new object[] { "Task", "Tasks", "Title", "cls_Task", "cls_Task_Ex1", true },
				new object[] { back.Name, back.PluralName, back.TitleFieldName, back.DataSource.PrimaryTable, back.DataSource.ExtendedTables[0], back.Attributes["IsSystem"] });
			MetaField field = back.Fields["Title"];
			// Fields read back are attached to the deserialized class as their owner.
			Assert.Same(back, field.Owner);
			// The MaxLength attribute comes back as the int 100, not as text, while validator
			// parameters stay strings.
			Assert.Equal(new object[] { "Betreff – Größe", "Text", true, "''", "cls_Task_Ex1", "Title", 100 },
				new object[] { field.FriendlyName, field.TypeName, field.IsNullable, field.DefaultValue, field.DataSource.Table, field.DataSource.Columns[0], field.Attributes["MaxLength"] });
			Assert.Equal(validator.TypeName, back.Validators[0].TypeName);
			Assert.Equal("100", back.Validators[0].Params["MaxLength"]);
		}

		[Fact]
		public void StoredColumnsReadBackWhatWasWritten()
		{
			// The XS* columns: attributes of any type (null included), validators, a field's data
			// source and a class's extended tables.
			AttributeCollection attributes = new AttributeCollection();
			// A null attribute keeps its key, so ContainsKey is true while the value is null.
			attributes.Add("Empty", null);
			attributes.Add("When", new DateTime(2020, 1, 2, 3, 4, 5));
			// An array of triggers is stored as one attribute and read back typed through
			// GetValue.
			attributes.Add("Triggers", new Trigger[] { new Trigger("OnNew", "", true, false, false, "", "Notify") });
			AttributeCollection attributesBack = McXmlSerializer.GetObject<AttributeCollectionSerializer, AttributeCollection>(
				McXmlSerializer.GetString<AttributeCollectionSerializer, AttributeCollection>(attributes));

			ValidatorCollection validators = new ValidatorCollection();
			validators.Add(new Validator(typeof(IntegerFieldValidator)));
			ValidatorCollection validatorsBack = McXmlSerializer.GetObject<ValidatorCollectionSerializer, ValidatorCollection>(
				McXmlSerializer.GetString<ValidatorCollectionSerializer, ValidatorCollection>(validators));

			MetaFieldDataSource source = new MetaFieldDataSource();
			source.Type = MetaFieldDataSourceType.Expression;
			source.InPrimaryKey = true;
			source.Columns.Add("A");
			MetaFieldDataSource sourceBack = McXmlSerializer.GetObject<MetaFieldDataSourceSerializer, MetaFieldDataSource>(
				McXmlSerializer.GetString<MetaFieldDataSourceSerializer, MetaFieldDataSource>(source));

			StringCollection tables = new StringCollection();
			tables.Add("cls_Task_Ex1");
			tables.Add("cls_Task_Ex2");
			StringCollection tablesBack = McXmlSerializer.GetObject<StringCollectionSerializer, StringCollection>(
				McXmlSerializer.GetString<StringCollectionSerializer, StringCollection>(tables));

			Assert.True(attributesBack.ContainsKey("Empty"));
			Assert.Null(attributesBack["Empty"]);
			Assert.Equal(new DateTime(2020, 1, 2, 3, 4, 5), attributesBack["When"]);
			Assert.Equal("Notify", attributesBack.GetValue<Trigger[]>("Triggers")[0].ActionName);
			Assert.False(attributesBack.GetValue<Trigger[]>("Triggers")[0].Update);
			Assert.Equal(validators[0].TypeName, validatorsBack[0].TypeName);
			Assert.Equal(new object[] { MetaFieldDataSourceType.Expression, true, "A" }, new object[] { sourceBack.Type, sourceBack.InPrimaryKey, sourceBack.Columns[0] });
			// The table names come back in the order they were added.
			Assert.Equal(new[] { "cls_Task_Ex1", "cls_Task_Ex2" }, new System.Collections.Generic.List<string>(tablesBack));
		}

		[Fact]
		public void ViewFiltersAndSortingKeepTheirShape()
		{
			// Covers a plain comparison, an OR block, an interval whose bounds are date templates,
			// and an AND block whose child marks its value as a template.
			FilterElementCollection filters = new FilterElementCollection(
				FilterElement.EqualElement("Title", "a"),
				new OrBlockFilterElement(new FilterElement("Amount", FilterElementType.Greater, 5), FilterElement.IsNullElement("Amount")),
				new IntervalFilterElement("Due", "{DateTime:Today}", true, "{DateTime:TodayEnd}", true),
				new AndBlockFilterElement(new FilterElement("Title", FilterElementType.Contains, "x", true)));
			AvailableSortingCollection sorting = new AvailableSortingCollection();
			SortingElementCollection byTitle = new SortingElementCollection(new SortingElement("Title", SortingElementType.Desc), SortingElement.Ascending("Due"));
			byTitle.Name = "ByTitle";
			sorting.Add(byTitle);
			sorting.Add(new SortingElementCollection(SortingElement.Ascending("Amount")));
			// Index 1 makes the unnamed Amount sorting the default, which sortingBack.Default
			// checks below.
			sorting.DefaultElementIndex = 1;

			FilterElementCollection filtersBack = McXmlSerializer.GetObject<FilterElementCollectionSerializer, FilterElementCollection>(
				McXmlSerializer.GetString<FilterElementCollectionSerializer, FilterElementCollection>(filters));
			AvailableSortingCollection sortingBack = McXmlSerializer.GetObject<AvailableSortingCollectionSerializer, AvailableSortingCollection>(
				McXmlSerializer.GetString<AvailableSortingCollectionSerializer, AvailableSortingCollection>(sorting));

			Assert.Equal(filters.Count, filtersBack.Count);
			for (int i = 0; i < filters.Count; i++)
			{
				Assert.Equal(filters[i].GetType(), filtersBack[i].GetType());
				Assert.Equal(filters[i].Uid, filtersBack[i].Uid);
				// Filters are compared through the text SelectCommandBuilder produces for them,
				// together with their type and Uid.
				Assert.Equal(SelectCommandBuilder.GetFilterElementString(filters[i]), SelectCommandBuilder.GetFilterElementString(filtersBack[i]));
			}
			IntervalFilterElement interval = (IntervalFilterElement)filtersBack[2];
			// The two true flags passed for the interval come back as open left and right bounds.
			Assert.True(interval.IsLeftOpenInterval && interval.IsRightOpenInterval);
			Assert.True(filtersBack[3].ChildElements[0].ValueIsTemplate);

			Assert.Equal(1, sortingBack.DefaultElementIndex);
			Assert.Equal("ByTitle", sortingBack[0].Name);
			// Each sorting element is shown as its source and direction, in the order added.
			Assert.Equal(new[] { "Title Desc", "Due Asc" }, Array.ConvertAll(sortingBack[0].ToArray(), s => s.Source + " " + s.Type));
			Assert.Equal("Amount", sortingBack.Default[0].Source);
		}

		[Fact]
		public void ChangesToFieldsAndDataSourcesAreSeenUntilAccepted()
		{
			// SqlSerializer writes only what reports a change, then accepts it.
			MetaClass mc = new MetaClass("Task", "Task");
			MetaField field = new MetaField("Title", "Title");
			mc.Fields.Add(field);
			// The interface is reached through explicit variables.
			IChangeTracking fieldTracking = field;
			IChangeTracking sourceTracking = mc.DataSource;

			// Accepting first clears whatever state the objects had on creation, so the changes
			// that follow are the only ones seen.
			fieldTracking.AcceptChanges();
			sourceTracking.AcceptChanges();
			Assert.False(fieldTracking.IsChanged);
			Assert.False(sourceTracking.IsChanged);

			// A column added to the field's data source marks the field as changed, and a new
			// extended table marks the class data source.
			field.DataSource.Columns.Add("Title");
			mc.DataSource.ExtendedTables.Add("cls_Task_Ex1");
			Assert.True(fieldTracking.IsChanged);
			Assert.True(sourceTracking.IsChanged);

			fieldTracking.AcceptChanges();
			// After acceptance, a new attribute alone is enough to mark the field changed again.
			field.Attributes.Add("MaxLength", 10);
			Assert.True(fieldTracking.IsChanged);
		}
	}
}
