using System;
using System.Collections.Generic;
using System.Text;
using Mediachase.Velbero.Data.Meta;
using Mediachase.Velbero.Data.Meta.Management;
using Mediachase.Velbero.Data.Sql;

namespace Mediachase.Velbero.Data.Services
{
	/// <summary>
	/// Метадата - состояние объекта
	/// </summary>
	public class StateMachineService : IBusinessObjectService, IDisposable, IChangeTracking
	{
		#region Events
		/// <summary>
		/// Occurs when a transition is made
		/// </summary>
		public event StateTransitionEventHandler OnMakeTransition = null;

		/// <summary>
		/// Occurs when a transition is reset
		/// </summary>
		public event StateTransitionEventHandler OnResetTransition = null;
		#endregion

		#region private fields
		/// <summary>
		/// Set once by Init; most members read Owner without a null check, so the service is usable
		/// only after Init.
		/// </summary>
		BusinessObject _owner = null;

		/// <summary>
		/// Non-null only between MakeTransition and PreSave or ResetTransition; it marks a pending,
		/// unsaved state change.
		/// </summary>
		StateTransition _currentTransition = null;

		State _currentState = null;

		StateMachine _stateMachine = null;

		/// <summary>
		/// Cached friendly name; the CurrentState setter clears it so the name never lags behind
		/// the state.
		/// </summary>
		string _currentStateFriendlyName = null;
		#endregion

		#region Constructors
		/// <summary>
		/// Initializes a new instance of the <see cref="StateMachineService"/> class.
		/// </summary>
		public StateMachineService()
		{
		}
		#endregion

		#region Properties
		/// <summary>
		/// Gets or sets the owner.
		/// </summary>
		/// <value>The owner.</value>
		public BusinessObject Owner
		{
			get
            {
                return _owner;
            }
			private set
            {
                _owner = value;
            }
		}

		/// <summary>
		/// Gets the container.
		/// </summary>
		/// <value>The container.</value>
		public string Container
		{
			get
			{
				// A record without a primary key has not been saved yet, so it has no container.
				if (Owner.PrimaryKeyId.HasValue)
					return Owner.ToString();
				else
					return null;
			}
		}

		/// <summary>
		/// Gets the state machine.
		/// </summary>
		/// <value>The state machine.</value>
		public StateMachine StateMachine
		{
			get
			{
				if (_stateMachine == null)
				{
					// Loaded lazily and only once; a record with no mc_StateMachineId yields a
					// null machine, and every caller must allow for that.
					if ((Owner != null) && (Owner.Properties["mc_StateMachineId"].Value != null))
						_stateMachine = StateMachine.ReadOnly(new StateMachine(Owner.GetMetaType(), (int)(PrimaryKeyId)Owner.Properties["mc_StateMachineId"].Value));
				}

				return _stateMachine;
			}
			protected set
			{
				_stateMachine = value;
			}
		}

		/// <summary>
		/// Gets the state of the current.
		/// </summary>
		/// <value>The state of the current.</value>
		public State CurrentState
		{
			get
			{
				if ((StateMachine != null) && (_currentState == null))
				{
					// Falls back to the machine's first state when mc_State is empty or names a
					// state the machine lacks; a machine with no states leaves CurrentState null.
					if (Owner.Properties["mc_State"].Value != null)
						_currentState = StateMachine.GetState((string)Owner.Properties["mc_State"].Value);

					if ((_currentState == null) && (StateMachine.States.Count > 0))
						// Select Start state
						_currentState = StateMachine.States[0];
				}

				return _currentState;
			}
			protected set
			{
				_currentState = value;

				// Reset cached value
				_currentStateFriendlyName = null;
			}
		}

		/// <summary>
		/// Gets the current state friendly name.
		/// </summary>
		/// <value>The current state friendly name.</value>
		public string CurrentStateFriendlyName
		{
			get
			{
				if (_currentStateFriendlyName == null)
				{
					if (CurrentState != null)
					{
						// Get Friendly name by state Name
						MetaObject objState = StateMachineManager.GetState(Owner.GetMetaType(), CurrentState.Name);
						if (objState != null)
							_currentStateFriendlyName = objState.Properties["FriendlyName"].GetValue<string>();
					}
				}
				return _currentStateFriendlyName;
			}
		}

