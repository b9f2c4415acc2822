using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Cryptography;
using Support;
using Xunit;

namespace AlteNix.Tests
{
	// Temp library: book Shelf/Tale (tracks of 2 s and 3 s, notes file), book Shelf/Bad (one
	// track, a folder where its notes file belongs) and book Shelf/Empty (one 0-byte track).
	public class NotesTests : IDisposable
	{
		private static readonly string NL = Environment.NewLine;
		private static readonly string Tale = Path.Combine("Shelf", "Tale");
		private readonly string root = Path.Combine(Path.GetTempPath(), "notestest-" + Guid.NewGuid().ToString("N"));
		private readonly long taleSize;

		public NotesTests()
		{
			Directory.CreateDirectory(Path.Combine(root, "Shelf", "Bad", "notes.txt"));
			taleSize = Wav("Shelf/Tale - 01.wav", 2) + Wav("Shelf/Tale - 02.wav", 3);
			Wav("Shelf/Bad.wav", 1);
			File.WriteAllBytes(Path.Combine(root, "Shelf", "Empty - 01.wav"), new byte[0]);
		}

		public void Dispose()
		{
			Directory.Delete(root, true);
		}

		// 16-bit mono PCM at 8000 Hz; returns the file size.
		private long Wav(string name, int seconds)
		{
			int data = seconds * 16000;
			string path = Path.Combine(root, name);
			using (var w = new BinaryWriter(File.Create(path)))
			{
				w.Write("RIFF".ToCharArray()); w.Write(36 + data); w.Write("WAVEfmt ".ToCharArray());
				w.Write(16); w.Write((short)1); w.Write((short)1); w.Write(8000); w.Write(16000); w.Write((short)2); w.Write((short)16);
				w.Write("data".ToCharArray()); w.Write(data); w.Write(new byte[data]);
			}
			return new FileInfo(path).Length;
		}

		private Library Load(string notes = null)
		{
			if (notes != null)
			{
				Directory.CreateDirectory(Path.Combine(root, Tale));
				File.WriteAllText(Path.Combine(root, Tale, "notes.txt"), notes);
			}
			var library = new Library(root, null);
			library.Load();
			return library;
		}

		private string NotesText()
		{
			return File.ReadAllText(Path.Combine(root, Tale, "notes.txt"));
		}

		private static List<MetaNotesItem> Run(MetaNotesWorker worker, Library library, MetaNotesWorker.WorkMode mode)
		{
			var items = library.Records.Values.OrderBy(r => r.Key).Select(r => new MetaNotesItem { File = r }).ToList();
			using (var done = new ManualResetEvent(false))
			{
				EventHandler finished = (s, e) => done.Set();
				worker.Finished += finished;
				worker.Start(items, mode);
				Assert.True(done.WaitOne(20000));
				worker.Finished -= finished;
			}
			return items;
		}

		// Notes metadata: Write imports count, duration and size of the tracks into the notes (the notes
		// file is created), Read gets them back, a second Write changes nothing; a folder in
		// place of the notes file or an unreadable track makes that book an Error.
		[Fact]
		public void MetaNotesWorkerWritesAndReadsMetadata()
		{
			var library = Load();
			var worker = new MetaNotesWorker { Store = library };
			var written = Run(worker, library, MetaNotesWorker.WorkMode.Write);
			Assert.Equal(new[] { MetaNotesOperationState.Error, MetaNotesOperationState.Error, MetaNotesOperationState.Updated }, written.Select(i => i.State).ToArray());
			Assert.Equal("[Track count] 2" + NL + "[Duration] 0:00:05" + NL + "[Size] " + taleSize, NotesText());

			var read = Run(worker, library, MetaNotesWorker.WorkMode.Read)[2];
			Assert.Equal(MetaNotesOperationState.FromNotes, read.State);
			Assert.Equal(new long[] { 2, 5, taleSize }, new[] { read.Number(), read.Duration(), read.Size() });

			Assert.Equal(MetaNotesOperationState.NoChange, Run(worker, library, MetaNotesWorker.WorkMode.Write)[2].State);
		}

		// Text before the first caption stays first; a caption line's rest and the following
		// lines form the value (trimmed); "[]" or a bracket not at the line start is no caption.
		[Theory]
		[InlineData("[A] one\n[B] two\n\n three \n", "[A] one\n[B] two\n\n three")]
		[InlineData(" intro \n[ A ]one\r\n[B]", "intro\n[A] one\n[B] ")]
		[InlineData("[] x\n [C] y\n[D] z", "[] x\n [C] y\n[D] z")]
		public void NotesDocumentNormalizesAndRoundTrips(string text, string expected)
		{
			expected = expected.Replace("\n", NL);
			string written = new NotesDocument(text).GetTextToWrite();
			Assert.Equal(expected, written);
			Assert.Equal(written, new NotesDocument(written).GetTextToWrite());
		}

		[Fact]
		public void NotesDocumentListsNotesAndValues()
		{
			var notes = new NotesDocument("lead\n[A] one\n[B] two\nthree");
			Assert.Equal(new[] { "A", "B" }, notes.Captions);
			Assert.Equal("two" + NL + "three", notes.GetNoteValue("B"));
			Assert.Null(notes.GetNoteValue("C"));
		}

