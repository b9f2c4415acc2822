using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using AlteNix;
using Support;
using Xunit;

namespace AlteNix.Tests
{
	public class ControlsTests
	{
		// Each control reads its image list from its embedded .resx in InitializeComponent and then
		// names every image (SetKeyName), so the placeholder must hold that many images.
		[Theory]
		[InlineData(typeof(BookDetailsNotesControl), 9)]
		[InlineData(typeof(BookDetailsImagesControl), 8)]
		[InlineData(typeof(BookDetailsUrlControl), 5)]
		[InlineData(typeof(AdBarControl), 10)]
		public void ControlLoadsItsImageList(Type type, int count)
		{
			using (var control = (Control)Activator.CreateInstance(type, true))
			{
				var images = (ImageList)type.GetFields(BindingFlags.Instance | BindingFlags.NonPublic)
					.Single(f => f.FieldType == typeof(ImageList)).GetValue(control);
				Assert.Equal(count, images.Images.Count);
			}
		}

		// A header click sorts by !IsColumnAscending(column): the ascending sorted column turns
		// descending, any other column starts ascending; only the sorted column shows a glyph.
		[Fact]
		public void SortGlyphsRecordTheSortOrder()
		{
			using (var grid = new BetterGridView())
			{
				grid.AddColumn("+/-");
				int key = grid.AddColumn("Key", 100, "tip");
				Assert.Equal(-1, grid.SortColumn);
				grid.SetSortGlyphs(new BetterGridView.SortParams { Column = key, Ascending = true });
				Assert.Equal(key, grid.SortColumn);
				Assert.True(grid.IsColumnAscending(key));
				Assert.False(grid.IsColumnAscending(0));
				Assert.Equal(SortOrder.Ascending, grid.Columns[key].HeaderCell.SortGlyphDirection);
				grid.SetSortGlyphs(new BetterGridView.SortParams { Column = 0, Ascending = false });
				Assert.False(grid.IsColumnAscending(0));
				Assert.Equal(SortOrder.None, grid.Columns[key].HeaderCell.SortGlyphDirection);
				Assert.Equal(SortOrder.Descending, grid.Columns[0].HeaderCell.SortGlyphDirection);
			}
		}

		private class TypingGrid : BetterGridView
		{
			internal void Type(char c) { OnKeyPress(new KeyPressEventArgs(c)); }
		}

		// Typed keys build a prefix searched in the searchable columns from the current row on; a
		// lone space is left to the grid (it toggles groups).
		[Fact]
		public void TypingMovesToTheFirstMatchingRow()
		{
			using (var grid = new TypingGrid())
			{
				grid.AddColumn("+/-");
				grid.AddSearchableColumn(grid.AddColumn("Key", 100, "tip"));
				foreach (var key in new[] { "apple", "banana", "Berry" })
					grid.Rows.Add("", key);
				grid.CurrentCell = grid.Rows[0].Cells[1];
				grid.Type(' ');
				Assert.Equal(0, grid.CurrentCell.RowIndex);
				grid.Type('b');
				Assert.Equal(1, grid.CurrentCell.RowIndex);
				grid.Type('E');
				Assert.Equal(2, grid.CurrentCell.RowIndex);
				Assert.EndsWith("bE", grid.StatusText);
			}
		}

		private static T Field<T>(object owner, string name)
		{
			return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
		}

		// A note's text box grows by one line height per line, not by the line spacing
		// scaled per em (which makes every note too tall).
		[Fact]
		public void NoteFieldGrowsByOneLineHeightPerLine()
		{
			using (var field = new NotesFieldValueControl())
			{
				field.Notes = "x";
				field.ResizeToContent();
				int oneLine = field.Height;
				field.Notes = "x" + string.Concat(Enumerable.Repeat(Environment.NewLine + "x", 10));
				field.ResizeToContent();
				float lineHeight = Field<TextBox>(field, "txtFieldNameText").Font.GetHeight();
				Assert.InRange(field.Height - oneLine, 10 * lineHeight - 1, 10 * lineHeight + 1);
			}
		}

		// A wheel over a note's text box (no scroll bars) is handled by the box's parent, which
		// passes it on towards the scrolling notes panel.
		[Fact]
		public void WheelOverANoteTextGoesToItsParent()
		{
			using (var field = new NotesFieldValueControl())
			{
				TextBox text = Field<TextBox>(field, "txtFieldNameText");
				bool parentGotWheel = false;
				text.Parent.MouseWheel += (s, e) => parentGotWheel = true;
				Message wheel = Message.Create(text.Handle, 0x20A, new IntPtr(-120 << 16), IntPtr.Zero);
				text.WindowTarget.OnMessage(ref wheel);
				Assert.True(parentGotWheel);
			}
		}

		// The dialogs fix their height with MinimumSize = MaximumSize; scaling for a larger font
		// must scale those limits too, or the dialog stays clipped at its designer size.
		[Fact]
		public void LimitSizingFormScalesItsLimits()
		{
			using (var form = new LimitSizingForm())
			{
				form.MaximumSize = new Size(700, 132);
				form.MinimumSize = new Size(193, 132);
				form.Scale(new SizeF(2f, 1.5f));
				Assert.Equal(new Size(1400, 198), form.MaximumSize);
				Assert.Equal(new Size(386, 198), form.MinimumSize);
			}
		}
	}
}
