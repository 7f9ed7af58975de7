/*
 * Describes a trigger as serializable data: a name, a description, flags for create, update and
 * delete, and the names of a condition and an action, each with a list of string parameters. The
 * method objects are not stored; GetConditionMethod and GetActionMethod look them up by name
 * through TriggerManager on each call, so changing ConditionName or ActionName changes what they
 * return.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Mediachase.Velbero.Data.Meta.Management
{
	[Serializable]
	public class Trigger
	{
		private string _name = string.Empty;
		private string _description = string.Empty;
		/// <summary>
		/// All three flags start true, so a trigger made with the parameterless constructor covers
		/// create, update and delete.
		/// </summary>
		private bool _create = true;
		private bool _update = true;
		private bool _delete = true;
		private string _conditionName = string.Empty;
		private string _actionName = string.Empty;
		private List<string> _actionInParams = new List<string>();
		private List<string> _conditionInParams = new List<string>();

		public Trigger()
		{
		}

		/// <summary>
		/// Assigns the values as given with no null checks, and leaves both parameter lists empty
		/// for the caller to fill.
		/// </summary>
		public Trigger(string name, string description, bool create, bool update, bool delete, string conditionName, string actionName)
		{
			_name = name;
			_description = description;
			_create = create;
			_update = update;
			_delete = delete;
			_conditionName = conditionName;
			_actionName = actionName;
		}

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

		public string Description
		{
			get
			{
				return _description;
			}
			set
			{
				_description = value;
			}
		}

		public bool Create
		{
			get
			{
				return _create;
			}
			set
			{
				_create = value;
			}
		}

		public bool Update
		{
			get
			{
				return _update;
			}
			set
			{
				_update = value;
			}
		}

		public bool Delete
		{
			get
			{
				return _delete;
			}
			set
			{
				_delete = value;
			}
		}

		public string ConditionName
		{
			get
			{
				return _conditionName;
			}
			set
			{
				_conditionName = value;
			}
		}

		public TriggerMethodInfo GetConditionMethod()
		{
			return TriggerManager.GetConditionMethod(ConditionName);
		}

		public List<string> ConditionInParameters
		{
			get
			{
				return _conditionInParams;
			}
			// Replaces the list object itself, so changes to a list obtained earlier from the
			// getter no longer reach this trigger.
			set
			{
				_conditionInParams = value;
			}
		}

		public string ActionName
		{
			get
			{
				return _actionName;
			}
			set
			{
				_actionName = value;
			}
		}

		public TriggerMethodInfo GetActionMethod()
		{
			return TriggerManager.GetActionMethod(ActionName);
		}

		/// <summary>
		/// Gets the action params.
		/// </summary>
		/// <value>The prop list.</value>
		public List<string> ActionInParameters
		{
			get
			{
				return _actionInParams;
			}
			set
			{
				_actionInParams = value;
			}
		}
	}
}
