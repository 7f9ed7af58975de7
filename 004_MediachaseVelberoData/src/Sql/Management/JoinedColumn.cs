using System;

namespace Mediachase.Velbero.Data.Sql.Management
{
	/// <summary>
	/// Column taken into a join, with the alias used for it in the result. Both default to empty
	/// strings, but the two-argument constructor accepts null.
	/// </summary>
	public class JoinedColumn
	{
		private string _name = String.Empty;
		private string _alias = String.Empty;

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
		/// Gets or sets the alias.
		/// </summary>
		/// <value>The alias.</value>
		public string Alias
		{
			get { return _alias; }
			set { _alias = value; }
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="JoinedColumn"/> class.
		/// </summary>
		public JoinedColumn()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="JoinedColumn"/> class.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <param name="alias">The alias.</param>
		public JoinedColumn(string name, string alias)
		{
			_name = name;
			_alias = alias;
		}
	}
}
