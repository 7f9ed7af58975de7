using System;
using System.Data;
using System.Data.SqlClient;
using System.Text.RegularExpressions;

namespace Mediachase.Velbero.Data.Sql
{
	/// <summary>
	/// Runs commands against a <see cref="SqlContext"/>: inside its open transaction when there is
	/// one, otherwise on a connection opened for the command.
	/// </summary>
	public static class SqlHelper
	{
		/// <summary>
		/// Matches a line holding only GO, the batch separator of SQL scripts.
		/// </summary>
		private static readonly Regex GoLineRegex = new Regex(@"^[ \t]*GO[ \t]*\r?$", RegexOptions.Multiline | RegexOptions.IgnoreCase);

		#region ExecuteNonQuery
		/// <summary>
		/// Executes the command and returns the number of rows affected.
		/// </summary>
		/// <param name="context">The context.</param>
		/// <param name="commandType">Type of the command.</param>
		/// <param name="commandText">The command text.</param>
		/// <param name="commandParameters">The command parameters.</param>
		/// <returns></returns>
		public static int ExecuteNonQuery(SqlContext context, CommandType commandType, string commandText, params SqlParameter[] commandParameters)
		{
			using (SqlConnection connection = OpenConnection(context))
			using (SqlCommand command = CreateCommand(context, connection, commandType, commandText, commandParameters))
			{
				try
				{
					return command.ExecuteNonQuery();
				}
				finally
				{
					// Detached, the parameters can be passed to another command.
					command.Parameters.Clear();
				}
			}
		}
		#endregion

		#region ExecuteReader
		/// <summary>
		/// Executes the command and returns a reader. Without an open transaction, closing the
		/// reader closes its connection.
		/// </summary>
		/// <param name="context">The context.</param>
		/// <param name="commandType">Type of the command.</param>
		/// <param name="commandText">The command text.</param>
		/// <param name="commandParameters">The command parameters.</param>
		/// <returns></returns>
		public static SqlDataReader ExecuteReader(SqlContext context, CommandType commandType, string commandText, params SqlParameter[] commandParameters)
		{
			SqlConnection connection = OpenConnection(context);
			SqlCommand command = null;
			try
			{
				command = CreateCommand(context, connection, commandType, commandText, commandParameters);
				SqlDataReader reader = command.ExecuteReader(connection == null ? CommandBehavior.Default : CommandBehavior.CloseConnection);

				// Output parameters get their values only when the reader is closed, so they stay
				// attached to the command.
				bool canClear = true;
				foreach (SqlParameter parameter in command.Parameters)
				{
					if (parameter.Direction != ParameterDirection.Input)
						canClear = false;
				}
				if (canClear)
					command.Parameters.Clear();

				return reader;
			}
			catch
			{
				if (command != null)
					command.Parameters.Clear();
				if (connection != null)
					connection.Dispose();
				throw;
			}
		}
		#endregion

		#region ExecuteScalar
		/// <summary>
		/// Executes the command and returns the first column of the first row.
		/// </summary>
		/// <param name="context">The context.</param>
		/// <param name="commandType">Type of the command.</param>
		/// <param name="commandText">The command text.</param>
		/// <param name="commandParameters">The command parameters.</param>
		/// <returns></returns>
		public static object ExecuteScalar(SqlContext context, CommandType commandType, string commandText, params SqlParameter[] commandParameters)
		{
			using (SqlConnection connection = OpenConnection(context))
			using (SqlCommand command = CreateCommand(context, connection, commandType, commandText, commandParameters))
			{
				try
				{
					return command.ExecuteScalar();
				}
				finally
				{
					command.Parameters.Clear();
				}
			}
		}
		#endregion

		#region ExecuteDataset
		/// <summary>
		/// Executes the command and returns its result sets as a data set.
		/// </summary>
		/// <param name="context">The context.</param>
		/// <param name="commandType">Type of the command.</param>
		/// <param name="commandText">The command text.</param>
		/// <param name="commandParameters">The command parameters.</param>
		/// <returns></returns>
		public static DataSet ExecuteDataset(SqlContext context, CommandType commandType, string commandText, params SqlParameter[] commandParameters)
		{
			using (SqlConnection connection = OpenConnection(context))
			using (SqlCommand command = CreateCommand(context, connection, commandType, commandText, commandParameters))
			using (SqlDataAdapter adapter = new SqlDataAdapter(command))
			{
				try
				{
					DataSet result = new DataSet();
					adapter.Fill(result);
					return result;
				}
				finally
				{
					command.Parameters.Clear();
				}
			}
		}
		#endregion