		// Durations are written h:mm:ss (hours unbounded) and parsed back by ParseDuration; sizes by ParseSize.
		[Theory]
		[InlineData(59, "0:00:59")]
		[InlineData(90061, "25:01:01")]
		public void MetadataNotesParseBack(long seconds, string text)
		{
			var result = new ImportResult { TotalSeconds = seconds, TotalBytes = 1234567890123 };
			result.GetSecondNote(out string caption, out string value);
			Assert.Equal(text, value);
			Assert.Equal(seconds, CollectionHelpers.ParseDuration(value));
			result.GetThirdNote(out caption, out value);
			Assert.Equal(1234567890123, DateFormatter.ParseSize(value));
		}

		private static void Call(object target, string method)
		{
			target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, new object[] { null, EventArgs.Empty });
		}

		// The notes panel shows the book's notes, saves an edit, inserts the chosen template's
		// fields at the top and pastes the metadata notes (a second paste replaces them).
		[Fact]
		public void NotesPanelLoadsEditsAndImports()
		{
			var library = Load("[Author] Someone\n[Plot] one\ntwo");
			using (var panel = new BookDetailsNotesControl { PrimaryBookStorage = library })
			{
				panel.CreateNoteFields();
				BookRecord record = library.FindBook(Tale);
				panel.SetBookContext(new BookRootNode(record, record.MainFile));
				Assert.Equal("[Author] Someone" + NL + "[Plot] one" + NL + "two", panel.NormalizedNotesText);

				var fields = (List<NotesFieldValueControl>)typeof(BookDetailsNotesControl).GetField("m_FieldValueControls", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(panel);
				fields[0].Notes = "Other";
				panel.SaveNotesToFile();
				Assert.Equal("[Author] Other" + NL + "[Plot] one" + NL + "two", NotesText());

				string template = "T" + Guid.NewGuid().ToString("N");
				FieldNameRegistry.AddTemplate(template, new List<string> { "Title", "Year" });
				panel.TemplateName = template;
				Call(panel, "BtnImportNotesClick");
				Call(panel, "BtnPasteNotesClick");
				Call(panel, "BtnPasteNotesClick");
				Assert.Equal("[Title] " + NL + "[Year] " + NL + "[Author] Other" + NL + "[Plot] one" + NL + "two" + NL
					+ "[Track count] 2" + NL + "[Duration] 0:00:05" + NL + "[Size] " + taleSize, NotesText());
			}
		}

		// Bringing the caret into view keeps the notes panel's scroll position in its range,
		// for a caret far below the already scrolled panel and for one above it.
		[Fact]
		public void NotesPanelScrollsTheCaretIntoViewWithinItsRange()
		{
			var library = Load(string.Concat(Enumerable.Range(0, 12).Select(i => "[N" + i + "] one" + NL + "two" + NL)));
			using (var form = new Form { Size = new System.Drawing.Size(300, 300) })
			{
				var panel = new BookDetailsNotesControl { PrimaryBookStorage = library, Dock = DockStyle.Fill };
				form.Controls.Add(panel);
				panel.CreateNoteFields();
				BookRecord record = library.FindBook(Tale);
				panel.SetBookContext(new BookRootNode(record, record.MainFile));
				form.Show();
				var container = (NotesScrollPanel)typeof(BookDetailsNotesControl).GetField("NotesControlsContainer", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(panel);
				MethodInfo bringIntoView = typeof(BookDetailsNotesControl).GetMethod("field_OnSubControlEnter", BindingFlags.Instance | BindingFlags.NonPublic);
				container.VerticalScroll.Value = 20;
				bringIntoView.Invoke(panel, new object[] { null, new NotesFieldValueControl.CaretEventArgs(container.PointToScreen(new System.Drawing.Point(0, 10000)), true) });
				Assert.Equal(container.VerticalScroll.Maximum, container.VerticalScroll.Value);
				bringIntoView.Invoke(panel, new object[] { null, new NotesFieldValueControl.CaretEventArgs(container.PointToScreen(new System.Drawing.Point(0, -10000)), true) });
				Assert.Equal(0, container.VerticalScroll.Value);
			}
		}

		// Note templates: OK refuses an empty or an existing name (the dialog stays open, the registry keeps
		// the old template) and registers a new one.
		[Fact]
		public void AddNoteTemplateDialogChecksTheName()
		{
			string name = "T" + Guid.NewGuid().ToString("N");
			FieldNameRegistry.AddTemplate(name, new List<string> { "Kept" });
			using (var dialog = new AddNoteTemplateDialog())
			using (var closer = new System.Windows.Forms.Timer { Interval = 100 })
			{
				// Closes the message box the refusal shows.
				closer.Tick += (s, e) => { foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f != dialog).ToList()) f.Close(); };
				closer.Start();
				var text = (TextBox)typeof(AddNoteTemplateDialog).GetField("nameTextBox", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(dialog);
				var ok = (Button)typeof(AddNoteTemplateDialog).GetField("okButton", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(dialog);
				MethodInfo click = typeof(Button).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic);
				foreach (string refused in new[] { "  ", " " + name })
				{
					text.Text = refused;
					click.Invoke(ok, new object[] { EventArgs.Empty });
					Assert.Equal(DialogResult.None, dialog.DialogResult);
				}
				Assert.Equal(new[] { "Kept" }, FieldNameRegistry.Templates[name]);
				text.Text = name + "2";
				click.Invoke(ok, new object[] { EventArgs.Empty });
				Assert.Equal(DialogResult.OK, dialog.DialogResult);
				Assert.True(FieldNameRegistry.Templates.ContainsKey(name + "2"));
			}
		}
	}
}
