using System;
using Mediachase.Velbero.Data.Meta;

namespace Mediachase.Velbero.Data.Services
{
    /// <summary>
    /// Metadata - FormBlock Attribute
    /// </summary>
    public class StateMachineFormBlock : BusinessObjectRequestFormBlock
	{
		/// <summary>
		/// Key to get/set States in FormBlock.
		/// </summary>
		[Obsolete]
		public const string StatesKey = "Mediachase.StateMachine.States";

		/// <summary>
		/// Key to get/set Transitions in FormBlock.
		/// </summary>
		[Obsolete]
		public const string TransitionsKey = "Mediachase.StateMachine.Transitions";

		/// <summary>
		/// Key to get/set current StateMachine Id in FormBlock.
		/// </summary>
		public const string StateMachineIdKey = "Mediachase.StateMachine.StateMachineId";

		/// <summary>
		/// Key to get/set Initial State in FormBlock.
		/// </summary>
		public const string InitialStateKey = "Mediachase.StateMachine.InitialState";

		#region Public Properties
		/// <summary>
		/// Gets or sets the state machine Id.
		/// </summary>
		/// <value>The state machine.</value>
		public int StateMachineId
		{
			// Returns -1 when the form holds no state machine id.
			get { return GetFormItem<int>(StateMachineIdKey, -1); }
			set { SetFormItem<int>(StateMachineIdKey, value); }
		}
		#endregion
	}
}
