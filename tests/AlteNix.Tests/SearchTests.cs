/*
 * Builds three books under a temp root, two of them with notes files of bracketed fields, and
 * loads them into a Library once per test. Queries run through ScanJob, the expression and
 * condition parsers, the extra-columns dialog and the FieldNameRegistry settings line. Search
 * starts a job and blocks until Finished, keeping the last status text so error tests can read it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Cryptography;
using Support;
using Xunit;

namespace AlteNix.Tests
{
	/// <summary>
	/// Search and extra search columns over a temporary library of three books.
	/// </summary>
	public class SearchTests : IDisposable
	{
		private readonly string root = Path.Combine(Path.GetTempPath(), "SearchTests" + Guid.NewGuid().ToString("N"));

		private readonly Library library;

		public SearchTests()
		{
			// Notes hold one "[Field] value" per line; Cantata's track count of 12 and Requiem's
			// of 3 lie on either side of the "5" used in the comparisons, and Grimm has no notes
			// file.
			Book("Music", "Cantata", "[Composer] Johann Sebastian Bach\n[TrackCount] 12\n[Series] Sacred");
			Book("Music", "Requiem", "[Composer] Mozart\n[TrackCount] 3");
			Book("Stories", "Grimm", null);
			library = new Library(root, null);
			library.Load();
		}

		private void Book(string folder, string name, string notes)
		{
			Directory.CreateDirectory(Path.Combine(root, folder, name));
			File.WriteAllText(Path.Combine(root, folder, name + ".mp3"), "x");
			if (notes != null)
			{
				File.WriteAllText(Path.Combine(root, folder, name, "notes.txt"), notes);
			}
		}

		public void Dispose()
		{
			Directory.Delete(root, true);
		}

		private static string Key(string key)
		{
			// Keys use the platform separator, so expected keys written with "/" are converted
			// before comparing.
			return key.Replace('/', Path.DirectorySeparatorChar);
		}

		/// <summary>
		/// Runs the query as the main window does: Start, then wait for Finished.
		/// </summary>
		private ScanJob Search(string query, bool compiled, out string status)
		{
			ScanJob job = new ScanJob { Source = library };
			string text = null;
			using (ManualResetEvent done = new ManualResetEvent(false))
			{
				// Only the last status text is kept; null afterwards means no status was reported.
				job.StatusChanged += (s, e) => text = e.GetText();
				job.Finished += (s, e) => done.Set();
				job.Start(query, compiled);
				// Ten seconds bounds the wait, so a job that never finishes fails the test instead
				// of hanging it.
				Assert.True(done.WaitOne(10000));
			}
			status = text;
			return job;
		}

		[Theory]
		[InlineData("grimm", false, "Stories/Grimm")]
		[InlineData("sebastian", false, "Music/Cantata")]
		[InlineData("SearchComposer = \"mozart\"", true, "Music/Requiem")]
		[InlineData("[SearchTrackCount > \"5\"] or [SearchComposer = \"Mozart\"]", false, "Music/Cantata|Music/Requiem")]
		[InlineData("[music] and not ([SearchComposer contains \"moz\"])", false, "Music/Cantata")]
		[InlineData("not [SearchComposer = \"Mozart\"]", false, "Music/Cantata|Stories/Grimm")]
		public void QueryFindsTheRightBooks(string query, bool compiled, string expected)
		{
			// Every book is scanned whatever matches, hence a count of three; the lowercase
			// "mozart" case shows that equality ignores case.
			ScanJob job = Search(query, compiled, out string status);
			Assert.Null(status);
			Assert.Equal(3, job.GetScannedCount());
			Assert.Equal(expected.Split('|').Select(Key), job.GetMatches().Select(m => m.Record.Key).OrderBy(k => k));
		}

		[Theory]
		[InlineData("[abc", null)]
		[InlineData("[SearchNope = \"x\"]", "Unknown search variable")]
		[InlineData("[SearchTrackCount contains \"3\"]", "does not fit")]
		public void BadQueryReportsTheError(string query, string message)
		{
			ScanJob job = Search(query, false, out string status);
			// null: the tokenizer's own message for an unclosed bracket.
			Assert.Contains(message ?? App2.UiStrings.UnclosedBracket(), status);
			// A failed parse yields no matches at all.
			Assert.Equal(0, job.GetMatchCount());
		}

		[Theory]
		[InlineData("SearchComposer = Bach", false)]
		[InlineData("SearchComposer ~ \"Bach\"", false)]
		[InlineData("SearchComposer = \"Bach", false)]
		[InlineData("= \"Bach\"", false)]
		[InlineData("SearchComposer = \"Bach\" x", false)]
		[InlineData("Composer = \"Bach\"", true)]
		public void FieldConditionParserRefusesBadInput(string text, bool compiled)
		{
			// Each case breaks one rule: an unquoted value, the unknown operator ~, an unclosed
			// quote, a missing name, trailing text, and the bare name Composer when compiled is
			// set.
			Assert.Throws<QueryException>(() => FieldConditionParser.Parse(text, new ColumnCatalog.CatalogParseContext(compiled, true)));
		}

		/// <summary>
		/// T is true, F false and U unknown (the book has no [Label] note) for the Cantata.
		/// </summary>
		[Theory]
		[InlineData("T and F", "False")]
		[InlineData("T or F", "True")]
		[InlineData("U and F", "False")]
		[InlineData("U or T", "True")]
		[InlineData("U and T", "Unknown")]
		[InlineData("not F", "True")]
		[InlineData("not U", "Unknown")]
		public void EvaluationIsThreeValued(string query, string expected)
		{
			// The replacements are safe because none of the inserted conditions contains a capital
			// T, F or U, so a later replacement never alters an earlier one.
			query = query.Replace("T", "[SearchComposer contains \"bach\"]").Replace("F", "[SearchComposer = \"Mozart\"]").Replace("U", "[SearchLabel = \"x\"]");
			Condition condition = ExpressionParser.Parse(query, new ColumnCatalog.CatalogParseContext(false, true));
			ColumnCatalog book = new ColumnCatalog(library.Records[Key("Music/Cantata")], library, false);
			// "and" gives False if either side is False, "or" gives True if either is True, and
			// otherwise Unknown carries through; "not" leaves Unknown unchanged.
			Assert.Equal(expected, condition.Evaluate(book).Value.ToString());
		}

		[Fact]
		public void DialogChoiceReachesTheResultColumns()
		{
			// Config is static and may already have been set by another test, so it is created
			// only when missing.
			AppController.Config = AppController.Config ?? new AppSettings();
			// SearchLabel starts as the only extra column, and the dialog must show it checked.
			FieldNameRegistry.ExtraColumns = new List<string> { "SearchLabel" };
			using (ExtraSearchColumnsDialog dialog = new ExtraSearchColumnsDialog())
			{
				dialog.Show();
				List<SearchVariableSelectionControl> groups = dialog.Controls.OfType<SearchVariableSelectionControl>().ToList();
				Assert.Equal(new[] { "SearchLabel" }, groups.SelectMany(g => g.CheckedItems).Select(c => c.Name));
				foreach (SearchVariableSelectionControl group in groups)
				{
					CheckedListBox list = group.Controls[0].Controls.OfType<CheckedListBox>().Single();
					for (int i = 0; i < list.Items.Count; i++)
					{
						// Every group is rewritten so that only SearchComposer stays checked,
						// which unchecks SearchLabel.
						list.SetItemChecked(i, list.Items[i].ToString() == "SearchComposer");
					}
				}
				// A custom item-field column, added through the name box and the add button.
				dialog.Controls.OfType<NotesFieldNameControl>().Single().SetFieldName("SearchItem_Field_Series");
				// The add button is found by its caption text.
				dialog.Controls.OfType<Button>().Single(b => b.Text == "タグを追加").PerformClick();
				dialog.Close();
			}
			// The registry is read only after the dialog has closed.
			Assert.Equal(new[] { "SearchComposer", "SearchItem_Field_Series" }, FieldNameRegistry.ExtraColumns);
			ColumnCatalog match = Search("[SearchTrackCount > \"5\"]", false, out string status).GetMatches().Single();
			// GetColumnValue returns Cantata's Composer note and, through the custom item-field
			// column, its Series note.
			Assert.Equal(new[] { "Johann Sebastian Bach", "Sacred" }, FieldNameRegistry.ExtraColumns.Select(match.GetColumnValue));
		}

		[Fact]
		public void RegistryLineKeepsTemplatesAndColumns()
		{
			// The registry is static, so its line is saved here and restored in finally to leave
			// other tests unaffected.
			string before = FieldNameRegistry.ToSettingsString();
			try
			{
				FieldNameRegistry.Templates.Clear();
				// The names and field lists include colon, semicolon, pipe, comma and non-ASCII
				// characters, so the round trip shows the line keeps all of them intact.
				FieldNameRegistry.AddTemplate("a:b;c|d", new List<string> { "x,y", "題名" });
				// A null field list reads back as an empty one.
				FieldNameRegistry.AddTemplate("Empty", null);
				FieldNameRegistry.ExtraColumns = new List<string> { "SearchComposer", "SearchItem_Field_%|" };
				string line = FieldNameRegistry.ToSettingsString();
				FieldNameRegistry.FromSettingsString(line);
				Assert.DoesNotContain("\n", line);
				Assert.Equal(new[] { "a:b;c|d", "Empty" }, FieldNameRegistry.Templates.Keys);
				Assert.Equal(new[] { "x,y", "題名" }, FieldNameRegistry.GetFieldNames("a:b;c|d"));
				Assert.Empty(FieldNameRegistry.GetFieldNames("Empty"));
				Assert.Equal(new[] { "SearchComposer", "SearchItem_Field_%|" }, FieldNameRegistry.ExtraColumns);
			}
			finally
			{
				FieldNameRegistry.FromSettingsString(before);
			}
		}

		[Theory]
		[InlineData("Series", false)]
		[InlineData("SearchItem_Field_", false)]
		[InlineData("SearchItem_Field_a.b", false)]
		[InlineData("SearchItem_Field_Series", true)]
		public void CustomFieldNameIsChecked(string name, bool valid)
		{
			// shown counts the windows the timer closed; a valid name must leave it at zero.
			int shown = 0;
			using (NotesFieldNameControl control = new NotesFieldNameControl())
			using (System.Windows.Forms.Timer closer = new System.Windows.Forms.Timer { Interval = 200 })
			{
				// A refused name shows a message box: close it from its own modal loop.
				closer.Tick += (s, e) => Application.OpenForms.Cast<Form>().ToList().ForEach(f => { shown++; f.Close(); });
				closer.Start();
				control.SetFieldName(name);
				// Refused names are one without the SearchItem_Field_ prefix, the bare prefix, and
				// one with a dot after the prefix.
				Assert.Equal(valid, control.ValidateFieldName());
			}
			Assert.Equal(valid, shown == 0);
		}
	}
}
