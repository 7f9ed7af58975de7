/*
 * Cross-checks the install script against the C# sources of three projects by reading both as
 * text, with no database. Regexes turn the script into a map of tables to columns and of
 * procedures to their parameter declarations. Each source file is then scanned for DataHelper row
 * calls, SqlHelper stored procedure calls, reader columns, table and column names in SQL text, and
 * uses of Split. Every mismatch is collected so that one failure lists them all. Two further tests
 * check the seed rows the meta model needs and the temp procedure expiry cutoff.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Mediachase.Velbero.Data;
using Mediachase.Velbero.Data.Meta.Management;
using Xunit;

namespace Tests
{
	/// <summary>
	/// 004/Install/Install.sql against the names that the sources of 003, 004 and 005 use: the
	/// tables, columns, procedures (with the parameters passed) and the Split function.
	/// </summary>
	public class InstallScriptTests
	{
		/// <summary>
		/// Root must be declared before Script because static initializers run in textual order and
		/// Script reads Root; if no root is found, the exception surfaces as a
		/// TypeInitializationException on first use of the class.
		/// </summary>
		private static readonly string Root = FindRoot();
		private static readonly string Script = File.ReadAllText(Path.Combine(Root, "004_MediachaseVelberoData", "Install", "Install.sql"));

		// The checkout holding the test's binaries, else the one holding its source.
		private static string FindRoot([CallerFilePath] string source = null)
		{
			// Each start is walked upward parent by parent, the binaries' folder before the source
			// path that CallerFilePath supplies; the first folder holding the solution file wins.
			foreach (string start in new[] { AppDomain.CurrentDomain.BaseDirectory, source })
				for (DirectoryInfo dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
					if (File.Exists(Path.Combine(dir.FullName, "EvviVex.slnx")))
						return dir.FullName;
			throw new DirectoryNotFoundException("EvviVex.slnx");
		}

		// Table name -> its columns, as the script creates them.
		private static Dictionary<string, List<string>> Tables()
		{
			// Singleline and multiline together let the body run lazily up to the first line that
			// starts with ')'; a column is any body line that begins with a bracketed name, so
			// constraint lines are skipped.
			return Regex.Matches(Script, @"(?ms)^CREATE TABLE \[dbo\]\.\[(\w+)\]\s*\((.*?)^\)").Cast<Match>().ToDictionary(
				m => m.Groups[1].Value,
				m => Regex.Matches(m.Groups[2].Value, @"(?m)^\s*\[(\w+)\]").Cast<Match>().Select(c => c.Groups[1].Value).ToList());
		}

		// Procedure name -> its parameter declarations.
		private static Dictionary<string, string> Procedures()
		{
			// The capture is everything between the procedure name and the first line starting
			// with AS, which holds the parameter declarations.
			return Regex.Matches(Script, @"(?ms)^CREATE PROCEDURE \[dbo\]\.\[(\w+)\](.*?)^AS\b").Cast<Match>()
				.ToDictionary(m => m.Groups[1].Value, m => m.Groups[2].Value);
		}

		// The arguments of the call whose '(' is at open, split at top-level commas.
		private static List<string> Arguments(string text, int open)
		{
			// Quoted text is skipped so that commas and parentheses inside string literals neither
			// split nor nest; braces count like parentheses. For Foo("a", Bar(1, 2), x) this gives
			// "a" with its quotes, Bar(1, 2) and x. An empty call gives one empty string, and the
			// list is empty only when no closing bracket is found.
			List<string> args = new List<string>();
			int depth = 0, start = open + 1;
			bool quoted = false;
			for (int i = open; i < text.Length; i++)
			{
				char c = text[i];
				if (c == '"' && text[i - 1] != '\\') quoted = !quoted;
				if (quoted) continue;
				if (c == '(' || c == '{') depth++;
				else if ((c == ')' || c == '}') && --depth == 0) { args.Add(text.Substring(start, i - start).Trim()); break; }
				else if (c == ',' && depth == 1) { args.Add(text.Substring(start, i - start).Trim()); start = i + 1; }
			}
			return args;
		}

		private static string Literal(string arg)
		{
			// Only a string literal made entirely of word characters yields its content; a
			// variable name or an expression gives null.
			Match m = Regex.Match(arg, "^\"(\\w+)\"$");
			return m.Success ? m.Groups[1].Value : null;
		}

		[Fact]
		public void EveryTableColumnProcedureAndFunctionTheCodeNamesIsInstalled()
		{
			Dictionary<string, List<string>> tables = Tables();
			Dictionary<string, string> procedures = Procedures();
			List<string> missing = new List<string>();
			// Parameters are compared as sets of every @name in the declarations, so order and
			// repeats do not count. The OUTPUT check requires the parameter to be followed by a
			// single-word type, as in @Id int OUTPUT.
			Action<string, string, IEnumerable<string>, string> checkProcedure = (where, name, parameters, output) =>
			{
				if (!procedures.ContainsKey(name)) { missing.Add(where + ": procedure " + name); return; }
				List<string> declared = Regex.Matches(procedures[name], @"@\w+").Cast<Match>().Select(m => m.Value).ToList();
				if (!new HashSet<string>(declared).SetEquals(parameters))
					missing.Add(where + ": " + name + " takes " + string.Join(" ", declared) + ", called with " + string.Join(" ", parameters));
				if (output != null && !Regex.IsMatch(procedures[name], output + @"\s+\w+\s+OUTPUT"))
					missing.Add(where + ": " + name + " " + output + " OUTPUT");
			};
			// A null column checks only that the table exists.
			Action<string, string, string> checkColumn = (where, table, column) =>
			{
				if (!tables.ContainsKey(table)) missing.Add(where + ": table " + table);
				else if (column != null && !tables[table].Contains(column)) missing.Add(where + ": column " + table + "." + column);
			};

			string[] dirs = { "003_MediachaseVelberoCore", "004_MediachaseVelberoData", "005_MediachaseVelberoDataServices" };
			foreach (string file in dirs.SelectMany(d => Directory.GetFiles(Path.Combine(Root, d, "src"), "*.cs", SearchOption.AllDirectories)))
			{
				string text = File.ReadAllText(file), where = Path.GetFileName(file);
				// SqlParameter variables: name -> parameter name.
				Dictionary<string, string> variables = new Dictionary<string, string>();
				// Maps each local variable assigned a SqlParameter to that parameter's name, so
				// calls that pass the variable rather than a "@name" literal still count.
				foreach (Match m in Regex.Matches(text, "(\\w+)\\s*=\\s*(?:SqlHelper\\.SqlParameter|new SqlParameter)\\(\\s*\"(@\\w+)\""))
					variables[m.Groups[1].Value] = m.Groups[2].Value;
				// The parameters in an argument list are its "@name" literals plus the parameter
				// names of any mapped variables appearing there as whole words.
				Func<string, IEnumerable<string>> parametersIn = args => Regex.Matches(args, "\"(@\\w+)\"").Cast<Match>().Select(m => m.Groups[1].Value)
					.Concat(variables.Keys.Where(v => Regex.IsMatch(args, @"\b" + v + @"\b")).Select(v => variables[v])).Distinct();

				// Row procedures: DataHelper.<Op>("table", ...) calls mc_<table><Op>.
				string rowTable = null;
				foreach (Match call in Regex.Matches(text, @"\bDataHelper\.(Select|Insert|Update|Delete|List|GetDataTable|GetTotalCount)\s*\("))
				{
					// The match ends at the opening parenthesis, so that is the index handed to
					// Arguments.
					List<string> args = Arguments(text, call.Index + call.Length - 1);
					if (args.Count == 0) continue;
					string table = Literal(args[0]);
					if (table == null)
					{
						// A table passed through a variable is resolved from a string local
						// initialised with a literal anywhere in the same file.
						Match local = Regex.Match(text, "string\\s+" + Regex.Escape(args[0]) + "\\s*=\\s*\"(\\w+)\"");
						table = local.Success ? local.Groups[1].Value : null;
					}
					if (table == null) continue;
					rowTable = table;
					checkColumn(where, table, null);
					// A call DataHelper.Insert("T", "K", ...) expects procedure mc_TInsert with K
					// as an OUTPUT parameter. Select and Delete must declare exactly @K, and
					// Insert and Update must declare exactly the parameters passed. The other
					// operations only require the table.
					string op = call.Groups[1].Value, name = "mc_" + table + op, key = args.Count > 1 ? Literal(args[1]) : null;
					if (op == "Select" || op == "Delete")
						checkProcedure(where, name, new[] { "@" + key }, null);
					else if (op == "Insert" || op == "Update")
						checkProcedure(where, name, parametersIn(string.Join(",", args.Skip(1))), op == "Insert" && key != null ? "@" + key : null);
				}
				// Columns that a row class reads.
				if (rowTable != null)
					foreach (Match m in Regex.Matches(text, "reader\\[\"(\\w+)\"\\]"))
						checkColumn(where, rowTable, m.Groups[1].Value);

				// Procedures called by name (the server's own sp_* aside).
				foreach (Match call in Regex.Matches(text, @"\bSqlHelper\.Execute\w+\s*\("))
				{
					List<string> args = Arguments(text, call.Index + call.Length - 1);
					// The name is the literal right after the CommandType.StoredProcedure
					// argument, and every argument after the name counts as a parameter source.
					int i = args.FindIndex(a => a.EndsWith("CommandType.StoredProcedure"));
					string name = i >= 0 && i + 1 < args.Count ? Literal(args[i + 1]) : null;
					if (name != null && !name.StartsWith("sp_"))
						checkProcedure(where, name, parametersIn(string.Join(",", args.Skip(i + 2))), null);
				}

				// Tables and columns named in SQL text.
				foreach (Match m in Regex.Matches(text, @"(?:GetTable\(|Tables\[)""(mc\w+_\w+)""[)\]]|(?:FROM|UPDATE|INTO)\s+\[?(mc\w+_\w+)\]?"))
					checkColumn(where, m.Groups[1].Value + m.Groups[2].Value, null);
				// Only one alternative matches at a time and an unmatched group yields an empty
				// string, so concatenating the groups gives whichever table and column were found.
				foreach (Match m in Regex.Matches(text, @"\[?(mc\w+_\w+)\]?\s+WHERE\s+\[(\w+)\]|SELECT\s+\[(\w+)\]\s+FROM\s+\[?(mc\w+_\w+)"))
					checkColumn(where, m.Groups[1].Value + m.Groups[4].Value, m.Groups[2].Value + m.Groups[3].Value);
				if (text.Contains("FROM Split(") && !Script.Contains("CREATE FUNCTION [dbo].[Split]"))
					missing.Add(where + ": function Split");
			}

			// Duplicates are removed from the message only, because the same call may appear in
			// several places.
			Assert.True(missing.Count == 0, string.Join(Environment.NewLine, missing.Distinct()));
		}

		/// <summary>
		/// Nothing but the database registers field types, and the version procedures need a row:
		/// without these the meta model cannot save a class.
		/// </summary>
		[Fact]
		public void BuiltInFieldTypesAndTheVersionRowAreSeeded()
		{
			// The built-in type names are the public constants of MetaFieldType.
			IEnumerable<string> builtIn = typeof(MetaFieldType).GetFields(BindingFlags.Public | BindingFlags.Static)
				.Where(f => f.IsLiteral).Select(f => (string)f.GetValue(null));
			// A seeded row counts only if its numeric data type is a defined McDataType value.
			List<string> seeded = Regex.Matches(Script, @"INSERT INTO \[dbo\]\.\[mcmd_MetaFieldType\] \(\[Name\], \[FriendlyName\], \[McDataType\]\) VALUES \(N'(\w+)', N'\w+', (\d+)\)")
				.Cast<Match>().Where(m => Enum.IsDefined(typeof(McDataType), int.Parse(m.Groups[2].Value))).Select(m => m.Groups[1].Value).ToList();

			Assert.Empty(builtIn.Except(seeded));
			// The version procedures need this row to exist.
			Assert.Contains("INSERT INTO [dbo].[mcmd_MetaModelVersionId] ([VersionId]) VALUES (NEWID())", Script);
		}

		/// <summary>
		/// A zero expiry means nothing expires; the cutoff goes to mc_tempsp_Remove as a datetime,
		/// so it must lie in the range SQL Server takes.
		/// </summary>
		[Fact]
		public void TempSpCutoffWithoutExpiryFitsSqlDateTime()
		{
			// TempSpExpiration is static, so it is saved here and restored in finally to keep
			// other tests unaffected.
			int expiration = DataHelper.TempSpExpiration;
			DataHelper.TempSpExpiration = 0;
			try
			{
				DateTime cutoff = (DateTime)typeof(DataHelper).GetMethod("GetTempSpExpirationDate", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
				// Constructing a SqlDateTime throws for dates outside SQL Server's datetime range,
				// and the test expects the cutoff to be exactly its minimum.
				Assert.Equal(SqlDateTime.MinValue.Value, new SqlDateTime(cutoff).Value);
			}
			finally
			{
				DataHelper.TempSpExpiration = expiration;
			}
		}
	}
}
