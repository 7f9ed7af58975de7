/*
 * Tests McMetaViewPreference: field order, hiding and widths, and the collapsed state of group
 * rows kept through MetaViewGroupUtil. NewPreference gives each test a fresh Task view with fields
 * A to E. Visible prints the visible field names in order so results compare as one string.
 */
using System;
using System.Collections.Generic;
using Mediachase.Velbero.Core;
using Mediachase.Velbero.Data;
using Mediachase.Velbero.Data.Meta.Management;
using Microsoft.Xml.Serialization.GeneratedAssembly;
using Xunit;

namespace Tests
{
	public class ViewPreferenceTests
	{
		static McMetaViewPreference NewPreference()
		{
			MetaClass metaClass = new MetaClass("Task", "Task");
			MetaView view = new MetaView(metaClass, "TaskList", "Tasks");
			foreach (string name in new string[] { "A", "B", "C", "D", "E" })
				view.AvailableFields.Add(new MetaField(name, name));
			McMetaViewPreference preference = new McMetaViewPreference();
			preference.MetaView = view;
			return preference;
		}

		static string Visible(McMetaViewPreference preference)
		{
			List<string> names = new List<string>();
			foreach (MetaField field in preference.GetVisibleMetaField())
				names.Add(field.Name);
			return String.Join(",", names.ToArray());
		}

		[Fact]
		public void Preference_SerializerRoundTrip_KeepsOrderWidthsLeftFilterAndCollapsedGroups()
		{
			McMetaViewPreference preference = NewPreference();
			preference.HideMetaField("B");
			// Once B is hidden the visible list is A,C,D,E. Visible index 3 is therefore E, and
			// moving it to 0 yields E,A,C,D.
			preference.ChangeMetaFieldOrder(3, 0);
			preference.SetMetaFieldWidth(0, 220);
			preference.LeftFilterName = "Mine";
			MetaViewGroupUtil.Collapse(MetaViewGroupByType.Primary, preference, "a");

			// The serializer class comes from the pregenerated XML serializer assembly named in
			// the using directives.
			string xml = McXmlSerializer.GetString<McMetaViewPreferenceSerializer, McMetaViewPreference>(preference);
			McMetaViewPreference loaded = McXmlSerializer.GetObject<McMetaViewPreferenceSerializer, McMetaViewPreference>(xml);
			// The view is attached again from the original before any visible fields are read.
			loaded.MetaView = preference.MetaView;

			Assert.Equal("E,A,C,D", Visible(loaded));
			Assert.Equal(220, loaded.GetMetaFieldWidth(0, 150));
			// Index 1 has no stored width, so the fallback of 150 passed in is returned.
			Assert.Equal(150, loaded.GetMetaFieldWidth(1, 150));
			Assert.Equal("Mine", loaded.LeftFilterName);
			// The collapsed group key (an object typed by xsi:type in the XML) comes back as a string.
			Assert.True(MetaViewGroupUtil.IsCollapsed(MetaViewGroupByType.Primary, loaded, "a"));
		}

		/// <summary>
		/// Indices are positions among the visible fields; the moved field lands at the new index.
		/// </summary>
		[Theory]
		[InlineData("1>3", "A,C,D,B,E")]
		[InlineData("3>1", "A,D,B,C,E")]
		[InlineData("4>0", "E,A,B,C,D")]
		[InlineData("3>1 0>4", "D,B,C,E,A")]
		[InlineData("2>2", "A,B,C,D,E")]
		public void ChangeMetaFieldOrder_MovesOneField(string moves, string expected)
		{
			McMetaViewPreference preference = NewPreference();
			foreach (string move in moves.Split(' '))
			{
				string[] ends = move.Split('>');
				// Each move takes the field out and reinserts it. For '3>1 0>4', D goes to index 1
				// (A,D,B,C,E), then A goes to index 4, which gives D,B,C,E,A.
				preference.ChangeMetaFieldOrder(int.Parse(ends[0]), int.Parse(ends[1]));
			}

			Assert.Equal(expected, Visible(preference));
		}

		/// <summary>
		/// Steps: "C:k"/"E:k" collapse/expand one group, "CA"/"EA" all, "T:k" toggles; the result
		/// lists the collapsed keys among a, b.
		/// </summary>
		[Theory]
		[InlineData("", "")]
		[InlineData("C:a", "a")]
		[InlineData("C:a C:a E:a", "")]
		[InlineData("CA", "a,b")]
		[InlineData("CA E:b", "a")]
		[InlineData("C:a CA E:a EA", "")]
		[InlineData("T:b T:a T:b", "a")]
		[InlineData("CA T:a", "b")]
		public void CollapsedGroups_FollowModeAndExceptions(string steps, string collapsed)
		{
			McMetaViewPreference preference = NewPreference();
			foreach (string step in steps.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
			{
				// A step longer than two characters is an operation letter, a colon and a key.
				// Otherwise the whole step is CA or EA and the key is null.
				string key = step.Length > 2 ? step.Substring(2) : null;
				switch (step.Substring(0, step.Length > 2 ? 1 : 2))
				{
					case "C": MetaViewGroupUtil.Collapse(MetaViewGroupByType.Primary, preference, key); break;
					case "E": MetaViewGroupUtil.Expand(MetaViewGroupByType.Primary, preference, key); break;
					case "T": MetaViewGroupUtil.CollapseOrExpand(MetaViewGroupByType.Primary, preference, key); break;
					case "CA": MetaViewGroupUtil.CollapseAll(MetaViewGroupByType.Primary, preference); break;
					case "EA": MetaViewGroupUtil.ExpandAll(MetaViewGroupByType.Primary, preference); break;
				}
			}

			List<string> keys = new List<string>();
			foreach (string key in new string[] { "a", "b" })
				if (MetaViewGroupUtil.IsCollapsed(MetaViewGroupByType.Primary, preference, key))
					keys.Add(key);
			// A second collapse is undone by one expand. Expanding b after collapse-all leaves
			// only a collapsed, and toggling a after collapse-all expands it.
			Assert.Equal(collapsed, String.Join(",", keys.ToArray()));
			// The secondary level keeps its own state.
			Assert.False(MetaViewGroupUtil.IsCollapsed(MetaViewGroupByType.Secondary, preference, "a"));
		}
	}
}
