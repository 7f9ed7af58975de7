using System;

namespace Mediachase.Velbero.Data.Meta.Management
{
	/// <summary>
	/// Represents MetaFieldType presentation type used in MetaObject Admin (MOAdmin)
	/// </summary>
	[Serializable]
	public class MetaFieldTypeView
	{
		#region Name
		private string _name;
		/// <summary>
		/// Gets or sets the name.
		/// </summary>
		/// <value>The name.</value>
		public string Name
		{
			get { return _name; }
			set { _name = value; }
		}
		#endregion

		#region ControlPath
		private string _controlPath = String.Empty;
		/// <summary>
		/// Gets or sets the control path.
		/// </summary>
		/// <value>The control path.</value>
		public string ControlPath
		{
			get { return _controlPath; }
			set { _controlPath = value; }
		}
		#endregion

		#region MetaFieldTypeView

		/// <summary>
		/// Parameterless constructor kept for serialization. ControlPath defaults to an empty
		/// string, not null.
		/// </summary>
		public MetaFieldTypeView()
		{
		}

		public MetaFieldTypeView(string name, string controlPath)
		{
			Name = name;
			ControlPath = controlPath;
		}

		#endregion
	}
}
