using System;
using System.Collections.Generic;

using Mediachase.Velbero.Data.Sql;
using Mediachase.Velbero.Data.Meta;
using Mediachase.Velbero.Data.Meta.Management;

namespace Mediachase.Velbero.Data.Services
{
	/// <summary>
	/// This holds the states before and after a state change.
	/// </summary>
	[Serializable()]
	public class StateMachineEventServiceArgs
	{
		State _prevSate = null;
		State _currentState = null;

		public StateMachineEventServiceArgs() { }

		public StateMachineEventServiceArgs(State prevState, State currentState)
		{
			_prevSate = prevState;
			_currentState = currentState;
		}

		public State PrevState
		{
			get
			{
				return _prevSate;
			}
			set
			{
				_prevSate = value;
			}
		}

		public State CurrentState
		{
			get
			{
				return _currentState;
			}
			set
			{
				_currentState = value;
			}
		}
	}

	public class EventGroup
	{
		Guid _groupId;
		int _creatorId;
		DateTime _created;

		public Guid GroupId
		{
			get { return _groupId; }
		}
		public int CreatorId
		{
			get { return _creatorId; }
		}
		public DateTime Created
		{
			get { return _created; }
		}

		/// <summary>
		/// Events are grouped by place; a place with no events has no list at all.
		/// </summary>
		Dictionary<EventPlace, IList<MetaObject>> _events = new Dictionary<EventPlace, IList<MetaObject>>();

		public IList<MetaObject> this[EventPlace index]
		{
			// This returns null, not an empty list, for a place that has no events yet.
			get
			{
				IList<MetaObject> list = null;
				if (_events.ContainsKey(index))
					list = _events[index];

				return list;
			}
		}

		public IList<MetaObject> HeaderEvents
		{
			get { return this[EventPlace.Header]; }
		}

		public IList<MetaObject> BodyEvents
		{
			get { return this[EventPlace.Body]; }
		}

		public IList<MetaObject> FooterEvents
		{
			get { return this[EventPlace.Footer]; }
		}

		public EventGroup(Guid groupId)
		{
			_groupId = groupId;
		}

		public void AddEvent(MetaObject eventObject, EventPlace place)
		{
			IList<MetaObject> eventList = null;
			if (_events.ContainsKey(place))
				eventList = _events[place];
			else
			{
				eventList = new List<MetaObject>();
				_events[place] = eventList;
			}

			eventList.Add(eventObject);

			// Creator and creation time come from the first event added while the creator id is
			// still 0 or less, so the event must carry "CreatorId" and "Created" values.
			if (_creatorId <= 0)
			{
				_creatorId = (int)eventObject.Properties["CreatorId"].Value;
				_created = (DateTime)eventObject.Properties["Created"].Value;
			}
		}
	}

	/// <summary>
	/// A finite state machine of a meta class: its states in order (the first is the initial one,
	/// the last the final one) and the transitions between them. It is stored as one object of the
	/// class's state machine meta class (see <see cref="StateMachineManager.GetStateMachineMetaClass"/>),
	/// the states and transitions as XML in its "States" and "Transitions" fields.
	/// </summary>
	public class StateMachine
	{
		#region Const
		/// <summary>
		/// NameField
		/// </summary>
		public const string NameFieldName = "Name";
		/// <summary>
		/// StatesField
		/// </summary>
		public const string StatesFieldName = "States";
		/// <summary>
		/// TransitionsField
		/// </summary>
		public const string TransitionsFieldName = "Transitions";
		#endregion

		#region Fields
		private MetaObject _object;
		private bool _isReadOnly = false;
		private Collection<State> _states = new Collection<State>();
		private Collection<StateTransition> _transitions = new Collection<StateTransition>();
		#endregion

		#region .ctor
		/// <summary>
		/// Initializes a new, unsaved instance of the <see cref="StateMachine"/> class.
		/// </summary>
		/// <param name="metaClass">The meta class that uses the state machine.</param>
		public StateMachine(MetaClass metaClass)
			: this(new MetaObject(StateMachineManager.GetStateMachineMetaClass(metaClass)))
		{
		}

		/// <summary>
		/// Loads the state machine with the specified id.
		/// </summary>
		/// <param name="metaClass">The meta class that uses the state machine.</param>
		/// <param name="stateMachineId">The state machine id.</param>
		public StateMachine(MetaClass metaClass, int stateMachineId)
			: this(new MetaObject(StateMachineManager.GetStateMachineMetaClass(metaClass), stateMachineId))
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="StateMachine"/> class from its stored object.
		/// </summary>
		/// <param name="stateMachineObject">The object of the state machine meta class.</param>
		public StateMachine(MetaObject stateMachineObject)
		{
			if (stateMachineObject == null)
				throw new ArgumentNullException("stateMachineObject");

			_object = stateMachineObject;

			string states = (string)_object.Properties[StatesFieldName].Value;
			if (!String.IsNullOrEmpty(states))
				_states.AddRange(McXmlSerializer.GetObject<State[]>(states));

			string transitions = (string)_object.Properties[TransitionsFieldName].Value;
			if (!String.IsNullOrEmpty(transitions))
				_transitions.AddRange(McXmlSerializer.GetObject<StateTransition[]>(transitions));

			_states.Changing += CheckNotReadOnly;
			_transitions.Changing += CheckNotReadOnly;
		}