		/// <summary>
		/// Gets the current transition.
		/// </summary>
		/// <value>The current transition.</value>
		public StateTransition CurrentTransition
		{
			get
			{
				return _currentTransition;
			}
			protected set
			{
				_currentTransition = value;
			}
		}
		#endregion

		#region Event Handling Methods
		private void RaiseMakeTransition(StateTransition transition)
		{
			OnMakeTransitionEvent(transition);
		}

		/// <summary>
		/// Raises the <see cref="OnMakeTransition"/> event.
		/// </summary>
		/// <param name="transition">The transition.</param>
		protected virtual void OnMakeTransitionEvent(StateTransition transition)
		{
			if (OnMakeTransition != null)
				OnMakeTransition(this, new StateTransitionEventArgs(transition));
		}

		private void RaiseResetTransition(StateTransition transition)
		{
			OnResetTransitionEvent(transition);
		}

		/// <summary>
		/// Raises the <see cref="OnResetTransition"/> event.
		/// </summary>
		/// <param name="transition">The transition.</param>
		protected virtual void OnResetTransitionEvent(StateTransition transition)
		{
			if (OnResetTransition != null)
				OnResetTransition(this, new StateTransitionEventArgs(transition));
		}
		#endregion

		#region State Methods
		/// <summary>
		/// Makes the transition.
		/// </summary>
		/// <param name="transitionUid">The transition uid.</param>
		public virtual void MakeTransition(Guid transitionUid)
		{
			// An unknown uid gives whatever GetTransition returns, and the overload below
			// dereferences it without a check.
			StateTransition trans = StateMachine.GetTransition(transitionUid);
			MakeTransition(trans);
		}

		/// <summary>
		/// Makes the transition.
		/// </summary>
		/// <param name="transition">The transition.</param>
		public virtual void MakeTransition(StateTransition transition)
		{
			// Check that transition from state equal to current state.
			if (transition.FromStateName != CurrentState.Name)
				throw new ArgumentException(String.Format("Can not make transition '{0}' from state '{1}'.", transition.Name, CurrentState.Name), "transition");

			// Reset transaction
			if (CurrentTransition != null)
				ResetTransition();

			// The target state is validated after any pending transition has been reset, so a
			// failed call still discards the earlier pending one.
			State state = StateMachine.GetState(transition.ToStateName);
			if (state == null)
				throw new ArgumentException(String.Format("Can not make transition '{0}' to unknown state '{1}'.", transition.Name, transition.ToStateName), "transition");

			// Handlers run before CurrentTransition is set, so during the event they still see the
			// previous pending transition, which is null here.
			RaiseMakeTransition(transition);

			// Set new transaction
			CurrentTransition = transition;

			// Mark owner as dirty
			Owner.Properties["mc_StateId"].Value = GetStateId(CurrentTransition.ToStateName);
		}

		/// <summary>
		/// Resets the transition.
		/// </summary>
		public void ResetTransition()
		{
			// Calling this with nothing pending does nothing and raises no event.
			if (CurrentTransition == null)
				return;

			RaiseResetTransition(CurrentTransition);

			// Reset current transaction
			CurrentTransition = null;

			// Mark owner as dirty
			Owner.Properties["mc_StateId"].Value = Owner.Properties["mc_StateId"].OriginalValue;
		}
		#endregion

		#region IBusinessObjectService
		#region Init
		void IBusinessObjectService.Init(BusinessObject Object)
		{
			Owner = Object;

			if (Container != null)
			{
			}
		}
		#endregion

