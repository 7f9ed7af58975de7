/*
 * Tests how configuration files spread across modules in an Apps folder are found and merged.
 * WriteApps lays out the files and is also used by ConfiguredCoreTests. Each test then asks
 * ObjectLayout, FileResolver or XmlCommand for one structure and class and checks the result as a
 * string. The files use these merge operations: add with beforeId or afterId, remove, set, clear,
 * and the {Extension} placeholder, which takes the module name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Mediachase.Velbero.Core;
using Xunit;

namespace Tests
{
	public class ObjectLayoutTests
	{
		/// <summary>
		/// Writes the files into a new apps folder: each path is "Module/Structure/File.xml" below
		/// the module's Config folder.
		/// </summary>
		internal static string WriteApps(string root, params string[] pathsAndContents)
		{
			// A null root makes a new temp folder. Either way the files go below root/Apps, and
			// that Apps path is returned.
			string apps = Path.Combine(root ?? Path.Combine(Path.GetTempPath(), "core-apps-" + Guid.NewGuid().ToString("N")), "Apps");
			// Arguments alternate path and content, so their count must be even, and each path
			// needs at least three '/' parts. Example: 'Core/Layout/ObjectEdit.@.xml' ends up at
			// Apps/Core/ConfigDir/Layout/ObjectEdit.@.xml.
			for (int i = 0; i < pathsAndContents.Length; i += 2)
			{
				string[] parts = pathsAndContents[i].Split('/');
				string dir = Path.Combine(apps, parts[0], FileResolver.ConfigDir, parts[1]);
				Directory.CreateDirectory(dir);
				File.WriteAllText(Path.Combine(dir, parts[2]), pathsAndContents[i + 1]);
			}
			return apps;
		}

		[Theory]
		[InlineData("Task", "<Layout><Block id=\"Main\" title=\"Extra main\"><Item id=\"Number\" /><Item id=\"Title\" /><Item id=\"ExtraDue\" /><Item id=\"ExtraOwner\" /></Block></Layout>")]
		[InlineData("Project", "<Layout></Layout>")]
		[InlineData("Note", "<Layout><Block id=\"Main\"><Item id=\"Title\" /><Item id=\"Body\" /></Block></Layout>")]
		public void GetLayout_MergesModuleFilesInNameOrder(string className, string expected)
		{
			// For Task, Core's ObjectEdit.@ adds Main with Title and Body. Extra's ObjectEdit.Task
			// then inserts ExtraDue and ExtraOwner after Title and Number before it, drops Body,
			// and sets title to 'Extra main'. The ObjectView file is not read for ObjectEdit. The
			// lower-case project file still matches Project and clears everything. Note gets only
			// the Core block.
			string apps = WriteApps(null,
				"Core/Layout/ObjectEdit.@.xml", "<Layout><add><Block id='Main'><Item id='Title'/><Item id='Body'/></Block></add></Layout>",
				"Core/Layout/ObjectView.@.xml", "<Layout><add><Block id='ViewOnly'/></add></Layout>",
				"Extra/Layout/ObjectEdit.Task.xml", "<Layout><Block id='Main'>" +
					"<add afterId='Title'><Item id='{Extension}Due'/><Item id='{Extension}Owner'/></add>" +
					"<add beforeId='Title'><Item id='Number'/></add>" +
					"<remove nodeId='Body'/>" +
					"<set name='title' value='{Extension} main'/></Block></Layout>",
				"Extra/Layout/objectedit.project.xml", "<Layout><clear/></Layout>");

			XmlDocument doc = (XmlDocument)ObjectLayout.GetLayout(apps, LayoutType.ObjectEdit, className, "Page");

			Assert.Equal(expected, doc.OuterXml);
		}

		[Fact]
		public void GetLayout_RemovesAndInsertsBesideNestedElements()
		{
			// Ids are found below the nested Body element: A is removed, C lands after B and D
			// before it, which gives D, B, C.
			string apps = WriteApps(null,
				"Core/Layout/ObjectEdit.@.xml", "<Layout><add><Body id='Body'><Block id='A'/><Block id='B'/></Body></add></Layout>",
				"Extra/Layout/ObjectEdit.Task.xml", "<Layout><remove nodeId='A'/><add afterId='B'><Block id='C'/></add><add beforeId='B'><Block id='D'/></add></Layout>");

			XmlDocument doc = (XmlDocument)ObjectLayout.GetLayout(apps, LayoutType.ObjectEdit, "Task", "Page");

			Assert.Equal("<Layout><Body id=\"Body\"><Block id=\"D\" /><Block id=\"B\" /><Block id=\"C\" /></Body></Layout>", doc.OuterXml);
		}

		/// <summary>
		/// Name parts compare by position, ignoring case; "@" on either side matches any part and
		/// extra parts are ignored. Files come sorted by name.
		/// </summary>
		[Theory]
		[InlineData("Task,List", "task.@,Task.List")]
		[InlineData("@,Edit", "@.Edit,Project,task.@")]
		[InlineData("Project,Edit", "@.Edit,Project")]
		[InlineData("", "@.Edit,Project,task.@,Task.List")]
		public void FileResolver_SelectorMatchesNameParts(string selector, string expected)
		{
			// The Menu file lies in another structure and is never listed. For 'Task,List',
			// Task.List and task.@ match. @.Edit fails because Edit differs from List, and Project
			// fails on its first part.
			string apps = WriteApps(null,
				"Core/Toolbar/Task.List.xml", "<Toolbar/>",
				"Core/Toolbar/task.@.xml", "<Toolbar/>",
				"Extra/Toolbar/@.Edit.xml", "<Toolbar/>",
				"Extra/Toolbar/Project.xml", "<Toolbar/>",
				"Extra/Menu/Task.xml", "<Menu/>");

			List<string> names = new List<string>();
			// An empty selector becomes null, which is expected to return all four Toolbar files.
			// The expected Key1 values are the file names without extension.
			foreach (FileResolverItem item in FileResolver.GetFilesSingleSelector(apps, "Toolbar", "*.xml", selector.Length == 0 ? null : selector.Split(',')))
				names.Add(item.Key1);

			Assert.Equal(expected, String.Join(",", names.ToArray()));
		}

		[Fact]
		public void XmlCommand_ReadsMetaViewCommands()
		{
			// The Project file's command must not appear for class Task, so only Open and Run are
			// read.
			string apps = WriteApps(null,
				"Core/MetaView/Task.@.xml", "<MetaView><Commands><add>" +
					"<Command id='Open'><CommandType>OpenWindow</CommandType><Url>~/Open.aspx</Url><Width>300</Width><Scroll>True</Scroll><UpdatePanelIds>a,,b,</UpdatePanelIds></Command>" +
					"<Command id='Run'><Handler>Run.Handler</Handler></Command>" +
					"</add></Commands></MetaView>",
				"Core/MetaView/Project.@.xml", "<MetaView><Commands><add><Command id='Other'/></add></Commands></MetaView>");

			IList<XmlCommand> commands = XmlCommand.GetListCommands(apps, "Task", "List", "Page");

			Assert.Equal(2, commands.Count);
			XmlCommand open = XmlCommand.GetCommandByName(commands, "Open");
			// Height and Resize were not given and come back empty and False. The empty entries in
			// 'a,,b,' are dropped, leaving a,b.
			Assert.Equal("OpenWindow|~/Open.aspx|300||True|False|a,b", open.CommandType + "|" + open.Url + "|" + open.Width + "|" + open.Height + "|" + open.Scroll + "|" + open.Resize + "|" + String.Join(",", new List<string>(open.UpdatePanelIds).ToArray()));
			XmlCommand run = XmlCommand.GetCommandByName(commands, "Run");
			// A command with no CommandType reads as Custom, with an empty Url and no update
			// panels.
			Assert.Equal("Custom||Run.Handler|0", run.CommandType + "|" + run.Url + "|" + run.Handler + "|" + run.UpdatePanelIds.Count);
			Assert.Null(XmlCommand.GetCommandByName(commands, "Other"));
		}

		[Theory]
		[InlineData("<CommandType>Popup</CommandType>", typeof(ArgumentException))]
		[InlineData("<Drag>yes</Drag>", typeof(FormatException))]
		public void XmlCommand_BadValueThrows(string element, Type exceptionType)
		{
			string apps = WriteApps(null, "Core/MetaView/Task.xml", "<MetaView><Commands><add><Command id='Bad'>" + element + "</Command></add></Commands></MetaView>");

			// An unknown command type and an unknown element both make reading fail, each with its
			// own exception type.
			Assert.Throws(exceptionType, () => XmlCommand.GetListCommands(apps, "Task", "List", ""));
		}
	}
}