		/// <summary>
		/// Initializes a read-only copy that shares the states and transitions of the source.
		/// </summary>
		private StateMachine(StateMachine source)
		{
			_object = source._object;
			_states.AddRange(source._states);
			_transitions.AddRange(source._transitions);
			_isReadOnly = true;

			_states.Changing += CheckNotReadOnly;
			_transitions.Changing += CheckNotReadOnly;
		}
		#endregion

		#region Properties
		/// <summary>
		/// Gets the id of the state machine; null until it is saved.
		/// </summary>
		/// <value>The primary key id.</value>
		public int? PrimaryKeyId
		{
			get
			{
				if (_object.PrimaryKeyId.HasValue)
					return (int)_object.PrimaryKeyId.Value;
				return null;
			}
		}

		/// <summary>
		/// Gets or sets the system name of the state machine.
		/// </summary>
		/// <value>The name.</value>
		public string Name
		{
			get { return (string)_object.Properties[NameFieldName].Value; }
			set
			{
				CheckNotReadOnly();
				_object.Properties[NameFieldName].Value = value;
			}
		}

		/// <summary>
		/// Gets the states in order: the first is the initial state, the last the final state.
		/// </summary>
		/// <value>The states.</value>
		public Collection<State> States
		{
			get { return _states; }
		}

		/// <summary>
		/// Gets the transitions.
		/// </summary>
		/// <value>The transitions.</value>
		public Collection<StateTransition> Transitions
		{
			get { return _transitions; }
		}

		/// <summary>
		/// Gets a value indicating whether the state machine can not be changed.
		/// </summary>
		/// <value><c>true</c> if read only; otherwise, <c>false</c>.</value>
		public bool IsReadOnly
		{
			get { return _isReadOnly; }
		}
		#endregion

		#region Methods
		/// <summary>
		/// Gets the state with the specified name.
		/// </summary>
		/// <param name="stateName">The state name.</param>
		/// <returns>The state, or null when the state machine has no such state.</returns>
		public State GetState(string stateName)
		{
			foreach (State state in States)
			{
				if (state.Name == stateName)
					return state;
			}
			return null;
		}

		/// <summary>
		/// Gets the transition with the specified uid.
		/// </summary>
		/// <param name="transitionUid">The transition uid.</param>
		/// <returns>The transition, or null when the state machine has no such transition.</returns>
		public StateTransition GetTransition(Guid transitionUid)
		{
			foreach (StateTransition transition in Transitions)
			{
				if (transition.Uid == transitionUid)
					return transition;
			}
			return null;
		}

		/// <summary>
		/// Gets the transitions that start at the specified state.
		/// </summary>
		/// <param name="state">The state; null gives no transitions.</param>
		/// <returns>The transitions from the state.</returns>
		public StateTransition[] GetAvailableTransitions(State state)
		{
			List<StateTransition> retVal = new List<StateTransition>();

			if (state != null)
			{
				foreach (StateTransition transition in Transitions)
				{
					if (transition.FromStateName == state.Name)
						retVal.Add(transition);
				}
			}

			return retVal.ToArray();
		}

		/// <summary>
		/// Saves the state machine.
		/// </summary>
		public void Save()
		{
			CheckNotReadOnly();

			_object.Properties[StatesFieldName].Value = McXmlSerializer.GetString<State[]>(States.ToArray());
			_object.Properties[TransitionsFieldName].Value = McXmlSerializer.GetString<StateTransition[]>(Transitions.ToArray());
			_object.Save();
		}

		/// <summary>
		/// Deletes the state machine.
		/// </summary>
		public void Delete()
		{
			CheckNotReadOnly();

			_object.Delete();
		}

		/// <summary>
		/// Returns a read-only copy of the state machine: changing its states, transitions or name,
		/// saving or deleting it throws <see cref="NotSupportedException"/>.
		/// </summary>
		/// <param name="stateMachine">The state machine.</param>
		/// <returns>The read-only state machine.</returns>
		public static StateMachine ReadOnly(StateMachine stateMachine)
		{
			if (stateMachine == null)
				throw new ArgumentNullException("stateMachine");

			return new StateMachine(stateMachine);
		}

		private void CheckNotReadOnly()
		{
			if (IsReadOnly)
				throw new NotSupportedException("The state machine is read only.");
		}

		private void CheckNotReadOnly<T>(object sender, CollectionChangedEventArgs<T> e)
		{
			CheckNotReadOnly();
		}
		#endregion
	}
}