		#region PreSave
		/// <summary>
		/// The order matters: the changing event sees the old state, CurrentState is then advanced
		/// and the transition cleared, and only after that does the changed event fire, with a null
		/// transition.
		/// </summary>
		void IBusinessObjectService.PreSave()
		{
			if (CurrentTransition != null)
			{
				State oldState = CurrentState;

				// Raise Event (Before State Change)
				StateMachineManager.RaiseStateChangingEvent(Owner, new StateMachineChangedEventArgs(CurrentState, CurrentTransition));

				// Set new state (Need to be set Before raising events)
				CurrentState = StateMachine.GetState(CurrentTransition.ToStateName);

				// Reset transaction
				CurrentTransition = null;

				// Raise Event (After State Change)
				StateMachineManager.RaiseStateChangedEvent(Owner, new StateMachineChangedEventArgs(CurrentState, CurrentTransition));

				// Logging the event is optional; records without an EventService skip it silently.
				EventService service = Owner.GetService<EventService>();
				if (service != null)
				{
					// Create Event
					service.CreateEvent(StateChangedEvent, String.Format("State changed from '{0}' to {1}", oldState.Name, CurrentState.Name), new StateMachineEventServiceArgs(oldState, CurrentState));	
				}
			}

			// INFO: Need Here for IsChanged logic (after transition Reset of Before Transition State Changed will be Changed if this functionality not exists)
			if ((StateMachine != null) && (CurrentState != null))
				Owner.Properties["mc_StateId"].Value = GetStateId(CurrentState.Name);
		}

		/// <summary>
		/// Maps a state name to its database id through the record's meta type, for example
		/// "Closed" to the id stored in mc_StateId.
		/// </summary>
		private int GetStateId(string stateName)
		{
			return StateMachineManager.GetStateId(Owner.GetMetaType(), stateName);
		}
		#endregion

		#region Save
		/// <summary>
		/// The owner is saved with its state and role fields, so with security the read ACL of
		/// its class is recalculated.
		/// </summary>
		void IBusinessObjectService.Save()
		{
			StateMachineManager.RefreshReadAcl(Owner.GetMetaType());
		}
		#endregion

		#region Clone
		void IBusinessObjectService.Clone(BusinessObject destObject)
		{

		}
		#endregion

		#region IChangeTracking Members
		bool IChangeTracking.IsChanged
		{
			get
			{
				// A record counts as changed when a transition is pending, or when it was loaded
				// with a state but mc_StateId is still null; PreSave then fills that id in.
				return	// Added
						(CurrentTransition != null) ||
						// LoadFromDB
						((StateMachine != null) && (CurrentState != null) && (Owner.Properties["mc_StateId"].Value == null));
			}
		}

		void IChangeTracking.AcceptChanges()
		{
		}
		#endregion

		#region Delete
		void IBusinessObjectService.Delete()
		{

		}
		#endregion
		#endregion

		#region IDisposable Members
		/// <summary>
		/// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Releases unmanaged and - optionally - managed resources
		/// </summary>
		/// <param name="disposeManageResources">
		/// <c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.
		/// </param>
		protected virtual void Dispose(bool disposeManageResources)
		{
		}
		#endregion

		#region Transitions Fillter Logic
		/// <summary>
		/// Gets the available transitions.
		/// </summary>
		/// <param name="toStateName">Name of to state.</param>
		/// <returns></returns>
		public StateTransition[] GetAvailableTransitions(string toStateName)
		{
			List<StateTransition> arr = new List<StateTransition>(this.GetAvailableTransitions());

			for (int i = arr.Count - 1; i >= 0; i--)
			{
				if (arr[i].ToStateName != toStateName)
				{
					arr.RemoveAt(i);
				}
			}

			return arr.ToArray();
		}

		/// <summary>
		/// Gets the available transitions from the current state with security check.
		/// </summary>
		/// <returns></returns>
		public StateTransition[] GetAvailableTransitions()
		{
			return this.GetAvailableTransitions(true);
		}

