/*
 * Describes a trigger method found by reflection: its MethodInfo, its parameters, a
 * TriggerMethodType, and a display name and description. The full constructor reads the parameters
 * once and caches them. The parameterless one leaves MethodInfo and the parameters null.
 */
using System;

namespace Mediachase.Velbero.Data.Meta.Management
{
	/// <summary>
	/// Summary description for TriggerMethodInfo
	/// </summary>
	public class TriggerMethodInfo
	{
		TriggerMethodType _type;
		System.Reflection.MethodInfo _methodInfo = null;
		string _name = String.Empty;
		string _description = String.Empty;
		System.Reflection.ParameterInfo[] _inParams = null;

		public TriggerMethodInfo()
		{
		}

		public TriggerMethodInfo(System.Reflection.MethodInfo methodInfo, TriggerMethodType type, string name, string description)
		{
			_methodInfo = methodInfo;
			// The parameters are captured only here, so assigning MethodInfo later does not
			// refresh InParameters.
			_inParams = methodInfo.GetParameters();
			_type = type;
			_name = name;
			_description = description;
		}

		public string Name
		{
			get { return _name; }
			set { _name = value; }
		}

		public string Description
		{
			get { return _description; }
			set { _description = value; }
		}

		public System.Reflection.MethodInfo MethodInfo
		{
			get { return _methodInfo; }
			set { _methodInfo = value; }
		}

		public System.Reflection.ParameterInfo[] InParameters
		{
			get { return _inParams; }
			set { _inParams = value; }
		}

		public TriggerMethodType MethodType
		{
			get { return _type; }
			set { _type = value; }
		}

		public override string ToString()
		{
			if (MethodInfo == null)
				return String.Empty;
			return MethodInfo.ToString();
		}
	}
}
