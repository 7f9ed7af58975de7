using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using Mediachase.Velbero.Data;
using Mediachase.Velbero.Data.Meta.Management;
using Mediachase.Velbero.Data.Sql;
using Mediachase.Velbero.Data.Sql.Management;
using Xunit;

namespace Tests
{
	/// <summary>
	/// What a DataContext loads from SQL Server on first use (the meta model and the database
	/// schema), put in place in memory so the meta layer runs without a server. The two caches
	/// are private and filled only from the server, hence the reflection.
	/// </summary>
	internal static class InMemoryModel
	{
		private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

		/// <summary>
		/// A server that refuses at once, so a call that does reach for SQL Server fails fast.
		/// </summary>
		public const string Unreachable = "Data Source=127.0.0.1,1;Connect Timeout=1";

		/// <summary>
		/// A model with the field types the code names (MetaFieldType constants).
		/// </summary>
		public static MetaClassManager NewModel()
		{
			MetaClassManager model = new MetaClassManager();
			model.RegisteredTypes.Add(new MetaFieldType(MetaFieldType.Integer, McDataType.Integer));
			model.RegisteredTypes.Add(new MetaFieldType(MetaFieldType.Guid, McDataType.Guid));
			model.RegisteredTypes.Add(new MetaFieldType(MetaFieldType.Text, McDataType.String));
			model.RegisteredTypes.Add(new MetaFieldType(MetaFieldType.Float, McDataType.Double));
			model.RegisteredTypes.Add(new MetaFieldType(MetaFieldType.DateTime, McDataType.DateTime));
			model.RegisteredTypes.Add(new MetaFieldType(MetaFieldType.Currency, McDataType.Currency));
			model.RegisteredTypes.Add(new MetaFieldType(MetaFieldType.CheckboxBoolean, McDataType.Boolean));
			model.RegisteredTypes.Add(new MetaFieldType(MetaFieldType.Reference, McDataType.Reference));
			model.RegisteredTypes.Add(new MetaFieldType(MetaFieldType.ReferencedField, McDataType.ReferencedField));
			model.RegisteredTypes.Add(new MetaFieldType(MetaFieldType.BackReference, McDataType.BackReference));
			model.RegisteredTypes.Add(new MetaFieldType(MetaFieldType.File, McDataType.File));
			model.RegisteredTypes.Add(new MetaFieldType(MetaFieldType.Link, McDataType.Link));
			return model;
		}

		/// <summary>
		/// Makes a new current DataContext that holds the model and whose database has the tables.
		/// </summary>
		public static DataContext Use(MetaClassManager model, params Table[] tables)
		{
			DataContext context = new DataContext(Unreachable);
			typeof(DataContext).GetField("_metaClassManager", Private).SetValue(context, model);

			Database database = new Database("InMemory");
			TableCollection collection = new TableCollection();
			foreach (Table table in tables)
				typeof(TableCollection).GetMethod("AddInternal", Private).Invoke(collection, new object[] { table });
			typeof(Database).GetField("_tables", Private).SetValue(database, collection);
			typeof(Database).GetField("_relations", Private).SetValue(database, new RelationCollection());
			context.SqlContext.Database = database;

			DataContext.Current = context;
			return context;
		}

		/// <summary>
		/// Opens a transaction on the current context without a server: the scopes that the code
		/// begins join it, so model edits and saves run in memory up to their first SQL command.
		/// </summary>
		public static void OpenTransaction()
		{
			SqlTransactionScope scope = (SqlTransactionScope)FormatterServices.GetUninitializedObject(typeof(SqlTransactionScope));
			typeof(SqlTransactionScope).GetField("_callbacks", Private).SetValue(scope, new List<SqlTransactionCallback>());
			typeof(SqlContext).GetField("_transactionScope", Private).SetValue(SqlContext.Current, scope);
		}

		/// <summary>
		/// Adds a class on table "cls_{name}" with an int key field "{name}Id" and the given fields;
		/// each field is kept in the column of its own name.
		/// </summary>
		public static MetaClass AddClass(MetaClassManager model, string name, params MetaField[] fields)
		{
			MetaClass mc = new MetaClass(name, name);
			mc.DataSource.PrimaryTable = "cls_" + name;

			MetaField key = new MetaField(name + "Id", name + "Id");
			key.TypeName = MetaFieldType.Integer;
			key.ReadOnly = true;
			key.DataSource.InPrimaryKey = true;
			mc.Fields.Add(key);

			foreach (MetaField field in fields)
				mc.Fields.Add(field);

			foreach (MetaField field in mc.Fields)
			{
				field.DataSource.Table = mc.DataSource.PrimaryTable;
				field.DataSource.Columns.Add(field.Name);
			}

			model.MetaClasses.Add(mc);
			return mc;
		}

		/// <summary>
		/// Runs a call that builds a SELECT and then fails on the refused connection; returns the
		/// SELECT as the builder wrote it (text and parameters).
		/// </summary>
		public static SqlScript CaptureSelect(Action call)
		{
			SqlScript script = null;
			int thread = Thread.CurrentThread.ManagedThreadId;
			EventHandler handler = delegate(object sender, EventArgs e)
			{
				if (Thread.CurrentThread.ManagedThreadId == thread)
					script = ((SelectCommandBuilder)sender).Script;
			};
			SelectCommandBuilder.WroteQuery += handler;
			try
			{
				Assert.Throws<SqlException>(() => call());
			}
			finally
			{
				SelectCommandBuilder.WroteQuery -= handler;
			}
			return script;
		}

		public static MetaField Field(string name, string typeName, bool isNullable)
		{
			MetaField field = new MetaField(name, name);
			field.TypeName = typeName;
			field.IsNullable = isNullable;
			return field;
		}

		/// <summary>
		/// A detached table with an int identity key "{keyName}" and nullable columns.
		/// </summary>
		public static Table Table(string name, string keyName, params Column[] columns)
		{
			Column[] all = new Column[columns.Length + 1];
			all[0] = Column.CreatePrimaryKey(keyName);
			columns.CopyTo(all, 1);
			return Mediachase.Velbero.Data.Sql.Management.Table.CreateDetachedTable(name, all);
		}

		public static Column Col(string name, SqlDbType type)
		{
			return new Column(name, type, true, type == SqlDbType.NVarChar ? 50 : 0, null);
		}
	}
}
