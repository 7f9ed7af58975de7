using System;

namespace Mediachase.Velbero.Data.Services
{
	/// <summary>
	/// A state of a <see cref="StateMachine"/>. The name is the system name of a state object of
	/// the class's state meta class (see <see cref="StateMachineManager.AddState(Mediachase.Velbero.Data.Meta.Management.MetaClass, string, string)"/>).
	/// </summary>
	[Serializable()]
	public class State
	{
		private string _name = String.Empty;

		/// <summary>
		/// Initializes a new instance of the <see cref="State"/> class.
		/// </summary>
		public State()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="State"/> class.
		/// </summary>
		/// <param name="name">The system name of the state.</param>
		public State(string name)
		{
			_name = name;
		}

		/// <summary>
		/// Gets or sets the system name of the state.
		/// </summary>
		/// <value>The name.</value>
		public string Name
		{
			get { return _name; }
			set { _name = value; }
		}
	}
}
