/*
 * Carries the StateTransition passed to its constructor to event handlers through the read-only
 * Transition property.
 */
using System;

namespace Mediachase.Velbero.Data.Services
{
	public class StateTransitionEventArgs : EventArgs
	{
		private StateTransition _transition;

		public StateTransitionEventArgs(StateTransition transition)
		{
			_transition = transition;
		}

		public StateTransition Transition
		{
			get { return _transition; }
		}
	}
}
