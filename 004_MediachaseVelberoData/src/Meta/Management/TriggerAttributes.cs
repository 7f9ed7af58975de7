/*
 * Defines TriggerActionAttribute, which tags a method with a trigger name and description. Also
 * defines MultiReferenceItem, a serializable holder of a meta class name plus a reference's name
 * and friendly name.
 */
using System;

namespace Mediachase.Velbero.Data.Meta.Management
{
	/// <summary>
	/// Defines method which can by used as triggers
	/// </summary>
	[AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = false)]
	public class TriggerActionAttribute : System.Attribute
	{
		/// <summary>
		/// TriggerManager.LoadTriggerMethods uses this Name as the key for each public static
		/// method it finds; when two methods share a Name, only the first one found is kept.
		/// </summary>
		private String _name = String.Empty;
		/// <summary>
		/// Starts as an empty string rather than null, and the one-argument constructor leaves it
		/// that way.
		/// </summary>
		private String _description = String.Empty;

		#region Constructors
		public TriggerActionAttribute(String name)
		{
			_name = name;
		}

		public TriggerActionAttribute(String name, String description)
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

	[Serializable]
	public class MultiReferenceItem
	{
		private String _metaClassName;
		private String _referenceName;
		private String _referenceFriendlyName;

		/// <summary>
		/// Leaves all three names null.
		/// </summary>
		public MultiReferenceItem()
		{ }

		public MultiReferenceItem(String metaClassName, String referenceName, String referenceFriendlyName)
		{
			MetaClassName = metaClassName;
			ReferenceName = referenceName;
			ReferenceFriendlyName = referenceFriendlyName;
		}

		public String MetaClassName
		{
			get 
			{
				return _metaClassName; 
			}
			set
			{
				_metaClassName = value;
			}
		}

		public String ReferenceName
		{
			get 
			{
				return _referenceName; 
			}
			set
			{
				_referenceName = value;
			}
		}

		public String ReferenceFriendlyName
		{
			get 
			{
				return _referenceFriendlyName; 
			}
			set
			{
				_referenceFriendlyName = value;
			}
		}
	}
}
