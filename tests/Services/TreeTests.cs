/*
 * Tests a tree service over an in-memory model: the constructor builds a "Task" class with the
 * tree fields plus a scope and a context field, and a "Note" class holding only ProjectId, then
 * maps both onto in-memory tables. Each test either calls TreeManager helpers directly or captures
 * the SQL select a query would issue through InMemoryModel.CaptureSelect, then checks its text,
 * parameters and ordering. Tree settings live in the class attribute "McTreeRelationInfo", which
 * several tests overwrite on _task before querying. xUnit creates a new instance per test, so each
 * test starts from freshly built classes.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Mediachase.Velbero.Data;
using Mediachase.Velbero.Data.Meta;
using Mediachase.Velbero.Data.Meta.Management;
using Mediachase.Velbero.Data.Services;
using Mediachase.Velbero.Data.Sql;
using Microsoft.Xml.Serialization.GeneratedAssembly;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The tree service of 005 over an in-memory class "Task" with the tree fields, the scope field
	/// ProjectId and the context field Category: outline numbers, tree settings, context fields,
	/// the node queries (built without a server) and the operations that need a saved owner.
	/// </summary>
	[Collection("BusinessObjectServices")]
	public class TreeTests
	{
		/// <summary>
		/// A new model per test instance, so settings written into _task's attributes by one test
		/// don't reach another.
		/// </summary>
		private readonly MetaClassManager _model = InMemoryModel.NewModel();
		private readonly MetaClass _task;

		public TreeTests()
		{
			// Note below has ProjectId but no Category, so it serves to show a context field being
			// skipped on a class that lacks it.
			_task = InMemoryModel.AddClass(_model, "Task",
				InMemoryModel.Field("ParentId", MetaFieldType.Integer, true), InMemoryModel.Field("ScopeObjectId", MetaFieldType.Integer, true),
				InMemoryModel.Field("ScopeIndex", MetaFieldType.Integer, true), InMemoryModel.Field("OutlineLevel", MetaFieldType.Integer, true),
				InMemoryModel.Field("OutlineNumber", MetaFieldType.Text, true), InMemoryModel.Field("HasChildren", MetaFieldType.CheckboxBoolean, true),
				InMemoryModel.Field("ProjectId", MetaFieldType.Integer, true), InMemoryModel.Field("Category", MetaFieldType.Text, true));
			InMemoryModel.AddClass(_model, "Note", InMemoryModel.Field("ProjectId", MetaFieldType.Integer, true));
			// Column names match the field names because the generated SQL refers to them
			// directly, as in [t01].[ParentId].
			InMemoryModel.Use(_model,
				InMemoryModel.Table("cls_Task", "TaskId", InMemoryModel.Col("ParentId", SqlDbType.Int), InMemoryModel.Col("ScopeObjectId", SqlDbType.Int),
					InMemoryModel.Col("ScopeIndex", SqlDbType.Int), InMemoryModel.Col("OutlineLevel", SqlDbType.Int), InMemoryModel.Col("OutlineNumber", SqlDbType.NVarChar),
					InMemoryModel.Col("HasChildren", SqlDbType.Bit), InMemoryModel.Col("ProjectId", SqlDbType.Int), InMemoryModel.Col("Category", SqlDbType.NVarChar)),
				InMemoryModel.Table("cls_Note", "NoteId", InMemoryModel.Col("ProjectId", SqlDbType.Int)));
		}

		/// <summary>
		/// Builds settings with ProjectId as the scope field and Category as the only context
		/// field; useScopeIndex decides the order of the all-descendants query.
		/// </summary>
		private TreeServiceMetaClassInfo ScopedInfo(bool useScopeIndex)
		{
			TreeServiceMetaClassInfo info = new TreeServiceMetaClassInfo();
			info.ScopeField = "ProjectId";
			info.UseScopeIndex = useScopeIndex;
			info.ContextMetaFields.Add("Category");
			return info;
		}

		/// <summary>
		/// The tree fields come with no default, so a new object is in no tree (null, not 0). The
		/// installer gets as far as the column of its first field, on the server.
		/// </summary>
		[Fact]
		public void TreeFieldsOfANewObjectStartEmpty()
		{
			// Registration comes first because the install below looks the tree service up by
			// TreeService.ServiceName.
			ServiceConfigurationTests.RegisterExampleServices();
			MetaClass note = _model.MetaClasses["Note"];
			// The install throws SqlException once it issues SQL, but by then it has added the
			// tree fields to Note, which is why the next assertion can read ParentId from a class
			// that started without it.
			InMemoryModel.OpenTransaction();

			Assert.Throws<SqlException>(() => BusinessObjectServiceManager.InstallService(note, TreeService.ServiceName));

			Assert.Null(DefaultValue.Evaluate(note.Fields[TreeService.ParentIdFieldName]));
		}

		[Theory]
		[InlineData(null, 12, "12")]
		[InlineData("3", 7, "3.7")]
		public void OutlineNumberIsThePathOfIdsFromTheRoot(string parentOutlineNumber, int objectId, string expected)
		{
			// Worked cases: no parent outline gives just the id, "12"; parent "3" with id 7 gives
			// "3.7".
			Assert.Equal(expected, TreeManager.CreateOutlineNumber(parentOutlineNumber, objectId));
		}

		[Fact]
		public void TreeSettingsAreKeptWithTheClass()
		{
			// With no attribute set, the settings default to an empty scope field, no scope index
			// and no context fields.
			Assert.Equal(new object[] { "", false, 0 }, new object[] { TreeManager.GetTreeInfo(_task).ScopeField, TreeManager.GetTreeInfo(_task).UseScopeIndex, TreeManager.GetTreeInfo(_task).ContextMetaFields.Count });

			_task.Attributes["McTreeRelationInfo"] = ScopedInfo(true);
			// The class is written to an XML string and read back, so the settings must survive
			// serialization with the class.
			MetaClass back = McXmlSerializer.GetObject<MetaClassSerializer, MetaClass>(McXmlSerializer.GetString<MetaClassSerializer, MetaClass>(_task));
			TreeServiceMetaClassInfo info = TreeManager.GetTreeInfo(back);

			Assert.Equal(new object[] { "ProjectId", true, "Category" }, new object[] { info.ScopeField, info.UseScopeIndex, info.ContextMetaFields[0] });
		}

		[Fact]
		public void ChildTakesTheScopeAndContextFieldsItHasFromItsParent()
		{
			MetaObject parent = new MetaObject(_task);
			parent.Properties["ProjectId"].Value = 5;
			parent.Properties["Category"].Value = "Bugs";
			MetaObject child = new MetaObject(_task);
			MetaObject note = new MetaObject(_model.MetaClasses["Note"]);

			// Empty settings name no fields, so nothing is copied and the call returns false.
			Assert.False(TreeManager.SetContextMetaFields(new TreeServiceMetaClassInfo(), parent, child));
			Assert.Null(child.Properties["ProjectId"].Value);

			// With ProjectId and Category named, both values are copied and the call returns true.
			Assert.True(TreeManager.SetContextMetaFields(ScopedInfo(false), parent, child));
			Assert.Equal(new object[] { 5, "Bugs" }, new object[] { child.Properties["ProjectId"].Value, child.Properties["Category"].Value });
			// A context field the child's class lacks is left out.
			Assert.True(TreeManager.SetContextMetaFields(ScopedInfo(false), parent, note));
			Assert.Equal(5, note.Properties["ProjectId"].Value);
		}

		[Theory]
		[InlineData("append")]
		[InlineData("insert after nothing")]
		[InlineData("insert after")]
		[InlineData("insert before")]
		[InlineData("remove")]
		[InlineData("remove all")]
		public void UnsavedOwnerHasNoTreeToChange(string operation)
		{
			// The BusinessObject is never saved, so the service is initialised with no current
			// node.
			TreeService service = new TreeService();
			((IBusinessObjectService)service).Init(new BusinessObject(_task));
			MetaObject child = new MetaObject(_task);
			MetaObject other = new MetaObject(_task);

			Assert.Null(service.CurrentNode);
			// Every operation throws NotAssignedWithTreeException, including InsertAfter with a
			// null reference node.
			Assert.Throws<NotAssignedWithTreeException>(() =>
			{
				switch (operation)
				{
					case "append": service.AppendChild(child); break;
					case "insert after nothing": service.InsertAfter(child, null); break;
					case "insert after": service.InsertAfter(child, other); break;
					case "insert before": service.InsertBefore(child, other); break;
					case "remove": service.RemoveChild(child); break;
					default: service.RemoveAll(); break;
				}
			});
			// Reading children doesn't throw; with no node it returns an empty result.
			Assert.Empty(service.GetChildNodes());
		}

		[Theory]
		[InlineData(true, 5, "[t01].[ProjectId]=@Param1")]
		[InlineData(true, null, "[t01].[ProjectId] IS NULL")]
		[InlineData(false, 5, null)]
		public void ChildNodesAreTheDirectChildrenInTheScope(bool scoped, int? scopeObjectId, string scopeCondition)
		{
			// Unscoped cases keep the default settings, whose scope field is empty.
			if (scoped)
				_task.Attributes["McTreeRelationInfo"] = ScopedInfo(true);

			// Parent id 7 is bound as Param0; a scope id of 5 becomes a second parameter, while a
			// null scope id becomes IS NULL with no parameter.
			SqlScript select = InMemoryModel.CaptureSelect(() => TreeManager.GetChildNodes(_task, 7, scopeObjectId));
			string sql = select.ToString();

			Assert.Contains("([t01].[ParentId]=@Param0)", sql);
			Assert.Equal(7, select.Parameters[0].Value);
			// For the unscoped case only the text after WHERE is checked, since ProjectId still
			// appears in the select list.
			if (scopeCondition != null)
				Assert.Contains(scopeCondition, sql);
			else
				Assert.DoesNotContain("[t01].[ProjectId]", sql.Substring(sql.IndexOf("WHERE")));
			// Direct children are ordered by ScopeIndex in every case here, including the unscoped
			// one whose settings have UseScopeIndex false.
			Assert.EndsWith("ORDER BY [t01].[ScopeIndex]", sql.TrimEnd());
		}

		[Theory]
		[InlineData(true, "ORDER BY [t01].[ScopeIndex]")]
		[InlineData(false, "ORDER BY [t01].[OutlineNumber]")]
		public void AllChildNodesAreTheNodesBelowTheIdAtAnyDepth(bool useScopeIndex, string order)
		{
			TreeServiceMetaClassInfo info = new TreeServiceMetaClassInfo();
			info.UseScopeIndex = useScopeIndex;
			_task.Attributes["McTreeRelationInfo"] = info;

			// Id 7 gives two patterns, one for 7 in an inner position and one for 7 as the root,
			// so a node numbered "7" or "2.7" itself doesn't match.
			SqlScript select = InMemoryModel.CaptureSelect(() => TreeManager.GetAllChildNodes(_task, 7, null));

			// "2.7.3" and "7.3" are below 7; "17.3" and "2.7" are not.
			Assert.Equal(new object[] { "%.7.%", "7.%" }, new object[] { select.Parameters[0].Value, select.Parameters[1].Value });
			Assert.Contains("([t01].[OutlineNumber] LIKE @Param0) OR ([t01].[OutlineNumber] LIKE @Param1)", select.ToString());
			// Unlike direct children, the order of all descendants follows UseScopeIndex.
			Assert.EndsWith(order, select.ToString().TrimEnd());
		}

		[Fact]
		public void PathToANodeIsItsAncestorsFromTheRoot()
		{
			MetaObject root = new MetaObject(_task);
			root.Properties["OutlineNumber"].Value = "12";
			MetaObject deep = new MetaObject(_task);
			deep.Properties["OutlineNumber"].Value = "3.7.12";

			// A root outline number has no ancestors, so the result is empty.
			Assert.Empty(TreeManager.GetPathToNode(_task, new TreeNode(root)));
			SqlScript select = InMemoryModel.CaptureSelect(() => TreeManager.GetPathToNode(_task, new TreeNode(deep)));

			// "3.7.12" becomes the id list "3,7,12," with dots turned into commas and a trailing
			// comma; ordering by OutlineLevel puts the root first.
			Assert.Equal("3,7,12,", select.Parameters[0].Value);
			Assert.EndsWith("ORDER BY [t01].[OutlineLevel]", select.ToString().TrimEnd());
		}
	}
}
