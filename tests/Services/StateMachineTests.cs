/*
 * Builds, for each test, an in-memory Task class with its state machine references, the classes
 * Task_StateMachine, Task_State and the event types with their tables, and a machine named Simple
 * with the states New, Active and Closed and four transitions. TestService subclasses
 * StateMachineService to set the machine, current state and pending transition directly. The tests
 * cover the machine's lookups, saving and reading back its fields, the read-only copy, refused
 * transitions, and the ordering of next and previous transitions. They also cover the state events
 * around PreSave and the security and event add-ons, which need the services registered from the
 * example configuration.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;
using Mediachase.Velbero.Data;
using Mediachase.Velbero.Data.Meta;
using Mediachase.Velbero.Data.Meta.Management;
using Mediachase.Velbero.Data.Services;
using Mediachase.Velbero.Data.Sql;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The state machine service of 005 over an in-memory class "Task" with its state machine class
	/// Task_StateMachine: a machine New -> Active -> Closed, its transitions, the events of a state
	/// change and the state-aware read filter. Where the code looks a state's id up on the server,
	/// the test ends at the SqlException.
	/// </summary>
	[Collection("BusinessObjectServices")]
	public class StateMachineTests
	{
		private readonly MetaClassManager _model = InMemoryModel.NewModel();
		private readonly MetaClass _task;
		private readonly StateMachine _machine;
		/// <summary>
		/// _stay goes from Active to Active and _back from Active to New; the next and previous
		/// ordering test relies on both.
		/// </summary>
		private readonly StateTransition _start = new StateTransition("Start", "New", "Active");
		private readonly StateTransition _close = new StateTransition("Close", "Active", "Closed");
		private readonly StateTransition _back = new StateTransition("Back", "Active", "New");
		private readonly StateTransition _stay = new StateTransition("Stay", "Active", "Active");

		public StateMachineTests()
		{
			_task = InMemoryModel.AddClass(_model, "Task",
				Reference("mc_StateMachineId", "Task_StateMachine"), Reference("mc_StateId", "Task_State"),
				InMemoryModel.Field("mc_State", MetaFieldType.Text, true));
			InMemoryModel.AddClass(_model, "Task_StateMachine", InMemoryModel.Field("Name", MetaFieldType.Text, false),
				InMemoryModel.Field("States", MetaFieldType.Text, true), InMemoryModel.Field("Transitions", MetaFieldType.Text, true));
			InMemoryModel.AddClass(_model, "Task_State", InMemoryModel.Field("Name", MetaFieldType.Text, false));
			InMemoryModel.AddClass(_model, "Task_EventType", InMemoryModel.Field("Name", MetaFieldType.Text, false));
			InMemoryModel.AddClass(_model, EventService.BaseEventTypeMetaClassName, InMemoryModel.Field("Name", MetaFieldType.Text, false));
			InMemoryModel.Use(_model,
				InMemoryModel.Table("cls_Task", "TaskId", InMemoryModel.Col("mc_StateMachineId", SqlDbType.Int), InMemoryModel.Col("mc_StateId", SqlDbType.Int), InMemoryModel.Col("mc_State", SqlDbType.NVarChar)),
				InMemoryModel.Table("cls_Task_StateMachine", "Task_StateMachineId", InMemoryModel.Col("Name", SqlDbType.NVarChar), InMemoryModel.Col("States", SqlDbType.NVarChar), InMemoryModel.Col("Transitions", SqlDbType.NVarChar)),
				InMemoryModel.Table("cls_Task_State", "Task_StateId", InMemoryModel.Col("Name", SqlDbType.NVarChar)),
				InMemoryModel.Table("cls_Task_EventType", "Task_EventTypeId", InMemoryModel.Col("Name", SqlDbType.NVarChar)),
				InMemoryModel.Table("cls_McEventType", "McEventTypeId", InMemoryModel.Col("Name", SqlDbType.NVarChar)));

			// This machine is built over the Task class, unlike the one over a stored object in
			// SavedMachineReadsBackItsStatesAndTransitions.
			_machine = new StateMachine(_task);
			_machine.Name = "Simple";
			foreach (string name in new[] { "New", "Active", "Closed" })
				_machine.States.Add(new State(name));
			_machine.Transitions.AddRange(new[] { _start, _close, _back, _stay });
		}

		private static MetaField Reference(string name, string toClass)
		{
			MetaField field = InMemoryModel.Field(name, MetaFieldType.Reference, true);
			field.Attributes.Add("MetaClassName", toClass);
			return field;
		}

		/// <summary>
		/// The service of a new Task, given the machine and state that it would load from the server.
		/// </summary>
		private TestService Service(string stateName, StateTransition pending)
		{
			TestService service = new TestService();
			((IBusinessObjectService)service).Init(new BusinessObject(_task));
			// The service gets a read-only copy of the machine; the pending transition may be
			// null.
			service.Use(StateMachine.ReadOnly(_machine), stateName, pending);
			return service;
		}

		private class TestService : StateMachineService
		{
			public void Use(StateMachine machine, string stateName, StateTransition pending)
			{
				// The subclass sets these three properties directly instead of loading them.
				StateMachine = machine;
				CurrentState = machine.GetState(stateName);
				CurrentTransition = pending;
			}
		}

		[Fact]
		public void TransitionsAvailableInAStateAreTheOnesStartingThere()
		{
			// Available transitions follow the order of the Transitions list. Closed and a null
			// state give empty lists, an unknown name gives a null state, and a transition is
			// found by its Uid.
			Assert.Equal(new[] { _close, _back, _stay }, _machine.GetAvailableTransitions(_machine.GetState("Active")));
			Assert.Empty(_machine.GetAvailableTransitions(_machine.GetState("Closed")));
			Assert.Empty(_machine.GetAvailableTransitions(null));
			Assert.Null(_machine.GetState("Gone"));
			Assert.Same(_close, _machine.GetTransition(_close.Uid));
			Assert.Null(_machine.GetTransition(Guid.NewGuid()));
		}

		[Fact]
		public void SavedMachineReadsBackItsStatesAndTransitions()
		{
			MetaObject stored = new MetaObject(StateMachineManager.GetStateMachineMetaClass(_task));
			StateMachine machine = new StateMachine(stored);
			machine.Name = "Simple";
			machine.States.AddRange(_machine.States);
			machine.Transitions.AddRange(new[] { _start, _close });
			// The attribute is added before Save, so the stored XML carries it. The _close
			// instance belongs to this test instance alone.
			_close.Attributes.Add("Color", "red");

			// The XML is in the fields when the object goes to the server.
			Assert.Throws<SqlException>(() => machine.Save());
			// A second machine over the same stored object reads the States and Transitions fields
			// that Save filled before the server call failed.
			StateMachine back = new StateMachine(stored);

			Assert.Equal(new[] { "New", "Active", "Closed" }, Array.ConvertAll(back.States.ToArray(), s => s.Name));
			// The first transition comes back with its Uid, names and no attributes, so Uids
			// survive the round trip.
			Assert.Equal(new object[] { _start.Uid, "Start", "New", "Active", 0 },
				new object[] { back.Transitions[0].Uid, back.Transitions[0].Name, back.Transitions[0].FromStateName, back.Transitions[0].ToStateName, back.Transitions[0].Attributes.Count });
			Assert.Equal(new object[] { _close.Uid, "red" }, new object[] { back.Transitions[1].Uid, back.Transitions[1].Attributes["Color"] });
		}

		[Fact]
		public void ReadOnlyMachineRefusesChangesAndLeavesTheOriginalOpen()
		{
			StateMachine readOnly = StateMachine.ReadOnly(_machine);

			Assert.Equal(3, readOnly.States.Count);
			Assert.Throws<NotSupportedException>(() => readOnly.States.Add(new State("Extra")));
			Assert.Throws<NotSupportedException>(() => readOnly.Transitions.Remove(_start));
			Assert.Throws<NotSupportedException>(() => readOnly.Name = "Other");
			Assert.Throws<NotSupportedException>(() => readOnly.Save());
			Assert.Throws<NotSupportedException>(() => readOnly.Delete());
			// ReadOnly copies the state list: adding to the original afterwards leaves the copy
			// with 3 states.
			_machine.States.Add(new State("Extra"));
			Assert.Equal(3, readOnly.States.Count);
		}

		[Theory]
		[InlineData("from another state")]
		[InlineData("to an unknown state")]
		public void TransitionThatDoesNotFitIsRefused(string fault)
		{
			// The service starts in Active with _stay pending, so the test can see whether the
			// pending transition is reset.
			StateTransition pending = _stay;
			TestService service = Service("Active", pending);
			List<string> raised = new List<string>();
			service.OnMakeTransition += delegate(object sender, StateTransitionEventArgs e) { raised.Add("make " + e.Transition.Name); };
			service.OnResetTransition += delegate(object sender, StateTransitionEventArgs e) { raised.Add("reset " + e.Transition.Name); };

			// _start begins at New rather than Active, while Lose leaves Active for a state the
			// machine does not have.
			StateTransition transition = fault == "from another state" ? _start : new StateTransition("Lose", "Active", "Gone");
			Assert.Throws<ArgumentException>(() => service.MakeTransition(transition));

			// A transition from another state is refused before anything changes; one to an
			// unknown state only after the pending transition was reset.
			if (fault == "from another state")
			{
				Assert.Equal(new string[0], raised);
				Assert.Same(pending, service.CurrentTransition);
			}
			else
			{
				Assert.Equal(new[] { "reset Stay" }, raised);
				Assert.Null(service.CurrentTransition);
			}
			// In both cases the current state stays Active.
			Assert.Equal("Active", service.CurrentState.Name);
		}

		[Fact]
		public void NextAndPreviousTransitionsFollowTheOrderOfTheStates()
		{
			TestService service = Service("Active", null);

			// From Active, the only transition to a state later in the list New, Active, Closed is
			// Close.
			Assert.Equal(new[] { _close }, service.GetNextAvailableTransitions(false));
			// Nearest first: the state itself, then the ones before it.
			Assert.Equal(new[] { _stay, _back }, service.GetPrevAvailableTransitions(false));
			// Given a state name, the result is the transitions from the current state that lead
			// to it: from Active to New, only Back.
			Assert.Equal(new[] { _back }, service.GetAvailableTransitions("New"));
		}

		[Fact]
		public void SavingATransitionRaisesTheStateEventsAroundTheChange()
		{
			// The service starts in New with Start pending, so IsChanged is true before PreSave.
			TestService service = Service("New", _start);
			List<string> raised = new List<string>();
			EventHandler<StateMachineChangedEventArgs> changing = delegate(object sender, StateMachineChangedEventArgs e) { raised.Add("changing " + e.State.Name + " by " + e.Transition.Name); };
			EventHandler<StateMachineChangedEventArgs> changed = delegate(object sender, StateMachineChangedEventArgs e) { raised.Add("changed " + e.State.Name + (e.Transition == null ? "" : " by " + e.Transition.Name)); };
			// StateChanging and StateChanged are static events, so the handlers are removed in
			// finally to keep them from seeing other saves.
			StateMachineManager.StateChanging += changing;
			StateMachineManager.StateChanged += changed;
			try
			{
				Assert.True(((IChangeTracking)service).IsChanged);
				// The new state's id is looked up on the server last.
				Assert.Throws<SqlException>(() => ((IBusinessObjectService)service).PreSave());
			}
			finally
			{
				StateMachineManager.StateChanging -= changing;
				StateMachineManager.StateChanged -= changed;
			}

			// Changing carries the old state New and the transition Start, while Changed carries
			// Active with a null transition. The service has already moved to Active and cleared
			// the pending transition.
			Assert.Equal(new[] { "changing New by Start", "changed Active" }, raised);
			Assert.Equal("Active", service.CurrentState.Name);
			Assert.Null(service.CurrentTransition);
		}

		[Fact]
		public void ReadFilterOfSecuredClassWithStatesTakesTheRightOfTheObjectsState()
		{
			ServiceConfigurationTests.RegisterExampleServices();
			_task.Attributes["InstalledBusinessObjectServices"] = new[] { "McSecurity", StateMachineService.ServiceName };
			DataContext.Current.CurrentUserId = 5;

			SelectCommandBuilder builder = new SelectCommandBuilder(_task.GetTableConfig());
			builder.Build();
			string sql = builder.Script.Text.ToString();

			// With states, the global ACL is left-joined to its per-state rows for the object's
			// machine and state. The global Read = 2 applies when the per-state Read is NULL.
			Assert.Contains("LEFT JOIN cls_Task_GlobalACL_State S ON (G.Task_GlobalACLId = S.GlobalACLId AND S.StateMachineId = [t01].mc_StateMachineId AND S.StateId = [t01].mc_StateId)", sql);
			Assert.Contains("(S.[Read] IS NULL AND G.[Read] = 2)", sql);
			Assert.Contains("t01.TaskId NOT IN", sql);
		}

		/// <summary>
		/// The security add-on of the state machine service creates the read ACL table that the
		/// state-aware read filter reads and the procedure that RecalculateReadAcl runs.
		/// </summary>
		[Fact]
		public void SecurityAddonCreatesTheReadAclOfTheReadFilter()
		{
			ServiceConfigurationTests.RegisterExampleServices();
			_task.Attributes["InstalledBusinessObjectServices"] = new[] { "McSecurity", StateMachineService.ServiceName };
			DataContext.Current.CurrentUserId = 5;
			SelectCommandBuilder builder = new SelectCommandBuilder(_task.GetTableConfig());
			builder.Build();

			// GetReadAclScript is private and static, so it is invoked by reflection with the
			// class and true.
			string script = (string)typeof(StateMachineServiceInstaller).GetMethod("GetReadAclScript", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { _task, true });

			Assert.Contains("SELECT ObjectId FROM cls_Task_ReadACL", builder.Script.Text.ToString());
			Assert.Contains("CREATE TABLE [dbo].[cls_Task_ReadACL] (" + Environment.NewLine + "\t[ObjectId] int NOT NULL," + Environment.NewLine + "\t[PrincipalId] int NULL," + Environment.NewLine + "\t[Read] int NULL", script);
			Assert.Contains("CREATE PROCEDURE [dbo].[mc_cls_Task_RecalculateReadACL]", script);
			// The procedure fills the read ACL with the highest Read value per object and
			// principal from the full ACL view.
			Assert.Contains("SELECT ObjectId, PrincipalId, MAX([Read]) FROM [dbo].[cls_Task_ACL_Full] GROUP BY ObjectId, PrincipalId", script);
		}

		/// <summary>
		/// The full ACL view joins the per-state ACL classes once the add-on has made them, in
		/// either install order: not while McSecurity is installed on a class with McStateMachine
		/// (they come after), but already while McStateMachine is installed on a secured class.
		/// </summary>
		[Fact]
		public void FullAclViewTakesTheStatesOnceTheirAclClassesExist()
		{
			ServiceConfigurationTests.RegisterExampleServices();
			// The private static event field holds the handlers that build the full ACL view, and
			// calling it directly gives the query they produce for Task.
			EventHandler<SecurityQueryCreatingEventArgs> creating = (EventHandler<SecurityQueryCreatingEventArgs>)typeof(Security).GetField("_CreatingFullAclSqlViewQuery", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
			Func<string> view = delegate
			{
				SecurityQueryCreatingEventArgs args = new SecurityQueryCreatingEventArgs(_task, String.Empty, new[] { "Read" }, null);
				creating(null, args);
				return args.Query;
			};

			_task.Attributes["InstalledBusinessObjectServices"] = new[] { StateMachineService.ServiceName };
			// With only McStateMachine installed and no per-state ACL classes, the query comes
			// back null.
			Assert.Null(view());

			// Once the per-state ACL classes exist, the view joins Task_Role_State even with
			// McSecurity alone installed.
			InMemoryModel.AddClass(_model, "Task_GlobalACL_State");
			InMemoryModel.AddClass(_model, "Task_Role_State");
			_task.Attributes["InstalledBusinessObjectServices"] = new[] { "McSecurity" };
			Assert.Contains("LEFT JOIN cls_Task_Role_State S ON", view());
		}

		/// <summary>
		/// Removing the state machine from a class with the event service deletes that class's
		/// state changed event type, not the registered one that the other classes use.
		/// </summary>
		[Fact]
		public void RemovingTheEventAddonDeletesOnlyTheEventTypeOfTheClass()
		{
			ServiceConfigurationTests.RegisterExampleServices();
			// Both services are installed, so uninstalling the state machine also has an event
			// type of Task's to delete.
			_task.Attributes["InstalledBusinessObjectServices"] = new[] { StateMachineService.ServiceName, EventService.ServiceName };
			InMemoryModel.OpenTransaction();

			SqlScript select = InMemoryModel.CaptureSelect(() => BusinessObjectServiceManager.UninstallService(_task, StateMachineService.ServiceName));

			Assert.Contains("FROM [cls_Task_EventType]", select.ToString());
			Assert.Equal(StateMachineService.StateChangedEvent, select.Parameters[0].Value);
		}

		[Fact]
		public void RightsOfAnObjectInAStateAreAskedWithItsStateReferences()
		{
			ServiceConfigurationTests.RegisterExampleServices();
			_task.Attributes["InstalledBusinessObjectServices"] = new[] { "McSecurity", StateMachineService.ServiceName };
			DataContext.Current.CurrentUserId = 5;
			// Seeds Task's registered rights in the cache with Read and Write.
			DataContext.Current.Cache.Insert("Task_RegisteredRights", new[] { "Read", "Write" });
			DataTable table = new DataTable();
			foreach (string column in new[] { "TaskId", "mc_StateMachineId", "mc_StateId", "mc_State" })
				table.Columns.Add(column, typeof(object));
			// One row: id 9, machine reference 2, state reference 3, state name Active.
			table.Rows.Add(9, 2, 3, "Active");
			MetaObject task;
			using (IDataReader reader = table.CreateDataReader())
			{
				reader.Read();
				// The row is read through a data reader, so the MetaObject is loaded as it would
				// be from a query result.
				task = new MetaObject(_task, new CustomTableRow(_task.GetTableConfig(), reader));
			}

			// The references hold PrimaryKeyIds; the query is built from their ids, then sent.
			Assert.Throws<SqlException>(() => Security.GetAllowedRights(task));
		}
	}
}