		/// <summary>
		/// Tries to get transitions from current state
		/// </summary>
		/// <param name="checkSecurity">if set to <c>true</c> [check security].</param>
		/// <returns></returns>
		public StateTransition[] GetAvailableTransitions(bool checkSecurity)
		{
			if (StateMachine == null)
				return new StateTransition[] { };

			// The ACL filter is skipped when checkSecurity is false, when the McSecurity service
			// is absent, or when the current user is the system user.
			if (checkSecurity && BusinessObjectServiceManager.IsServiceInstalled(Owner.GetMetaType(), "McSecurity") && Security.CurrentUserId != Security.SystemUser)
			{
				// Get available transitions
				List<StateTransition> transitions = new List<StateTransition>(StateMachine.GetAvailableTransitions(CurrentState));

				// Get allowed states from States ACLs Table
				List<string> states = GetAvailableStatesFromSecurity();

				// Walks backward so RemoveAt does not shift indexes that have not been visited
				// yet.
				for (int i = transitions.Count - 1; i >= 0; i--)
				{
					if (!states.Contains(transitions[i].ToStateName))
					{
						// Remove transitions
						transitions.RemoveAt(i);
					}
				}

				return transitions.ToArray();
			}
			else
				return StateMachine.GetAvailableTransitions(CurrentState);
		}

		/// <summary>
		/// Doubles ']' so a state name stays inside its bracketed SQL identifier; for example, a]b
		/// becomes [a]]b].
		/// </summary>
		private static string EscapeName(string name)
		{
			return name == null ? name : name.Replace("]", "]]");
		}

		/// <summary>
		/// Returns the states whose ACL value is exactly 2 for the current user's groups, taken
		/// over both global ACLs and per-record role assignments. It needs mc_StateId and
		/// PrimaryKeyId to hold values, or the casts and .Value throw.
		/// </summary>
		private List<string> GetAvailableStatesFromSecurity()
		{
			int StateMachineId = (int)(PrimaryKeyId)Owner.Properties["mc_StateMachineId"].Value;
			int StateId = (int)(PrimaryKeyId)Owner.Properties["mc_StateId"].Value;

			string groups = Security.GetPrincipalGroups(Security.CurrentUserId);

			#region Create SQL Script with dynamic columns
			StringBuilder sb = new StringBuilder();

			sb.AppendFormat("SELECT{0}", Environment.NewLine);
			bool first = true;
			foreach (State state in StateMachine.States)
			{
				if (!first)
					sb.Append(", ");
				else
					first = false;

				// One column per state; MAX merges the rows from every matching principal into a
				// single row.
				sb.AppendFormat("MAX([{0}]) AS [{0}]", EscapeName(state.Name));
			}
			sb.AppendFormat("FROM{0}", Environment.NewLine);
			sb.AppendFormat("({0}", Environment.NewLine);
			// Global ACL rows are not tied to a record, so their ObjectId is null, which keeps the
			// UNION ALL column lists aligned.
			sb.AppendFormat("    SELECT G.PrincipalId, null AS ObjectId{0}", Environment.NewLine);
			foreach (State state in StateMachine.States)
				sb.AppendFormat(", S.[{1}]", Environment.NewLine, EscapeName(state.Name));
			sb.Append(Environment.NewLine);
			sb.AppendFormat("    FROM cls_{1}_GlobalACL G{0}", Environment.NewLine, Owner.GetMetaType().Name);
			sb.AppendFormat("    JOIN cls_{1}_GlobalACL_State S ON (G.{1}_GlobalACLId = ", Environment.NewLine, Owner.GetMetaType().Name);
			sb.AppendFormat("    S.GlobalACLId AND S.StateMachineId = {1} AND S.StateId = {2}){0}", Environment.NewLine, StateMachineId, StateId);
			// The groups string is inserted as-is into the IN list, so it must already be a
			// comma-separated list of ids.
			sb.AppendFormat("    WHERE PrincipalId IN ({1}){0}", Environment.NewLine, groups);
			sb.AppendFormat("    UNION ALL{0}", Environment.NewLine);
			sb.AppendFormat("    SELECT P.PrincipalId, P.ObjectId{0}", Environment.NewLine);
			foreach (State state in StateMachine.States)
				sb.AppendFormat(", S.[{1}]", Environment.NewLine, EscapeName(state.Name));
			sb.Append(Environment.NewLine);
			sb.AppendFormat("    FROM cls_{1}_Role R{0}", Environment.NewLine, Owner.GetMetaType().Name);
			sb.AppendFormat("    JOIN cls_{1}_Role_Principal P ON (R.{1}_RoleId = P.RoleId){0}", Environment.NewLine, Owner.GetMetaType().Name);
			sb.AppendFormat("    JOIN cls_{1}_Role_State S ON (R.{1}_RoleId = S.RoleId AND ", Environment.NewLine, Owner.GetMetaType().Name);
			sb.AppendFormat("    S.StateMachineId = {1} AND S.StateId = {2}){0}", Environment.NewLine, StateMachineId, StateId);
			sb.AppendFormat("    WHERE P.ObjectId = {1} AND{0}", Environment.NewLine, Owner.PrimaryKeyId.Value);
			sb.AppendFormat("    P.PrincipalId IN ({1}){0}", Environment.NewLine, groups);
			sb.AppendFormat(") A");

			#endregion

			List<string> newList = new List<string>();

			using (System.Data.IDataReader reader = SqlHelper.ExecuteReader(SqlContext.Current, System.Data.CommandType.Text, sb.ToString()))
			{
				// When no principal matches, MAX still returns a single row of NULLs, so the
				// result is empty rather than missing.
				if (reader.Read())
				{
					foreach (State state in StateMachine.States)
					{
						if (reader[state.Name] != DBNull.Value && (int)reader[state.Name] == 2)
						{
							// Add State
							newList.Add(state.Name);
						}
					}
				}
			}
			return newList;
		}

