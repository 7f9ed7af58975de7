/*
 * Checks that form layouts survive conversion to and from XML. One test builds a two-row table in
 * code, writes it with FormDocument and reads it back. The others feed hand-written XML straight
 * to McXmlSerializer. Shape condenses a table to cell names with section and item counts, so each
 * case compares as a single string.
 */
using System;
using System.Collections.Generic;
using Mediachase.Velbero.Core.Layout;
using Mediachase.Velbero.Data;
using Xunit;

namespace Tests
{
	public class FormLayoutTests
	{
		[Fact]
		public void FormDocument_LayoutXml_RoundTrip()
		{
			// Width, column spec and cell padding 3 are expected back as '100%|50%;*|3'.
			FormTable table = new FormTable("100%", "50%;*", 3);
			FormRow row = new FormRow();
			table.Rows.Add(row);
			FormCell cell = new FormCell("left", 2);
			row.Cells.Add(cell);
			FormSection section = new FormSection("general", 1, true, 0);
			section.Labels.Add(new FormLabel("General", "en"));
			cell.Sections.Add(section);
			FormControl control = new FormControl("SmartTableLayout");
			control.Uid = "t1";
			control.CellPadding = 4;
			control.ReadOnly = true;
			control.Property = new FormControlProperty();
			FormItem item = new FormItem();
			item.RowIndex = 1;
			item.ColSpan = 2;
			// No language code is given, so the code reads back empty; this is the double bar in
			// the item's expected string.
			item.Labels.Add(new FormLabel("Title"));
			item.Control = new FormControl("MetaField");
			item.Control.Source = "Title";
			control.Items.Add(item);
			section.Control = control;
			row.Cells.Add(new FormCell("right", 1));
			// A second row with no cells checks that an empty row is kept, shown as '[]' in the
			// shape.
			table.Rows.Add(new FormRow());

			FormDocument doc = new FormDocument();
			doc.FormTable = table;
			string xml = doc.GetFormTableXml();

			FormDocument loaded = new FormDocument();
			loaded.LoadFormTableFromXml(xml);
			FormTable t = loaded.FormTable;

			Assert.Equal("100%|50%;*|3", t.Width + "|" + t.Columns + "|" + t.CellPadding);
			Assert.Equal("[left/1/1,right/0/0]|[]", Shape(t));
			// Column spans come back per cell: 2 for left and 1 for right, matching the
			// constructors above.
			Assert.Equal("2,1", t.Rows[0].Cells[0].ColSpan + "," + t.Rows[0].Cells[1].ColSpan);
			FormSection s = t.Rows[0].Cells[0].Sections[0];
			Assert.Equal("general|1|True|0|General/en", s.Uid + "|" + s.BorderType + "|" + s.ShowLabel + "|" + s.ItemIndex + "|" + s.Labels[0].Title + "/" + s.Labels[0].Code);
			FormControl c = s.Control;
			Assert.Equal("SmartTableLayout|t1|4|True", c.Type + "|" + c.Uid + "|" + c.CellPadding + "|" + c.ReadOnly);
			// The controlType attribute stays out of Attributes; the Property element is read back.
			Assert.Null(c.Attributes["controlType"]);
			Assert.NotNull(c.Property);
			FormItem i = Assert.Single(c.Items);
			Assert.Equal("1|2|Title||MetaField|Title", i.RowIndex + "|" + i.ColSpan + "|" + i.Labels[0].Title + "|" + i.Labels[0].Code + "|" + i.Control.Type + "|" + i.Control.Source);
		}

		/// <summary>
		/// Empty elements and unknown children are stepped over, and reading resumes at the next sibling.
		/// </summary>
		[Theory]
		[InlineData("<Table cellPadding='0' xmlns='TableLayout' />", "")]
		[InlineData("<Table cellPadding='0' xmlns='TableLayout'><Row /><Row><Cell colSpan='1' name='a' /><Cell colSpan='2' name='b'></Cell></Row></Table>", "[]|[a/0/0,b/0/0]")]
		[InlineData("<Table cellPadding='0' xmlns='TableLayout'><Note /><!-- c --><Row><Other /><Cell colSpan='1' name='x' /><Cell colSpan='1' name='a'><Section uid='s' /><Section uid='t'><Control controlType='C' /></Section></Cell></Row></Table>", "[x/0/0,a/2/0]")]
		[InlineData("<Table cellPadding='0' xmlns='TableLayout'><Row><Cell colSpan='1' name='a'><Section uid='s'><Control controlType='C'><Property /><Item uid='i' /></Control></Section></Cell><Cell colSpan='1' name='b' /></Row></Table>", "[a/1/1,b/0/0]")]
		public void FormTable_Read_SkipsEmptyAndUnknownElements(string xml, string expected)
		{
			// In the third case the Note element, the comment and Other are passed over. The empty
			// section s still counts, and section t's control has no items, which gives x/0/0 and
			// a/2/0.
			Assert.Equal(expected, Shape(McXmlSerializer.GetObject<FormTable>(xml)));
		}

		[Theory]
		[InlineData("<Table xmlns='TableLayout' />")]
		[InlineData("<Table cellPadding='wide' xmlns='TableLayout' />")]
		[InlineData("<Table cellPadding='0' xmlns='TableLayout'><Row><Cell name='a' /></Row></Table>")]
		public void FormTable_Read_MissingOrBadNumberThrows(string xml)
		{
			// A missing cellPadding, a non-numeric one and a Cell without colSpan each make the
			// read throw instead of taking zero.
			Assert.Throws<InvalidOperationException>(() => McXmlSerializer.GetObject<FormTable>(xml));
		}

		/// <summary>
		/// "[cell/sections/items,...]" per row, rows joined by '|'.
		/// </summary>
		static string Shape(FormTable table)
		{
			List<string> rows = new List<string>();
			foreach (FormRow row in table.Rows)
			{
				List<string> cells = new List<string>();
				foreach (FormCell cell in row.Cells)
				{
					// Only sections with a control add items. For example, the round-trip left
					// cell has one section whose control holds one item, so it prints left/1/1.
					int items = 0;
					foreach (FormSection section in cell.Sections)
						if (section.Control != null)
							items += section.Control.Items.Count;
					cells.Add(cell.Name + "/" + cell.Sections.Count + "/" + items);
				}
				rows.Add("[" + String.Join(",", cells.ToArray()) + "]");
			}
			return String.Join("|", rows.ToArray());
		}
	}
}
