namespace Mediachase.Velbero.Data.Services
{
	/// <summary>
	/// Represents the method that handles a transition made or reset on a <see cref="StateMachineService"/>.
	/// </summary>
	/// <param name="sender">The state machine service.</param>
	/// <param name="e">The <see cref="StateTransitionEventArgs"/> carrying the transition.</param>
	public delegate void StateTransitionEventHandler(object sender, StateTransitionEventArgs e);
}
