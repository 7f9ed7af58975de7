using System;

namespace Mediachase.Velbero.Data.Services
{
	/// <summary>
	/// Carries the state and the transition of a state change (see <see cref="StateMachineManager.StateChanging"/>
	/// and <see cref="StateMachineManager.StateChanged"/>).
	/// </summary>
	public class StateMachineChangedEventArgs : EventArgs
	{
		private State _state;
		private StateTransition _transition;

		/// <summary>
		/// Initializes a new instance of the <see cref="StateMachineChangedEventArgs"/> class.
		/// </summary>
		/// <param name="state">The state.</param>
		/// <param name="transition">The transition.</param>
		public StateMachineChangedEventArgs(State state, StateTransition transition)
		{
			_state = state;
			_transition = transition;
		}

		/// <summary>
		/// Gets the state: before the change while it is changing, after it once changed.
		/// </summary>
		/// <value>The state.</value>
		public State State
		{
			get { return _state; }
		}

		/// <summary>
		/// Gets the transition being made; null once the change is made.
		/// </summary>
		/// <value>The transition.</value>
		public StateTransition Transition
		{
			get { return _transition; }
		}
	}
}
