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
}
