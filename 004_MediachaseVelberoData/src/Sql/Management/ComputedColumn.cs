namespace Mediachase.Velbero.Data.Sql.Management
{
    using System;

    /// <summary>
    /// Pairs a column name with the expression that computes it. Both default to empty strings
    /// rather than null, and the expression text is kept exactly as given.
    /// </summary>
    [Serializable]
    public class ComputedColumn
    {
		private string _expression = string.Empty;
		private string _name = string.Empty;

        /// <summary>
        /// Initializes a new instance of the <see cref="ComputedColumn"/> class.
        /// </summary>
		public ComputedColumn() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="ComputedColumn"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="expression">The expression.</param>
		public ComputedColumn(string name, string expression)
		{
			_name = name;
			_expression = expression;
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
        /// Gets or sets the expression.
        /// </summary>
        /// <value>The expression.</value>
        public string Expression
        {
            get { return _expression; }
            set { _expression = value; }
        }
    }
}
