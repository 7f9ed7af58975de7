using System.Data;
using System.IO;
using System.Xml;
using Mediachase.Velbero.Data;
using Mediachase.Velbero.Data.Meta.Management;
using Mediachase.Velbero.Data.Meta.Schema;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Schema sync writes the current meta model as XML, compares an edited copy with it and
	/// applies the differences through the elements' handlers.
	/// </summary>
	public class SchemaSyncTests
	{
		/// <summary>
		/// Every schema element names this same handler, so each command in these tests is applied
		/// by DefaultSchemaElementHandler.
		/// </summary>
		private static readonly string Handler = typeof(DefaultSchemaElementHandler).AssemblyQualifiedName;

		/// <summary>
		/// MetaField is nested in MetaClass and both are keyed by Name, so a command's ParentKeys
		/// lists the keys of the containers above its node, such as "Task" for a class element and
		/// "Task","Title" for a field's element.
		/// </summary>
		private static readonly string SchemaXml =
			"<Schema>" +
			"<Container id='MetaClass' path='MetaClass' key='Name' handler='" + Handler + "'>" +
			"<Element id='MetaClass_FriendlyName' path='FriendlyName' datatype='Text' handler='" + Handler + "'/>" +
			"<Container id='MetaField' path='Fields/MetaField' key='Name' handler='" + Handler + "'>" +
			"<Element id='MetaField_FriendlyName' path='FriendlyName' datatype='Text' handler='" + Handler + "'/>" +
			"<Element id='MetaField_Attributes' path='Attributes' handler='" + Handler + "'/>" +
			"</Container></Container></Schema>";

		private readonly MetaClass _task;
		private readonly SchemaDocument _schema = new SchemaDocument();

		public SchemaSyncTests()
		{
			MetaClassManager model = InMemoryModel.NewModel();
			_task = InMemoryModel.AddClass(model, "Task", InMemoryModel.Field("Title", MetaFieldType.Text, true));
			InMemoryModel.Use(model, InMemoryModel.Table("cls_Task", "TaskId", InMemoryModel.Col("Title", SqlDbType.NVarChar)));

			// Load takes a path, so the XML goes through a temporary file that is deleted once it
			// is loaded.
			string file = Path.GetTempFileName();
			File.WriteAllText(file, SchemaXml);
			_schema.Load(file);
			File.Delete(file);
		}

		[Fact]
		public void EditedModelGivesOrderedCommands()
		{
			XmlDocument current = MetaModelSync.GenerateMetaModel(_schema);
			// The edited copy starts as a clone of the generated model, so only the changes made
			// below differ from it.
			XmlDocument edited = (XmlDocument)current.Clone();
			edited.SelectSingleNode("//MetaClass[Name='Task']/FriendlyName").InnerText = "Job";
			XmlNode fields = edited.SelectSingleNode("//MetaClass[Name='Task']/Fields");
			XmlNode owner = fields.SelectSingleNode("MetaField[Name='Title']").CloneNode(true);
			owner.SelectSingleNode("Name").InnerText = "OwnerId";
			owner.SelectSingleNode("TypeName").InnerText = "Reference";
			XmlNode note = fields.SelectSingleNode("MetaField[Name='Title']").CloneNode(true);
			note.SelectSingleNode("Name").InnerText = "Note";
			fields.AppendChild(owner);
			fields.AppendChild(note);

			// The edited document comes first and the current one second.
			SyncCommand[] commands = MetaModelSync.FindModifications(_schema, edited, current);

			// Adds come before the update, and Note comes before OwnerId even though OwnerId was
			// appended first.
			Assert.Equal(new[] { "Add MetaField Task Note", "Add MetaField Task OwnerId", "Update MetaClass_FriendlyName Task Job" },
				System.Array.ConvertAll(commands, c => c.Type + " " + c.SchemaElementId + " " + string.Join(",", c.ParentKeys) + " " +
					(c.Type == SyncCommandType.Add ? c.SourceNode.SelectSingleNode("Name").InnerText : c.SourceNode.InnerText)));
		}

		[Fact]
		public void UpdatesOfFieldsAreAppliedToTheModel()
		{
			XmlDocument current = MetaModelSync.GenerateMetaModel(_schema);
			XmlDocument edited = (XmlDocument)current.Clone();
			XmlNode title = edited.SelectSingleNode("//MetaClass[Name='Task']/Fields/MetaField[Name='Title']");
			title.SelectSingleNode("FriendlyName").InnerText = "Subject";
			title.SelectSingleNode("Attributes").InnerXml = "<Attr><Name>MaxLength</Name><Type>System.Int32, mscorlib</Type><Value><int>80</int></Value></Attr>";

			SyncCommand[] commands = MetaModelSync.FindModifications(_schema, edited, current);
			foreach (SyncCommand command in commands)
				_schema.FindElement(command.SchemaElementId).Handler.ExecuteCommand(command);

			// Changing FriendlyName and Attributes of one field gives one command per element,
			// both under Task and Title.
			Assert.Equal(2, commands.Length);
			Assert.Equal(new[] { "Task", "Title" }, commands[0].ParentKeys);
			Assert.Equal("Subject", _task.Fields["Title"].FriendlyName);
			// The attribute is written as XML with its CLR type and reads back as the int 80.
			Assert.Equal(80, _task.Fields["Title"].Attributes["MaxLength"]);
		}

		[Fact]
		public void SchemaElementsAreFoundAtAnyDepth()
		{
			Assert.IsType<SchemaContainer>(_schema.FindElement("MetaField"));
			Assert.Equal("Attributes", _schema.FindElement("MetaField_Attributes").Path);
			// An unknown id gives null rather than an exception.
			Assert.Null(_schema.FindElement("MetaView"));
			// Two empty documents make FindModifications throw rather than return no commands.
			Assert.Throws<System.ArgumentOutOfRangeException>(() => MetaModelSync.FindModifications(_schema, new XmlDocument(), new XmlDocument()));
		}
	}
}
