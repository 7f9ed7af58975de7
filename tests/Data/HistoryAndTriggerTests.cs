using System;
using System.Collections.Generic;
using System.Data;
using Mediachase.Velbero.Data;
using Mediachase.Velbero.Data.Meta;
using Mediachase.Velbero.Data.Meta.Management;
using Microsoft.Xml.Serialization.GeneratedAssembly;
using Xunit;
using AttributeCollection = Mediachase.Velbero.Data.Meta.Management.AttributeCollection;

namespace Tests
{
	/// <summary>
	/// History settings and triggers live in the attributes of a meta class.
	/// </summary>
	public class HistoryAndTriggerTests
	{
		private readonly MetaClass _task;

		public HistoryAndTriggerTests()
		{
			MetaClassManager model = InMemoryModel.NewModel();
			MetaField orders = InMemoryModel.Field("Subtasks", MetaFieldType.BackReference, true);
			_task = InMemoryModel.AddClass(model, "Task", InMemoryModel.Field("Title", MetaFieldType.Text, true), InMemoryModel.Field("Attachment", MetaFieldType.File, true), orders);
			InMemoryModel.Use(model, InMemoryModel.Table("cls_Task", "TaskId", InMemoryModel.Col("Title", SqlDbType.NVarChar), InMemoryModel.Col("Attachment", SqlDbType.Int)));
		}

		[Fact]
		public void HistoryKeepsSelectedFieldsThatStillExist()
		{
			HistoryMetaClassInfo info = new HistoryMetaClassInfo();
			info.SelectedFields.Add("Title");
			info.SelectedFields.Add("Removed");
			AttributeCollection stored = new AttributeCollection();
			stored.Add(HistoryManager.InfoAttribute, info);
			_task.Attributes = McXmlSerializer.GetObject<AttributeCollectionSerializer, AttributeCollection>(
				McXmlSerializer.GetString<AttributeCollectionSerializer, AttributeCollection>(stored));

			Assert.Equal(new[] { "Title" }, HistoryManager.GetInfo(_task).SelectedFields.ToArray());
			Assert.Equal("Task_History", HistoryManager.GetHistoryMetaClassName("Task"));
			Assert.False(HistoryManager.MetaClassIsHistory(_task));
		}

		[Theory]
		[InlineData("Title", true)]
		[InlineData("TaskId", false)]
		[InlineData("Attachment", false)]
		[InlineData("Subtasks", false)]
		public void HistoryCoversPlainFieldsOnly(string field, bool supported)
		{
			Assert.Equal(supported, HistoryManager.IsSupportedField("Task", field));
		}

		[Fact]
		public void TriggerMethodsAreFoundByTheirAttributes()
		{
			TriggerMethodInfo condition = TriggerManager.GetConditionMethod("Tests.AmountAbove");

			Assert.Equal(TriggerMethodType.Condition, condition.MethodType);
			Assert.Equal("The amount is above the limit.", condition.Description);
			Assert.Equal(typeof(double), condition.InParameters[0].ParameterType);
			Assert.Equal(TriggerMethodType.Action, TriggerManager.GetActionMethod("Tests.Notify").MethodType);
			Assert.Null(TriggerManager.GetActionMethod("Tests.AmountAbove"));
		}

		[Fact]
		public void TriggersOfTheObjectsStateHaveTheirConditionChecked()
		{
			TriggerMethods.CheckedLimits = new List<double>();
			Trigger onCreate = new Trigger("OnCreate", "", true, false, false, "Tests.AmountAbove", "Tests.Notify");
			onCreate.ConditionInParameters.Add("10");
			Trigger onUpdate = new Trigger("OnUpdate", "", false, true, false, "Tests.AmountAbove", "Tests.Notify");
			onUpdate.ConditionInParameters.Add("20");
			_task.Attributes.Add("Triggers", new[] { onCreate, onUpdate });
			MetaObject task = new MetaObject(_task);

			TriggerManager.Register(task);
			TriggerManager.Register(task);
			TriggerManager.CallTriggers(Guid.NewGuid());

			Assert.Equal(new[] { 10.0 }, TriggerMethods.CheckedLimits);
			Assert.False(TriggerManager.IsRegistered(task));
		}
	}

	/// <summary>
	/// A condition and an action that TriggerManager finds by their attributes in loaded assemblies.
	/// </summary>
	internal static class TriggerMethods
	{
		[ThreadStatic]
		public static List<double> CheckedLimits;

		[TriggerCondition("Tests.AmountAbove", "The amount is above the limit.")]
		public static bool AmountAbove(double limit)
		{
			CheckedLimits.Add(limit);
			return false;
		}

		[TriggerAction("Tests.Notify")]
		public static void Notify(string text)
		{
		}
	}
}