		#region ExecuteScript
		/// <summary>
		/// Executes a script made of batches separated by GO lines. All batches run one after the
		/// other on the same connection, each with the given parameters.
		/// </summary>
		/// <param name="context">The context.</param>
		/// <param name="script">The script.</param>
		/// <param name="commandParameters">The command parameters.</param>
		public static void ExecuteScript(SqlContext context, string script, params SqlParameter[] commandParameters)
		{
			if (script == null)
				throw new ArgumentNullException("script");

			using (SqlConnection connection = OpenConnection(context))
			{
				foreach (string batch in GoLineRegex.Split(script))
				{
					if (batch.Trim().Length == 0)
						continue;

					using (SqlCommand command = CreateCommand(context, connection, CommandType.Text, batch, commandParameters))
					{
						try
						{
							command.ExecuteNonQuery();
						}
						finally
						{
							command.Parameters.Clear();
						}
					}
				}
			}
		}
		#endregion

		#region SqlParameter
		/// <summary>
		/// Creates an input parameter. A null value is sent as NULL.
		/// </summary>
		/// <param name="parameterName">Name of the parameter.</param>
		/// <param name="dbType">Type of the db.</param>
		/// <param name="value">The value.</param>
		/// <returns></returns>
		public static SqlParameter SqlParameter(string parameterName, SqlDbType dbType, object value)
		{
			SqlParameter parameter = new SqlParameter(parameterName, dbType);
			parameter.Value = Null2DBNull(value);
			return parameter;
		}

		/// <summary>
		/// Creates an input parameter of the given size. A null value is sent as NULL.
		/// </summary>
		/// <param name="parameterName">Name of the parameter.</param>
		/// <param name="dbType">Type of the db.</param>
		/// <param name="size">The size.</param>
		/// <param name="value">The value.</param>
		/// <returns></returns>
		public static SqlParameter SqlParameter(string parameterName, SqlDbType dbType, int size, object value)
		{
			SqlParameter parameter = new SqlParameter(parameterName, dbType, size);
			parameter.Value = Null2DBNull(value);
			return parameter;
		}
		#endregion

		#region DBNull2Null / Null2DBNull
		/// <summary>
		/// Converts DBNull to null.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <returns></returns>
		public static object DBNull2Null(object value)
		{
			return DBNull2Null(value, null);
		}

		/// <summary>
		/// Converts DBNull to the given default value.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <param name="defaultValue">The value returned for DBNull.</param>
		/// <returns></returns>
		public static object DBNull2Null(object value, object defaultValue)
		{
			return value == DBNull.Value ? defaultValue : value;
		}

		/// <summary>
		/// Converts a value for a parameter: null becomes DBNull and a <see cref="PrimaryKeyId"/>
		/// becomes the int or Guid it holds.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <returns></returns>
		public static object Null2DBNull(object value)
		{
			if (value is PrimaryKeyId)
				value = ((PrimaryKeyId)value).InnerValue;

			return value == null ? DBNull.Value : value;
		}
		#endregion

		#region Private methods
		/// <summary>
		/// Opens a connection for a command when the context has no open transaction; returns null
		/// when the transaction's connection is to be used.
		/// </summary>
		private static SqlConnection OpenConnection(SqlContext context)
		{
			if (context == null)
				throw new ArgumentNullException("context");

			if (context.Transaction != null)
				return null;

			SqlConnection connection = new SqlConnection(context.ConnectionString);
			try
			{
				connection.Open();
			}
			catch
			{
				connection.Dispose();
				throw;
			}
			return connection;
		}

		/// <summary>
		/// Creates the command on the given connection, or on the transaction's connection when
		/// the given one is null.
		/// </summary>
		private static SqlCommand CreateCommand(SqlContext context, SqlConnection connection, CommandType commandType, string commandText, SqlParameter[] commandParameters)
		{
			if (commandText == null)
				throw new ArgumentNullException("commandText");

			SqlCommand command = new SqlCommand(commandText);
			command.CommandType = commandType;

			if (connection != null)
			{
				command.Connection = connection;
			}
			else
			{
				command.Connection = context.Transaction.Connection;
				command.Transaction = context.Transaction;
			}

			if (commandParameters != null)
			{
				foreach (SqlParameter parameter in commandParameters)
				{
					if (parameter != null)
						command.Parameters.Add(parameter);
				}
			}

			return command;
		}
		#endregion
	}
}
