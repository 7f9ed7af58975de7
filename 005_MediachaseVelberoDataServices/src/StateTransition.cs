using System;
using Mediachase.Velbero.Data.Meta.Management;

namespace Mediachase.Velbero.Data.Services
{
	/// <summary>
	/// StateTransition
	/// </summary>
	[Serializable()]
	public class StateTransition
	{
		private string _name = String.Empty;
		private string _from = String.Empty;
		private string _to = String.Empty;
		/// <summary>
		/// Every new instance gets a fresh Uid, including one created by the parameterless
		/// constructor before a deserializer or caller overwrites it.
		/// </summary>
		private Guid _uid = Guid.NewGuid();
		private AttributeCollection _attributes = new AttributeCollection();

		/// <summary>
		/// Initializes a new instance of the <see cref="StateTransition"/> class.
		/// </summary>
		public StateTransition()
		{ 
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="StateTransition"/> class.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <param name="fromStateName">Name of from state.</param>
		/// <param name="toStateName">Name of to state.</param>
		public StateTransition(string name, string fromStateName, string toStateName)
		{
			// The names are stored as given: null is not replaced by the empty-string defaults.
			_name = name;
			_to = toStateName;
			_from = fromStateName;
		}

		/// <summary>
		/// Gets or sets the uid.
		/// </summary>
		/// <value>The uid.</value>
		public Guid Uid
		{
			get
			{
				return _uid;
			}
			set
			{
				_uid = value;
			}
		}

		/// <summary>
		/// Gets or sets the name.
		/// </summary>
		/// <value>The name.</value>
		public string Name
		{
			get
			{
				return _name;
			}
			set
			{
				_name = value;
			}
		}

		/// <summary>
		/// Gets or sets the name of the from state.
		/// </summary>
		/// <value>The name of from state.</value>		
		public string FromStateName
		{
			get
			{
				return _from;
			}
			set
			{
				_from = value;
			}
		}

		/// <summary>
		/// Gets or sets the name of to state.
		/// </summary>
		/// <value>The name of to state.</value>		
		public string ToStateName
		{
			get
			{
				return _to;
			}
			set
			{
				_to = value;
			}
		}

		/// <summary>
		/// Gets or sets the attributes.
		/// </summary>
		/// <value>The attributes.</value>
		public AttributeCollection Attributes
		{
			get
			{
				return _attributes;
			}
			// The setter accepts null, after which reads of Attributes return null.
			set
			{
				_attributes = value;
			}
		}
	}
}
