using System.Data;
using Mediachase.Velbero.Data;
using Mediachase.Velbero.Data.Meta;
using Mediachase.Velbero.Data.Meta.Management;
using Mediachase.Velbero.Data.Sql;
using Xunit;

namespace Tests
{
	/// <summary>
	/// A view lists its class with its own filters, card and default sorting added to the caller's.
	/// The class Task has a card field "Kind"; its card class Vip keeps its columns in cls_Vip.
	/// </summary>
	public class MetaViewTests
	{
		private readonly MetaClass _task;
		private readonly MetaView _view;

		public MetaViewTests()
		{
			MetaClassManager model = InMemoryModel.NewModel();
			// Registered before the Kind field names it.
			model.RegisteredTypes.Add(new MetaFieldType(MetaFieldType.Card, McDataType.Card));
			_task = InMemoryModel.AddClass(model, "Task", InMemoryModel.Field("Title", MetaFieldType.Text, true), InMemoryModel.Field("Kind", MetaFieldType.Card, true));
			MetaField owner = InMemoryModel.Field("TaskId", MetaFieldType.Reference, false);
			owner.Attributes.Add("MetaClassName", "Task");
			MetaClass vip = InMemoryModel.AddClass(model, "Vip", owner, InMemoryModel.Field("Level", MetaFieldType.Integer, true));
			// These two attributes make Vip a card of Task.
			vip.Attributes.Add("IsCard", true);
			vip.Attributes.Add("OwnerMetaClass", "Task");
			InMemoryModel.Use(model,
				InMemoryModel.Table("cls_Task", "TaskId", InMemoryModel.Col("Title", SqlDbType.NVarChar), InMemoryModel.Col("Kind", SqlDbType.NVarChar)),
				InMemoryModel.Table("cls_Vip", "VipId", InMemoryModel.Col("TaskId", SqlDbType.Int), InMemoryModel.Col("Level", SqlDbType.Int)));

			_view = new MetaView(_task, "VipTasks", "VIP tasks");
			_view.Card = vip;
			_view.Filters.Add(FilterElement.IsNotNullElement("Title"));
			_view.Sorting.Add(new SortingElementCollection(SortingElement.Ascending("Title")));
			model.MetaViews.Add(_view);
		}

		[Fact]
		public void ViewListAddsItsCardFiltersAndSorting()
		{
			SqlScript select = InMemoryModel.CaptureSelect(() => _view.List(
				new FilterElementCollection(FilterElement.EqualElement("Title", "a")),
				new SortingElementCollection(SortingElement.Ascending("TaskId"))));

			string sql = select.ToString();
			// Card columns are aliased as card, class name, underscore, field. The join alias is
			// not fixed, so the pattern captures it.
			Assert.Matches(@"\[(t\d+)\]\.\[Level\] AS \[cardVip_Level\](.|\n)*LEFT JOIN \[cls_Vip\] AS \[\1\] ON \[t01\]\.\[TaskId\] = \[\1\]\.\[TaskId\]", sql);
			// The card condition comes first, then the caller's filters, then the view's own.
			Assert.Contains("WHERE ([t01].[Kind]=@Param0) AND ([t01].[Title]=@Param1) AND ([t01].[Title] IS NOT NULL)", sql);
			// The view's sorting comes first, the caller's after it.
			Assert.Contains("ORDER BY [t01].[Title],[t01].[TaskId]", sql);
			Assert.Equal("Vip", select.Parameters[0].Value);
		}

		[Fact]
		public void SortingAskedForOverridesTheViewsWithoutChangingIt()
		{
			SqlScript select = InMemoryModel.CaptureSelect(() => _view.List(
				new FilterElementCollection(),
				new SortingElementCollection(new SortingElement("Title", SortingElementType.Desc))));

			Assert.Contains("ORDER BY [t01].[Title] DESC", select.ToString());
			// The override applies to that query only; the view still sorts ascending.
			Assert.Equal(SortingElementType.Asc, _view.Sorting.Default[0].Type);
		}
	}
}
