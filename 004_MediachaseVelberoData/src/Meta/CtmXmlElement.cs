using System;

namespace Mediachase.Velbero.Data.Meta
{
	/// <summary>
	/// Custom extension element.
	/// </summary>
	public class CtmXmlElement
	{
		/// <summary>
		/// Empty defaults mean a parameterless instance never returns null from Name or Type until
		/// they are set.
		/// </summary>
		private string _name = String.Empty;
		private string _type = String.Empty;

		/// <summary>
		/// Initializes a new instance of the class.
		/// </summary>
		public CtmXmlElement()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="CtmXmlElement"/> class.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <param name="type">The type.</param>
		public CtmXmlElement(string name, string type)
		{
			_name = name;
			_type = type;
		}

		/// <summary>
		/// Gets or sets the name.
		/// </summary>
		/// <value>The name.</value>
		public string Name
		{
			get { return _name; }
			set { _name = value; }
		}

		/// <summary>
		/// Gets or sets the type.
		/// </summary>
		/// <value>The type.</value>
		public string Type
		{
			get { return _type; }
			set { _type = value; }
		}

		/// <summary>
		/// Loads the type.
		/// </summary>
		public System.Type LoadType()
		{
			return AssemblyUtil.LoadType(this.Type);
		}

		/// <summary>
		/// Loads an object.
		/// </summary>
		public object LoadObject()
		{
			return AssemblyUtil.LoadObject(this.Type);
		}
	}
}
