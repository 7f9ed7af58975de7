/*
 * Tests the history and trigger services on an in-memory model holding a Task class and its
 * Task_History class. xUnit builds a new instance for each test, and the constructor makes a new
 * model and a new current DataContext each time. Calls that reach SQL Server fail on the refused
 * connection with SqlException, but only after their in-memory steps have run. The tests therefore
 * check what those steps leave behind: fields added to the history class, and versions queued for
 * the triggers. The trigger tests use the TriggerMethods condition and action, and read its
 * thread-static list to see which conditions ran.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Mediachase.Velbero.Data;
using Mediachase.Velbero.Data.Meta;
using Mediachase.Velbero.Data.Meta.Management;
using Mediachase.Velbero.Data.Sql;
using Microsoft.Xml.Serialization.GeneratedAssembly;
using Xunit;
using AttributeCollection = Mediachase.Velbero.Data.Meta.Management.AttributeCollection;

namespace Tests
{
	/// <summary>
	/// History settings and triggers live in the attributes of a meta class; the McHistory service
	/// keeps the history class in step with its class and writes the versions.
	/// </summary>
	[Collection("BusinessObjectServices")]
	public class HistoryAndTriggerTests
	{
		/// <summary>
		/// The class being versioned. Its table has Title and Attachment columns but no column for
		/// the Subtasks back reference.
		/// </summary>
		private readonly MetaClass _task;
		/// <summary>
		/// The history class, paired with Task by the name "Task_History". Its ObjectId field holds
		/// the key of the task a version belongs to.
		/// </summary>
		private readonly MetaClass _history;

		public HistoryAndTriggerTests()
		{
			MetaClassManager model = InMemoryModel.NewModel();
			MetaField orders = InMemoryModel.Field("Subtasks", MetaFieldType.BackReference, true);
			_task = InMemoryModel.AddClass(model, "Task", InMemoryModel.Field("Title", MetaFieldType.Text, true), InMemoryModel.Field("Attachment", MetaFieldType.File, true), orders);
			_history = InMemoryModel.AddClass(model, "Task_History", InMemoryModel.Field("ObjectId", MetaFieldType.Integer, false), InMemoryModel.Field("Title", MetaFieldType.Text, true));
			InMemoryModel.Use(model, InMemoryModel.Table("cls_Task", "TaskId", InMemoryModel.Col("Title", SqlDbType.NVarChar), InMemoryModel.Col("Attachment", SqlDbType.Int)),
				InMemoryModel.Table("cls_Task_History", "Task_HistoryId", InMemoryModel.Col("ObjectId", SqlDbType.Int), InMemoryModel.Col("Title", SqlDbType.NVarChar)));
		}

		[Fact]
		public void HistoryKeepsSelectedFieldsThatStillExist()
		{
			HistoryMetaClassInfo info = new HistoryMetaClassInfo();
			info.SelectedFields.Add("Title");
			info.SelectedFields.Add("Removed");
			AttributeCollection stored = new AttributeCollection();
			stored.Add(HistoryManager.InfoAttribute, info);
			// The attributes go through an XML round trip, as a stored class's would, so the
			// settings are read from the serialized form and not from the object built above.
			_task.Attributes = McXmlSerializer.GetObject<AttributeCollectionSerializer, AttributeCollection>(
				McXmlSerializer.GetString<AttributeCollectionSerializer, AttributeCollection>(stored));

			// "Removed" is no field of Task, so GetInfo drops it and only Title is left.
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
			// Only plain fields qualify: the key, a file and a back reference are all refused.
			Assert.Equal(supported, HistoryManager.IsSupportedField("Task", field));
		}

		[Fact]
		public void HistoryClassTakesTheSupportedFieldsAddedToItsClass()
		{
			// With the services registered and History installed on Task, creating a field on Task
			// reaches the history service too.
			ServiceConfigurationTests.RegisterExampleServices();
			_task.Attributes["InstalledBusinessObjectServices"] = new[] { HistoryService.ServiceName };
			// Both field types name ColumnlessFieldInstaller, so creating their fields adds no
			// column and the work stays in memory.
			DataContext.Current.MetaModel.RegisteredTypes.Add(ColumnlessType("ColumnlessText", McDataType.String));
			DataContext.Current.MetaModel.RegisteredTypes.Add(ColumnlessType("ColumnlessFile", McDataType.File));
			// The model edits join this serverless transaction, so they run up to the point where
			// the model is saved.
			InMemoryModel.OpenTransaction();

			// The model itself is saved on the server, last.
			Assert.Throws<SqlException>(() => _task.CreateMetaField("Note", "Note", "ColumnlessText", new AttributeCollection()));
			Assert.Throws<SqlException>(() => _task.CreateMetaField("Scan", "Scan", "ColumnlessFile", new AttributeCollection()));

			// Note, a text field, is copied to the history class and marked as a system field;
			// Scan, a file field, is not copied, by the supported-field rule above.
			Assert.True(_history.Fields["Note"].Attributes.GetValue<bool>("IsSystem"));
			Assert.False(_history.Fields.Contains("Scan"));
		}

		[Fact]
		public void SavingAChangedObjectWritesAVersionOfTheSelectedFields()
		{
			ServiceConfigurationTests.RegisterExampleServices();
			_task.Attributes["InstalledBusinessObjectServices"] = new[] { HistoryService.ServiceName };
			HistoryMetaClassInfo info = new HistoryMetaClassInfo();
			info.SelectedFields.Add("Title");
			_task.Attributes.Add(HistoryManager.InfoAttribute, info);
			// Loaded with key 9 and title Draft, then retitled, so the object is modified and
			// there is a version to write.
			CustomTableRow row = new CustomTableRow(_task.GetTableConfig());
			row.Load(new Dictionary<string, object> { { "TaskId", 9 }, { "Title", "Draft" } });
			BusinessObject task = new BusinessObject(_task, row, MetaObjectOptions.Default);
			task.Properties["Title"].Value = "Final";
			InMemoryModel.OpenTransaction();

			// The task's row is written on the server, then the version (after it, with the task's key).
			Assert.Throws<SqlException>(() => task.Save());
			// The history service's Save runs after the task's row is written; it also fails at
			// the server, but only after the version has been queued.
			Assert.Throws<SqlException>(() => ((IBusinessObjectService)task.GetService<HistoryService>()).Save());

			// The version is queued for the triggers before its row is written.
			MetaObject version = DataContext.Current.Attributes.GetValue<List<TriggerParameter>>("McTriggerParameterList")
				.Find(p => p.MetaObject.GetMetaType() == _history).MetaObject;
			// ObjectId is the task's key, 9; Title carries the changed value, Final, not Draft.
			Assert.Equal(9, version.Properties["ObjectId"].Value);
			Assert.Equal("Final", version.Properties["Title"].Value);
		}

		private static MetaFieldType ColumnlessType(string name, McDataType dataType)
		{
			// The "_InstallerType" attribute names the installer by its assembly-qualified type
			// name.
			MetaFieldType type = new MetaFieldType(name, dataType);
			type.Attributes.Add("_InstallerType", typeof(ColumnlessFieldInstaller).AssemblyQualifiedName);
			return type;
		}

		[Fact]
		public void TriggerMethodsAreFoundByTheirAttributes()
		{
			// The lookup goes by the names given in TriggerCondition and TriggerAction on
			// TriggerMethods.
			TriggerMethodInfo condition = TriggerManager.GetConditionMethod("Tests.AmountAbove");

			Assert.Equal(TriggerMethodType.Condition, condition.MethodType);
			Assert.Equal("The amount is above the limit.", condition.Description);
			// Parameter types come from the method signature: AmountAbove takes a double.
			Assert.Equal(typeof(double), condition.InParameters[0].ParameterType);
			Assert.Equal(TriggerMethodType.Action, TriggerManager.GetActionMethod("Tests.Notify").MethodType);
			// A condition's name is not found among the actions.
			Assert.Null(TriggerManager.GetActionMethod("Tests.AmountAbove"));
		}

		[Fact]
		public void TriggersOfTheObjectsStateHaveTheirConditionChecked()
		{
			// The list is thread-static, so it must be assigned before any trigger runs on this
			// thread.
			TriggerMethods.CheckedLimits = new List<double>();
			Trigger onCreate = new Trigger("OnCreate", "", true, false, false, "Tests.AmountAbove", "Tests.Notify");
			// The limit is given as a string and reaches AmountAbove as the double 10.
			onCreate.ConditionInParameters.Add("10");
			Trigger onUpdate = new Trigger("OnUpdate", "", false, true, false, "Tests.AmountAbove", "Tests.Notify");
			onUpdate.ConditionInParameters.Add("20");
			_task.Attributes.Add("Triggers", new[] { onCreate, onUpdate });
			MetaObject task = new MetaObject(_task);

			TriggerManager.Register(task);
			// Registering the same object twice still runs its triggers once.
			TriggerManager.Register(task);
			TriggerManager.CallTriggers(Guid.NewGuid());

			// A new object only runs OnCreate, so only the limit 10 is checked; the OnUpdate
			// limit, 20, never appears.
			Assert.Equal(new[] { 10.0 }, TriggerMethods.CheckedLimits);
			Assert.False(TriggerManager.IsRegistered(task));
		}

		/// <summary>
		/// A trigger that fails on an object leaves no trace of it: the next commit that touches the
		/// object runs its triggers again and fails the same way, not as a recursion.
		/// </summary>
		[Fact]
		public void AFailingTriggerDoesNotBlockTheObjectsLaterCommits()
		{
			TriggerMethods.CheckedLimits = new List<double>();
			Trigger onCreate = new Trigger("OnCreate", "", true, false, false, "Tests.AmountAbove", "Tests.Notify");
			// "ten" is no number for AmountAbove's double parameter, so CallTriggers throws.
			onCreate.ConditionInParameters.Add("ten");
			_task.Attributes.Add("Triggers", new[] { onCreate });
			MetaObject task = new MetaObject(_task);

			TriggerManager.Register(task);
			Exception first = Record.Exception(() => TriggerManager.CallTriggers(Guid.NewGuid()));
			// After the failure the object registers again as if it were new.
			TriggerManager.Register(task);
			Exception second = Record.Exception(() => TriggerManager.CallTriggers(Guid.NewGuid()));

			Assert.NotNull(first);
			// The second commit fails with the same exception type as the first.
			Assert.Equal(first.GetType(), second.GetType());
		}
	}

	/// <summary>
	/// The installer of a field type whose fields get no column, so that they are made in memory.
	/// </summary>
	internal class ColumnlessFieldInstaller : IMetaFieldInstaller
	{
		/// <summary>
		/// Every method is empty, so fields of a type using this installer get no data source and
		/// no validators.
		/// </summary>
		public void AssignDataSource(MetaField field) { }
		public void AssignValidators(MetaField field) { }
		public void UpdateDataSource(MetaField field) { }
		public void UpdateValidators(MetaField field) { }
		public void RemoveDataSource(MetaClass owner, MetaField field) { }
		public void RemoveValidators(MetaClass owner, MetaField field) { }
	}

	/// <summary>
	/// A condition and an action that TriggerManager finds by their attributes in loaded assemblies.
	/// </summary>
	internal static class TriggerMethods
	{
		/// <summary>
		/// ThreadStatic gives each thread its own list, which stays null on a thread until a test
		/// assigns it.
		/// </summary>
		[ThreadStatic]
		public static List<double> CheckedLimits;

		[TriggerCondition("Tests.AmountAbove", "The amount is above the limit.")]
		public static bool AmountAbove(double limit)
		{
			// Records every limit it is asked about and returns false, so the condition never
			// holds.
			CheckedLimits.Add(limit);
			return false;
		}

		/// <summary>
		/// Notify does nothing; it only has to be found as an action.
		/// </summary>
		[TriggerAction("Tests.Notify")]
		public static void Notify(string text)
		{
		}
	}
}