		#region GetNextAvailable/PrevTransitions
		/// <summary>
		/// Gets the next transition state.
		/// </summary>
		/// <returns></returns>
		public StateTransition[] GetNextAvailableTransitions()
		{
			return this.GetNextAvailableTransitions(true);
		}

		/// <summary>
		/// Gets the next transition state.
		/// </summary>
		/// <returns></returns>
		public StateTransition[] GetNextAvailableTransitions(bool checkSecurity)
		{
			StateTransition[] arr = this.GetAvailableTransitions(checkSecurity);

			if (arr.Length == 0)
				return arr;

			List<StateTransition> nexttransitions = new List<StateTransition>();

			bool bNext = false;
			// Keeps the transitions whose target state comes after the current state in
			// StateMachine.States order. For states A, B, C with current B, only targets in C
			// qualify.
			foreach (State st in StateMachine.States)
			{
				if (bNext)
				{
					foreach (StateTransition trans in arr)
					{
						if (trans.ToStateName == st.Name)
							nexttransitions.Add(trans);
					}
				}

				// Matches by reference, so CurrentState must be the instance held in
				// StateMachine.States; otherwise nothing is treated as next.
				if (object.ReferenceEquals(st, CurrentState))
				{
					bNext = true;
				}
			}

			return nexttransitions.ToArray();
		}

		/// <summary>
		/// Gets the prevs transition state.
		/// </summary>
		/// <returns></returns>
		public StateTransition[] GetPrevAvailableTransitions()
		{
			return this.GetPrevAvailableTransitions(true);
		}

		/// <summary>
		/// Gets the prevs transition state.
		/// </summary>
		/// <returns></returns>
		public StateTransition[] GetPrevAvailableTransitions(bool checkSecurity)
		{
			StateTransition[] arr = this.GetAvailableTransitions(checkSecurity);

			if (arr.Length == 0)
				return arr;

			List<StateTransition> nexttransitions = new List<StateTransition>();
			bool bNext = false;
			// Takes targets up to and including the current state, then reverses them so the
			// nearest earlier state comes first. For A, B, C with current C, the order is C, B, A.
			foreach (State st in StateMachine.States)
			{
				if (!bNext)
				{
					foreach (StateTransition trans in arr)
					{
						if (trans.ToStateName == st.Name)
							nexttransitions.Add(trans);
					}
				}
				if (object.ReferenceEquals(st, CurrentState))
				{
					bNext = true;
					break;
				}
			}

			nexttransitions.Reverse();

			return nexttransitions.ToArray();
		}
		#endregion
		#endregion

		/// <summary>
		/// Gets the name.
		/// </summary>
		/// <value>The name.</value>
		public const string ServiceName = "McStateMachine";
		/// <summary>
		/// Gets the state changed event.
		/// </summary>
		/// <value>The state changed event.</value>
		public const string StateChangedEvent = "Mediachase_StateChanged";
	}
}
