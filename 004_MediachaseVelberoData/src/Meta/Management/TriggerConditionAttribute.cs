using System;

namespace Mediachase.Velbero.Data.Meta.Management
{
	/// <summary>
	/// Defines method which can by used as trigger conditions
	/// </summary>
	[AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = false)]
	public class TriggerConditionAttribute : System.Attribute
	{
		private String _name = String.Empty;
		private String _description = String.Empty;

		#region Constructors
		/// <summary>
		/// The name is the key under which TriggerManager registers the condition; the first
		/// method loaded with a given name wins.
		/// </summary>
		public TriggerConditionAttribute(String name)
		{
			_name = name;
		}

		public TriggerConditionAttribute(String name, String description)
		{
			_name = name;
			_description = description;
		}
		#endregion

		public String Name
		{
			get { return _name; }
			set { _name = value; }
		}

		public String Description
		{
			get { return _description; }
			set { _description = value; }
		}
	}
}
