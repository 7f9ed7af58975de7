using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Mediachase.Velbero.Data;
using Mediachase.Velbero.Data.Sql;
using Mediachase.Velbero.Data.Sql.Management;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The SQL that the command builders and the schema scripts write for detached tables.
	/// </summary>
	public class SqlBuilderTests
	{
		private static readonly string NL = Environment.NewLine;

		private static Dictionary<string, object> Values(params object[] pairs)
		{
			Dictionary<string, object> values = new Dictionary<string, object>();
			// pairs alternates names and values, so its length must be even.
			for (int i = 0; i < pairs.Length; i += 2)
				values.Add((string)pairs[i], pairs[i + 1]);
			return values;
		}

		private static string Parameters(SqlScript script)
		{
			List<string> list = new List<string>();
			foreach (SqlParameter p in script.Parameters)
				list.Add(p.ParameterName + (p.Direction == ParameterDirection.Output ? " out" : "=" + p.Value));
			return string.Join(" ", list.ToArray());
		}

		private static TableConfig Task()
		{
			return new TableConfig(InMemoryModel.Table("cls_Task", "TaskId", InMemoryModel.Col("Title", SqlDbType.NVarChar), InMemoryModel.Col("Amount", SqlDbType.Float)));
		}

		/// <summary>
		/// A class with a Guid key and an extension table; its primary table may hold the key only.
		/// </summary>
		private static TableConfig WithExtension(params Column[] primaryColumns)
		{
			// The key column goes first, followed by the given columns; with none given, the
			// primary table holds NoteId alone.
			Column[] columns = new Column[primaryColumns.Length + 1];
			columns[0] = Column.CreatePrimaryKey("NoteId", SqlDbType.UniqueIdentifier, false);
			primaryColumns.CopyTo(columns, 1);
			return new TableConfig(
				Table.CreateDetachedTable("cls_Note", columns),
				Table.CreateDetachedTable("cls_Note_Ex1", Column.CreatePrimaryKey("NoteId", SqlDbType.UniqueIdentifier, false), InMemoryModel.Col("Text", SqlDbType.NVarChar)));
		}

		[Fact]
		public void RowOfATableIsInsertedUpdatedAndDeletedByKey()
		{
			InsertCommandBuilder insert = new InsertCommandBuilder(Task());
			// The null Amount is sent as DBNull.Value. TaskId is not given, so the insert reads it
			// back through SCOPE_IDENTITY into an output parameter that comes after the column
			// parameters.
			insert.Build(Values("Title", "t", "Amount", null));
			UpdateCommandBuilder update = new UpdateCommandBuilder(Task());
			// Amount is not given, yet the UPDATE still sets it, with an empty value.
			update.Build(Values("TaskId", 5, "Title", "t"));
			DeleteCommandBuilder delete = new DeleteCommandBuilder(Task());
			// The key may be a PrimaryKeyId as well as the plain int the update gets; both print
			// as 5.
			delete.Build(Values("TaskId", new PrimaryKeyId(5)));

			Assert.Equal("INSERT INTO [cls_Task]" + NL + "(" + NL + "[Title]," + NL + "[Amount])" + NL + "VALUES(" + NL + "@Title," + NL + "@Amount)" + NL +
				"SELECT @TaskId = SCOPE_IDENTITY();" + NL, insert.Script.ToString());
			Assert.Equal("@Title=t @Amount= @TaskId out", Parameters(insert.Script));
			Assert.Equal(DBNull.Value, insert.Script.Parameters[1].Value);
			Assert.Equal("UPDATE [cls_Task]" + NL + "SET" + NL + "[Title] = @Title," + NL + "[Amount] = @Amount" + NL + "WHERE" + NL + "[TaskId] = @TaskId" + NL, update.Script.ToString());
			Assert.Equal("@Title=t @Amount= @TaskId=5", Parameters(update.Script));
			Assert.Equal("DELETE FROM [cls_Task]" + NL + "WHERE" + NL + "[TaskId] = @TaskId" + NL, delete.Script.ToString());
			Assert.Equal("@TaskId=5", Parameters(delete.Script));
		}

		[Fact]
		public void ExtensionRowsFollowThePrimaryRowByItsKey()
		{
			Guid key = Guid.NewGuid();
			InsertCommandBuilder insert = new InsertCommandBuilder(WithExtension(InMemoryModel.Col("Title", SqlDbType.NVarChar)));
			// The caller supplies the Guid key, so there is no SCOPE_IDENTITY, and both INSERTs
			// share the one @NoteId parameter.
			insert.Build(Values("NoteId", key, "Title", "t", "Text", "x"));
			UpdateCommandBuilder update = new UpdateCommandBuilder(WithExtension());
			update.Build(Values("NoteId", key, "Text", "x"));

			Assert.Equal(new PrimaryKeyId(key), insert.PrimaryKeyId);
			Assert.Equal("INSERT INTO [cls_Note]" + NL + "(" + NL + "[NoteId]," + NL + "[Title])" + NL + "VALUES(" + NL + "@NoteId," + NL + "@Title)" + NL +
				"INSERT INTO [cls_Note_Ex1]" + NL + "(" + NL + "[NoteId]," + NL + "[Text])" + NL + "VALUES(" + NL + "@NoteId," + NL + "@Text)" + NL, insert.Script.ToString());
			Assert.Equal("@NoteId=" + key + " @Title=t @Text=x", Parameters(insert.Script));
			// When the UPDATE of the extension table matches no row, the same values are inserted
			// instead.
			Assert.Contains("UPDATE [cls_Note_Ex1]" + NL + "SET" + NL + "[Text] = @Text" + NL + "WHERE" + NL + "[NoteId] = @NoteId" + NL + "IF @@ROWCOUNT = 0" + NL + "INSERT INTO [cls_Note_Ex1]", update.Script.ToString());
			Assert.Equal("@NoteId=" + key + " @Text=x", Parameters(update.Script));

			// A primary table that holds the key only still gets the caller's key.
			InsertCommandBuilder keyOnly = new InsertCommandBuilder(WithExtension());
			keyOnly.Build(Values("NoteId", key, "Text", "x"));
			Assert.StartsWith("INSERT INTO [cls_Note]" + NL + "(" + NL + "[NoteId])" + NL + "VALUES(" + NL + "@NoteId)" + NL + "INSERT INTO [cls_Note_Ex1]", keyOnly.Script.ToString());
			Assert.Equal("@NoteId=" + key + " @Text=x", Parameters(keyOnly.Script));
		}

		[Fact]
		public void DeleteRemovesThePrimaryRowAfterItsExtensions()
		{
			// The primary table holds the key only.
			Guid key = Guid.NewGuid();
			DeleteCommandBuilder delete = new DeleteCommandBuilder(WithExtension());
			delete.Build(Values("NoteId", key));

			string sql = delete.Script.ToString();
			// Extension rows are deleted first and the primary row after them.
			Assert.StartsWith("DELETE FROM [cls_Note_Ex1]" + NL + "WHERE" + NL + "[NoteId] = @NoteId", sql);
			Assert.Contains("DELETE FROM [cls_Note]" + NL + "WHERE" + NL + "[NoteId] = @NoteId", sql);
			Assert.Equal("@NoteId=" + key, Parameters(delete.Script));
		}

		[Fact]
		public void SelectJoinsExtensionsAndLimitsRows()
		{
			TableConfig config = WithExtension();
			// A computed column refers to the inner query through its alias AAA, so it is added in
			// an outer SELECT.
			config.ComputedColumns.Add(new ComputedColumn("Shout", "UPPER(AAA.Text)"));
			SelectCommandBuilder select = new SelectCommandBuilder(config, new FilterElementCollection(FilterElement.EqualElement("Text", "x")), new SortingElementCollection(SortingElement.Ascending("Text")));
			select.MaxCount = 10;
			select.Build();

			// TOP and WHERE act inside the inner query on the table columns, while ORDER BY sits
			// outside and uses the output column name.
			Assert.Equal("SELECT *, (UPPER(AAA.Text)) Shout" + NL + "FROM" + NL + "(" + NL +
				"SELECT TOP 10 [t01].[NoteId] AS [NoteId], [t02].[Text] AS [Text]" + NL +
				"FROM [cls_Note] AS [t01]" + NL +
				"LEFT JOIN [cls_Note_Ex1] AS [t02] ON [t01].[NoteId] = [t02].[NoteId]" + NL +
				"WHERE ([t02].[Text]=@Param0)" + NL +
				") AAA" + NL +
				"ORDER BY [Text]" + NL, select.Script.ToString());
			// Each bracketed column of a complex source is expanded once, however often it appears.
			SelectCommandBuilder twice = new SelectCommandBuilder(config, new FilterElementCollection(FilterElement.EqualElement("[Text] + [Text]", "xx")), null);
			twice.Build();
			Assert.Contains("WHERE (([t02].[Text] + [t02].[Text])=@Param0)", twice.Script.ToString());
			// A filter on a name that is neither a table column nor a computed column throws when
			// Build runs.
			Assert.Throws<Mediachase.Velbero.Data.Meta.MetaObjectException>(() =>
				new SelectCommandBuilder(config, new FilterElementCollection(FilterElement.EqualElement("Missing", 1)), null).Build());
		}

		[Theory]
		[InlineData(FilterElementType.Equal, null, "([A]IS NULL)")]
		[InlineData(FilterElementType.LessOrEqual, 3, "([A]<=@Param0)")]
		[InlineData(FilterElementType.In, "SELECT 1", "([A]IN (SELECT 1))")]
		[InlineData(FilterElementType.NotIn, 3, "([A]NOT IN (@Param0))")]
		[InlineData(FilterElementType.Exists, "SELECT 1", "EXISTS (SELECT 1)")]
		[InlineData(FilterElementType.NotExists, "SELECT 1", "NOT EXISTS (SELECT 1)")]
		public void FilterElementsWriteTheirOperator(FilterElementType type, object value, string sql)
		{
			// A null with Equal becomes IS NULL with no parameter. In, Exists and NotExists take
			// their value as raw SQL, while a number given to NotIn becomes a parameter. No space
			// is written between the column and the operator.
			Assert.Equal(sql, SelectCommandBuilder.GetFilterElementString(new FilterElement("A", type, value)));
		}

		[Fact]
		public void EmptyBlocksMatchAllOrNothing()
		{
			// An empty And block matches every row and an empty Or block matches none.
			Assert.Equal("(1 = 1)", SelectCommandBuilder.GetFilterElementString(FilterElement.Empty));
			Assert.Equal("(1 = 1)", SelectCommandBuilder.GetFilterElementString(new AndBlockFilterElement()));
			Assert.Equal("(1 = 0)", SelectCommandBuilder.GetFilterElementString(new OrBlockFilterElement()));
		}

		[Fact]
		public void StoredProceduresDeclareTheBuildersParameters()
		{
			string script = Database.GenerateTableSPCreateScript(Task());

			// Procedure parameters follow the insert builder's order, and the identity key is an
			// optional OUTPUT defaulting to NULL. NVarChar with no length is declared as 4000.
			Assert.Contains("CREATE PROCEDURE [dbo].[mc_cls_TaskInsert]" + NL + "@Title AS NVarChar(4000)," + NL + "@Amount AS Float," + NL + "@TaskId AS Int = NULL OUTPUT\r\nAS", script);
			Assert.Contains("CREATE PROCEDURE [dbo].[mc_cls_TaskDelete]" + NL + "@TaskId AS Int\r\nAS", script);
			Assert.Contains("CREATE PROCEDURE [dbo].[mc_cls_TaskSelect]" + NL + "@TaskId AS Int\r\nAS", script);
			Assert.Contains("WHERE ([t01].[TaskId]=@TaskId)", script);
			Assert.Contains("DROP PROCEDURE [dbo].[mc_cls_TaskUpdate]", Database.GenerateTableSPCleanScript(Task().Primary));
		}

		[Fact]
		public void CreateTableScriptWritesEachColumnDefinition()
		{
			Column key = Column.CreatePrimaryKey("Id");
			key.IdentitySeed = 100;
			// The "]" in the table name is doubled inside the brackets, and seed 100 gives
			// IDENTITY(100,1).
			string script = Database.GenerateCreateTableScript("My]Table", key, new Column("Name", SqlDbType.NVarChar, false, 20, "N''"), Column.CreateDateTime("When", true));

			// Column definitions are separated by "\r" alone, not by NewLine.
			Assert.Equal("CREATE TABLE [dbo].[My]]Table] (\r[Id] int IDENTITY(100,1) NOT NULL PRIMARY KEY,\r[Name] nvarchar(20) NOT NULL DEFAULT N'',\r[When] datetime NULL)", script);
		}

		[Theory]
		[InlineData(SqlDbType.Int, "((0))", "0")]
		[InlineData(SqlDbType.Bit, "((1))", "true")]
		[InlineData(SqlDbType.Bit, "((0))", "false")]
		[InlineData(SqlDbType.DateTime, "(getdate())", null)]
		[InlineData(SqlDbType.NVarChar, "", null)]
		public void ColumnDefaultsReadFromTheServerFormat(SqlDbType type, string serverDefault, string value)
		{
			// Constant server defaults lose their parentheses and come back as strings, so for Bit
			// "((1))" gives "true". A function such as getdate() or an empty default gives null.
			Assert.Equal(value, new Column("C", type, true, 4, serverDefault).GetDefaultValue());
		}

		[Fact]
		public void IndexKeysMarkedWithAMinusSortDescending()
		{
			// "(-)" after a key marks it descending, the space after the comma is dropped, and the
			// keys keep the order they were given in.
			TableIndex index = new TableIndex("cls_Task", "IX_Task", "Title, Created(-)".Split(','));

			Assert.Equal(new[] { "Title", "Created" }, new List<string>(index.IndexKeys.Keys));
			Assert.Equal(new[] { false, true }, new List<bool>(index.IndexKeys.Values));
		}
	}
}
