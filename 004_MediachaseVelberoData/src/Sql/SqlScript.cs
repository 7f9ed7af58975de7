/*
 * SqlScript builds T-SQL text in a StringBuilder alongside a SqlParameterList, and its Append,
 * Insert and Replace wrappers return the same instance so calls can be chained. The finished
 * script can be run in three ways. Execute sends the text and bound parameters through
 * SqlHelper.ExecuteScript on SqlContext.Current. ExecuteSql hands the text to sp_executesql
 * together with a declaration string built by GetSqlParameterString. CreateSp wraps the text in a
 * drop-and-create stored procedure script. Clear empties both text and parameters for reuse, and
 * after Dispose both fields are null, so any later call throws.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.SqlClient;
using System.Data;
using Mediachase.Velbero.Data.Meta.Management;

namespace Mediachase.Velbero.Data.Sql
{
	public class SqlScript : IDisposable
	{
		StringBuilder _script;
		/// <summary>
		/// Initialized at declaration so every constructor starts with an empty parameter list; the
		/// Parameters setter may replace it.
		/// </summary>
		SqlParameterList _params = new SqlParameterList();

		public SqlScript()
		{
			Text = new StringBuilder();
		}

		/// <summary>
		/// The capacity is only the builder's initial size; the text can still grow past it.
		/// </summary>
		public SqlScript(int capacity)
		{
			Text = new StringBuilder(capacity);
		}

		public SqlParameterList Parameters
		{
			set { _params = value; }
			get { return _params; }
		}

		public StringBuilder Text
		{
			set { _script = value; }
			get { return _script; }
		}

		/// <summary>
		/// Each AddParameter overload returns this so parameters and text can be added in one
		/// chain.
		/// </summary>
		public SqlScript AddParameter(SqlParameter param)
		{
			Parameters.Add(param);
			return this;
		}

		public SqlScript AddParameter(string parameterName, object value)
		{
			Parameters.Add(parameterName, value);
			return this;
		}

		public SqlScript AddParameter(string parameterName, SqlDbType dbType, object value)
		{
			Parameters.Add(parameterName, dbType, value);
			return this;
		}

		/// <summary>
		/// No name is passed here; naming the parameter is left to SqlParameterList.Add.
		/// </summary>
		public SqlScript AddAutoParameter(SqlDbType dbType, object value)
		{
			Parameters.Add(dbType, value);
			return this;
		}

		public SqlScript AddParameter(string parameterName, SqlDbType dbType, int size, object value)
		{
			Parameters.Add(parameterName, dbType, size, value);
			return this;
		}

		public override string ToString()
		{
			return Text.ToString();
		}

		/// <summary>
		/// The hash follows the current text only, so it changes whenever the text changes and
		/// ignores the parameters.
		/// </summary>
		public override int GetHashCode()
		{
			return ToString().GetHashCode();
		}

		#region StringBuilder wrapper

		/// <summary>
		/// Each wrapper forwards to Text and returns this, e.g. Append("SELECT ").Append(1) leaves
		/// "SELECT 1" in the script.
		/// </summary>
		public SqlScript Append(bool value) { Text.Append(value); return this; }
		public SqlScript Append(byte value) { Text.Append(value); return this; }
		public SqlScript Append(char value) { Text.Append(value); return this; }
		public SqlScript Append(char[] value) { Text.Append(value); return this; }
		public SqlScript Append(decimal value) { Text.Append(value); return this; }
		public SqlScript Append(double value) { Text.Append(value); return this; }
		public SqlScript Append(float value) { Text.Append(value); return this; }
		public SqlScript Append(int value) { Text.Append(value); return this; }
		public SqlScript Append(long value) { Text.Append(value); return this; }
		public SqlScript Append(object value) { Text.Append(value); return this; }
		public SqlScript Append(short value) { Text.Append(value); return this; }
		public SqlScript Append(string value) { Text.Append(value); return this; }

		public SqlScript Append(char value, int repeatCount) { Text.Append(value, repeatCount); return this; }
		public SqlScript Append(char[] value, int startIndex, int charCount) { Text.Append(value, startIndex, charCount); return this; }
		public SqlScript Append(string value, int startIndex, int count) { Text.Append(value, startIndex, count); return this; }
		public SqlScript AppendFormat(string format, object arg0) { Text.AppendFormat(format, arg0); return this; }
		public SqlScript AppendFormat(string format, params object[] args) { Text.AppendFormat(format, args); return this; }
		public SqlScript AppendFormat(IFormatProvider provider, string format, params object[] args) { Text.AppendFormat(provider, format, args); return this; }
		public SqlScript AppendFormat(string format, object arg0, object arg1) { Text.AppendFormat(format, arg0, arg1); return this; }
		public SqlScript AppendFormat(string format, object arg0, object arg1, object arg2) { Text.AppendFormat(format, arg0, arg1, arg2); return this; }
		[System.Runtime.InteropServices.ComVisible(false)]
		public SqlScript AppendLine() { Text.AppendLine(); return this; }
		[System.Runtime.InteropServices.ComVisible(false)]
		public SqlScript AppendLine(string value) { Text.AppendLine(value); return this; }
		public SqlScript Insert(int index, bool value) { Text.Insert(index, value); return this; }
		public SqlScript Insert(int index, byte value) { Text.Insert(index, value); return this; }
		public SqlScript Insert(int index, char value) { Text.Insert(index, value); return this; }
		public SqlScript Insert(int index, char[] value) { Text.Insert(index, value); return this; }
		public SqlScript Insert(int index, decimal value) { Text.Insert(index, value); return this; }
		public SqlScript Insert(int index, double value) { Text.Insert(index, value); return this; }
		public SqlScript Insert(int index, float value) { Text.Insert(index, value); return this; }
		public SqlScript Insert(int index, int value) { Text.Insert(index, value); return this; }
		public SqlScript Insert(int index, long value) { Text.Insert(index, value); return this; }
		public SqlScript Insert(int index, object value) { Text.Insert(index, value); return this; }
		public SqlScript Insert(int index, short value) { Text.Insert(index, value); return this; }
		public SqlScript Insert(int index, string value) { Text.Insert(index, value); return this; }
		public SqlScript Insert(int index, string value, int count) { Text.Insert(index, value, count); return this; }
		public SqlScript Insert(int index, char[] value, int startIndex, int charCount) { Text.Insert(index, value, startIndex, charCount); return this; }
		public SqlScript Remove(int startIndex, int length) { Text.Remove(startIndex, length); return this; }
		public SqlScript Replace(char oldChar, char newChar) { Text.Replace(oldChar, newChar); return this; }
		public SqlScript Replace(string oldValue, string newValue) { Text.Replace(oldValue, newValue); return this; }
		public SqlScript Replace(char oldChar, char newChar, int startIndex, int count) {Text.Replace(oldChar, newChar, startIndex, count); return this; }
		public SqlScript Replace(string oldValue, string newValue, int startIndex, int count) { Text.Replace(oldValue, newValue, startIndex, count); return this; }
		#endregion

		/// <summary>
		/// Builds the script with no prefix or postfix lines.
		/// </summary>
		public string GetCreateSpScript(string spName)
		{
			return GetCreateSpScript(spName, null, null);
		}

		public string GetCreateSpScript(string spName, string[] scriptPrefix, string[] scriptPostfix)
		{
			if (spName == null)
				throw new ArgumentNullException("spName");

			StringBuilder sb = new StringBuilder();

			// Doubling ']' keeps the name valid inside square brackets, e.g. "a]b" becomes
			// "[dbo].[a]]b]"; the copy placed in the N'...' literal also doubles single quotes.
			string quotedName = spName.Replace("]", "]]");

			// Create script
			sb.AppendLine("IF EXISTS (SELECT * FROM dbo.sysobjects WHERE id = object_id (N'[dbo].[" + quotedName.Replace("'", "''") + "]') AND OBJECTPROPERTY(id, N'IsProcedure') = 1)");
			sb.AppendLine("DROP PROCEDURE [dbo].[" + quotedName + "]");
			// GO separates the DROP from CREATE PROCEDURE, which SQL Server requires to be the
			// first statement in its batch.
			sb.AppendLine("GO");
			sb.AppendLine("CREATE PROCEDURE [dbo].[" + quotedName + "]");
			// The parameter declarations follow the procedure name directly, and passing true
			// gives nullable parameters a "= NULL" default.
			sb.Append(GetSqlParameterString(Parameters, true));
			// SET NOCOUNT ON stops row-count messages for each statement in the procedure body.
			sb.AppendLine("\r\nAS\r\nBEGIN\r\nSET NOCOUNT ON;\r\n");

			// Prefix
			if (scriptPrefix != null)
				foreach (string prefix in scriptPrefix)
					sb.AppendLine(prefix);

			// Procedure text
			sb.Append(ToString());

			// Postfix
			if (scriptPostfix != null)
				foreach (string postfix in scriptPostfix)
					sb.AppendLine(postfix);

			sb.AppendLine();
			sb.AppendLine("END");
			return sb.ToString();
		}

		internal static string GetSqlParameterString(SqlParameterList parameters, bool bWriteNull)
		{
			StringBuilder sb = new StringBuilder();

			int i = 0;
			foreach (SqlParameter param in parameters)
			{
				// A comma and line break go before every parameter except the first, so an empty
				// list returns an empty string.
				if (i++ > 0)
					sb.AppendLine(",");

				sb.Append(param.ParameterName);
				sb.Append(" AS ");
				sb.Append(param.SqlDbType.ToString());

				if (param.SqlDbType == SqlDbType.Binary ||
					param.SqlDbType == SqlDbType.VarBinary ||
					param.SqlDbType == SqlDbType.Char ||
					param.SqlDbType == SqlDbType.NChar ||
					param.SqlDbType == SqlDbType.VarChar ||
					param.SqlDbType == SqlDbType.NVarChar)
				{
					// Binary and character types are declared with length 4000. A variable-length
					// type whose Size is larger or unbounded is declared as max.
					bool variableLength = param.SqlDbType == SqlDbType.VarBinary || param.SqlDbType == SqlDbType.VarChar || param.SqlDbType == SqlDbType.NVarChar;
					// Worked cases: NVarChar with Size 8000 or -1 gives "(max)", NVarChar with
					// Size 100 gives "(4000)", and Char gives "(4000)" whatever its Size.
					sb.Append(variableLength && (param.Size > 4000 || param.Size < 0) ? "(max)" : "(4000)");
				}

				if (bWriteNull && param.IsNullable)
					sb.Append(" = NULL");

				// Output is bit 2, so Output, InputOutput (3) and ReturnValue (6) all match this
				// test, while Input (1) does not.
				if ((param.Direction & ParameterDirection.Output) > 0)
					sb.Append(" OUTPUT");
			}

			return sb.ToString();
		}

		public void CreateSp(string spName)
		{
			CreateSp(spName, null, null);
		}

		public void CreateSp(string spName, string[] scriptPrefix, string[] scriptPostfix)
		{
			if (spName == null)
				throw new ArgumentNullException("spName");

			// The parameters are written into the procedure signature, so the creation script
			// itself is run with no bound parameters.
			SqlHelper.ExecuteScript(SqlContext.Current, GetCreateSpScript(spName, scriptPrefix, scriptPostfix), new SqlParameter[0]);
		}

		public void Execute()
		{
			// The text is run as written, with the collected parameters bound to it.
			SqlHelper.ExecuteScript(SqlContext.Current, Text.ToString(), Parameters.ToArray());
		}

		public void ExecuteSql()
		{
			string sqlStatement = Text.ToString();
			// The declaration string is built without "= NULL" defaults and sent along with the
			// statement, both as NText values.
			string sqlParams = GetSqlParameterString(Parameters, false);

			SqlParameter pStatement = SqlHelper.SqlParameter("@Statement", SqlDbType.NText, sqlStatement);
			SqlParameter pParams = SqlHelper.SqlParameter("@Params", SqlDbType.NText, sqlParams);

			SqlHelper.ExecuteNonQuery(
				SqlContext.Current,
				CommandType.StoredProcedure,
				"sp_executesql",
				Parameters.ToArray(pStatement, pParams));
		}

		public void Clear()
		{
			// Setting Length to zero empties the builder while keeping its allocated capacity.
			Text.Length = 0;
			Parameters.Clear();
		}

		/// <summary>
		/// Only managed references are released; when disposing is false nothing is done.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				_script = null;
				_params = null;
			}
		}

		#region IDisposable Members

		public void Dispose()
		{
			Dispose(true);
			// The class declares no finalizer; suppressing finalization keeps the standard pattern
			// for derived classes that might add one.
			GC.SuppressFinalize(this);
		}

		#endregion
	}
}
