using System;

namespace Mediachase.Velbero.Data.Sql
{
	/// <summary>
	/// A filter value that <see cref="SelectCommandBuilder"/> writes as SQL text instead of as a
	/// parameter value: Query goes into the filter, Parameters are added to the script, and
	/// Prefix and Postfix wrap the script.
	/// </summary>
	public class SelectCommandBuilderParameter
	{
		private string _query = string.Empty;
		private string _prefix = string.Empty;
		private string _postfix = string.Empty;
		private SqlParameterList _parameters = new SqlParameterList();

		/// <summary>
		/// Initializes a new instance of the <see cref="SelectCommandBuilderParameter"/> class.
		/// </summary>
		public SelectCommandBuilderParameter()
		{
		}

		/// <summary>
		/// Gets or sets the SQL text written as the filter value.
		/// </summary>
		/// <value>The query.</value>
		public string Query
		{
			get { return _query; }
			set { _query = value; }
		}

		/// <summary>
		/// Gets or sets the SQL text written before the script.
		/// </summary>
		/// <value>The prefix.</value>
		public string Prefix
		{
			get { return _prefix; }
			set { _prefix = value; }
		}

		/// <summary>
		/// Gets or sets the SQL text written after the script.
		/// </summary>
		/// <value>The postfix.</value>
		public string Postfix
		{
			get { return _postfix; }
			set { _postfix = value; }
		}

		/// <summary>
		/// Gets the parameters that Query refers to.
		/// </summary>
		/// <value>The parameters.</value>
		public SqlParameterList Parameters
		{
			get { return _parameters; }
		}
	}
}
