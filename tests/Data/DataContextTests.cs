/*
 * Exercises the context and SQL helper layer without a database. It covers switching between
 * DataContexts (with the SqlContext that follows), routing commands through a context's connection
 * string, building parameters, cutting generated procedure scripts into batches, an expiring cache
 * and resolving {DateTime:...} templates. The one test that reaches for a server uses a connection
 * refused at once, so the attempt surfaces quickly as a SqlException. Several tests assign
 * DataContext.Current themselves, so each sets the current context it relies on before using it.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;
using System.Text.RegularExpressions;
using Mediachase.Velbero.Data;
using Mediachase.Velbero.Data.Meta;
using Mediachase.Velbero.Data.Sql;
using Mediachase.Velbero.Data.Sql.Management;
using Xunit;

namespace Tests
{
	public class DataContextTests
	{
		[Fact]
		public void ContextOnConnectionStringBecomesCurrentAndSwitchesBack()
		{
			// The refused connection means this context only serves as an object to switch from
			// and back to; nothing here opens it.
			DataContext first = new DataContext(InMemoryModel.Unreachable);
			DataContext.Current = first;
			DataContext second = new DataContext("Data Source=other");

			// The disposable that Switch returns restores the previous context, so the checks
			// inside the block see the second context and the checks after it see the first.
			using (first.Switch(second))
			{
				Assert.Same(second, DataContext.Current);
				// SqlContext.Current moves together with DataContext.Current, which is why both
				// are asserted after each switch.
				Assert.Same(second.SqlContext, SqlContext.Current);
				Assert.Equal("Data Source=other", SqlContext.Current.ConnectionString);
			}

			Assert.Same(first, DataContext.Current);
			Assert.Same(first.SqlContext, SqlContext.Current);

			// Switching from no context puts no context back.
			DataContext.Current = null;
			// With no current context, disposing the switch must put null back in both places
			// rather than leave the second context current.
			using (first.Switch(second))
			{
			}
			Assert.Null(DataContext.Current);
			Assert.Null(SqlContext.Current);
		}

		[Fact]
		public void CommandsGoToTheServerOfTheContext()
		{
			SqlContext context = new SqlContext(InMemoryModel.Unreachable);

			// The refused port makes the connection attempt fail, which shows the command went to
			// this context's connection string; a null context is rejected before any connection
			// is tried.
			Assert.Throws<SqlException>(() => SqlHelper.ExecuteScalar(context, CommandType.Text, "SELECT 1"));
			Assert.Throws<ArgumentNullException>(() => SqlHelper.ExecuteScalar(null, CommandType.Text, "SELECT 1"));
		}

		[Fact]
		public void ParametersTakeTheKeyInsideAPrimaryKeyIdAndSendNullAsDBNull()
		{
			Guid guid = Guid.NewGuid();

			// The PrimaryKeyId is unwrapped, so the parameter carries the plain int 7 or the Guid
			// rather than the wrapper.
			Assert.Equal(7, SqlHelper.SqlParameter("@Id", SqlDbType.Int, new PrimaryKeyId(7)).Value);
			Assert.Equal(guid, SqlHelper.SqlParameter("@Id", SqlDbType.UniqueIdentifier, new PrimaryKeyId(guid)).Value);
			// A null value is sent as DBNull.Value, and DBNull2Null turns it back into null on the
			// way in.
			Assert.Equal(DBNull.Value, SqlHelper.SqlParameter("@Name", SqlDbType.NVarChar, 50, null).Value);
			Assert.Null(SqlHelper.DBNull2Null(DBNull.Value));
		}

		[Fact]
		public void ScriptsSplitIntoBatchesOnGoLinesOnly()
		{
			// ExecuteScript runs each batch that this expression cuts out of the script.
			Regex go = (Regex)typeof(SqlHelper).GetField("GoLineRegex", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
			Table table = InMemoryModel.Table("GOODS", "GoodsId", InMemoryModel.Col("Category", SqlDbType.NVarChar));
			// The clean script drops the table's procedures and the create script drops and
			// recreates them, so both together give the twelve batches counted below.
			string script = Database.GenerateTableSPCleanScript(table) + Database.GenerateTableSPCreateScript(table);

			// Splitting leaves empty or whitespace-only pieces around GO lines and at the script's
			// ends; only batches with text are kept.
			string[] batches = Array.FindAll(go.Split(script), b => b.Trim().Length > 0);

			// Four drops, then drop and create for each of four procedures.
			Assert.Equal(12, batches.Length);
			Assert.Equal(4, Array.FindAll(batches, b => b.Trim().StartsWith("CREATE PROCEDURE")).Length);
			Assert.Contains(batches, b => b.Contains("[GOODS]") && b.Contains("[Category]"));
		}

		[Fact]
		public void CacheKeepsAnItemUntilItExpires()
		{
			DataContextCache cache = new DataContextCache();

			Assert.Null(cache.Add("a", "first", DateTime.Now.AddMinutes(1)));
			// A second Add under a live key hands back the item already stored ("first") instead
			// of null.
			Assert.Equal("first", cache.Add("a", "second", DateTime.Now.AddMinutes(1)));
			// An expiry one minute in the past makes the entry invisible to the indexer at once.
			cache.Insert("old", "value", DateTime.Now.AddMinutes(-1));
			Assert.Null(cache["old"]);
			// An expired entry counts as absent, so Add returns null; NoAbsoluteExpiration keeps
			// "new" until Remove, which returns it.
			Assert.Null(cache.Add("old", "new", DataContextCache.NoAbsoluteExpiration));
			Assert.Equal("new", cache.Remove("old"));
			Assert.Null(cache["old"]);
		}

		[Theory]
		[InlineData("{DateTime:Today}", 0)]
		[InlineData("{DateTime:TodayEnd}", 1)]
		[InlineData("{DateTime:YesterdayStart}", -1)]
		public void DateTemplatesResolveToDays(string template, int daysFromToday)
		{
			// TodayEnd resolves to midnight of the next day and YesterdayStart to midnight of the
			// previous day, both compared with DateTime.Today plus the given days.
			Assert.Equal(DateTime.Today.AddDays(daysFromToday), TemplateResolver.Resolve(template));
		}

		[Fact]
		public void EachPeriodHasAStartTemplate()
		{
			// For each period the bare name and its Start form must resolve to the same value.
			foreach (string period in new[] { "Today", "Yesterday", "ThisWeek", "LastWeek", "ThisMonth", "LastMonth", "ThisYear", "LastYear" })
				Assert.Equal(TemplateResolver.Resolve("{DateTime:" + period + "}"), TemplateResolver.Resolve("{DateTime:" + period + "Start}"));
		}

		[Fact]
		public void TextThatIsNoTemplateStaysAndUnknownSourcesFail()
		{
			// Text without braces, or braces without a source and name separator, comes back
			// unchanged; a known shape with an unknown source or name throws
			// NotSupportedException.
			Assert.Equal("Today", TemplateResolver.Resolve("Today"));
			Assert.Equal("{NoSeparator}", TemplateResolver.Resolve("{NoSeparator}"));
			Assert.Throws<NotSupportedException>(() => TemplateResolver.Resolve("{User:Id}"));
			Assert.Throws<NotSupportedException>(() => TemplateResolver.Resolve("{DateTime:Tomorrow}"));
		}
	}
}
