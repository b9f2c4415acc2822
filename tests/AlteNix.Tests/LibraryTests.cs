/*
 * Exercises the library scan, grid export, book renaming, the link and image panels, the crop and
 * rotate helpers, track-name parsing, node sorting and the per-roots library cache. Every test
 * gets a fresh temp root built by the constructor from small text files and two PNGs, and Dispose
 * deletes it recursively. Private fields and event handlers of dialogs and panels are reached by
 * reflection through Field and Call, so these tests drive the UI without ever showing a window.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using AlteNix;
using Support;
using Xunit;

namespace AlteNix.Tests
{
	// Library in a temp folder: book Fiction/Old (two primary tracks, one secondary, cover,
	// playlist, book folder with notes and one page) and book Poetry/Solo (one track).
	public class LibraryTests : IDisposable
	{
		/// <summary>
		/// A GUID suffix gives every test instance its own folder, so tests running side by side
		/// never share files.
		/// </summary>
		private readonly string root = Path.Combine(Path.GetTempPath(), "libtest-" + Guid.NewGuid().ToString("N"));
		private readonly string primary, secondary;
		private static readonly string Old = Path.Combine("Fiction", "Old");

		public LibraryTests()
		{
			primary = Path.Combine(root, "p");
			secondary = Path.Combine(root, "s");
			Touch(primary, "Fiction/Old - 01.mp3", "Fiction/Old - 02.mp3", "Fiction/Old.m3u", "Fiction/Old/notes.txt", "Poetry/Solo.mp3");
			Touch(secondary, "Fiction/Old - 01.mp3");
			// Cover and page get different colours and sizes so their bytes differ, which the swap
			// test relies on to see that contents traded places.
			SavePng(Path.Combine(primary, "Fiction", "Old.jpg"), Color.Red, 8);
			SavePng(Path.Combine(primary, "Fiction", "Old", "page-001.png"), Color.Blue, 6);
		}

		public void Dispose()
		{
			Directory.Delete(root, true);
		}

		private static void Touch(string folder, params string[] names)
		{
			foreach (string name in names)
			{
				// Names are written with forward slashes and converted to the platform separator;
				// each file's content is its own relative name, so the files differ in size and
				// bytes.
				string path = Path.Combine(folder, name.Replace('/', Path.DirectorySeparatorChar));
				Directory.CreateDirectory(Path.GetDirectoryName(path));
				File.WriteAllText(path, name);
			}
		}

		private static void SavePng(string path, Color color, int size)
		{
			using (var bitmap = new Bitmap(size, size))
			{
				using (var g = Graphics.FromImage(bitmap))
					g.Clear(color);
				bitmap.Save(path, ImageFormat.Png);
			}
		}

		private Library Open()
		{
			return AppEvents.GetLibrary(primary, secondary, true);
		}

		private static T Field<T>(object owner, string name)
		{
			// A misspelt name makes GetField return null, and the test then fails with a
			// NullReferenceException rather than an assertion message.
			return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
		}

		private static void Call(object owner, string name)
		{
			// Invokes a private handler with a null sender and EventArgs.Empty, so it only fits
			// handlers taking exactly those two parameters.
			owner.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(owner, new object[] { null, EventArgs.Empty });
		}

		[Fact]
		public void ScanShowsOneRowPerBookAndPerFileOfAGroup()
		{
			using (var grid = new BookDetailsGridView { Width = 1000 })
			{
				grid.ConfigureGrid();
				grid.SetLibrary(Open());
				// Columns: toggle, key, file, main, alt, date. Pages in the book folder are no books.
				Assert.Equal(5, grid.RowCount);
				// Row 0 is the Fiction/Old book row, showing track 01 as both main and alternate;
				// rows 1 to 3 are its two primary files and the secondary one. Solo, with a single
				// track, gets only its book row, which gives 1 + 3 + 1 = 5 rows.
				Assert.Equal(Old, grid.Rows[0].Cells[1].Value);
				Assert.Equal("Old - 01.mp3", grid.Rows[0].Cells[3].Value);
				Assert.Equal("Old - 01.mp3", grid.Rows[0].Cells[4].Value);
				Assert.Equal(new object[] { "Old - 01.mp3", "Old - 02.mp3", "Old - 01.mp3" }, new[] { 1, 2, 3 }.Select(i => grid.Rows[i].Cells[2].Value));
				Assert.Equal(Path.Combine("Poetry", "Solo"), grid.Rows[4].Cells[1].Value);
			}
			BookRecord old = Open().FindBook(Old);
			// The secondary root's copy of track 01 becomes the book's alternate file.
			Assert.Equal(BookFile.BookLocation.Secondary, old.AltFile.Location);
			// Cato here is the .m3u playlist beside the tracks, and the notes file is found inside
			// the book folder.
			Assert.Equal(new[] { "Old.jpg", "Old.m3u", "notes.txt" }, new[] { old.Cover, old.Cato, old.NotesFilePath }.Select(f => Path.GetFileName(f.Name)));
			Assert.Null(old.UrlFile);
		}

		[Fact]
		public void ExportWritesOneLinePerBookWithEightFields()
		{
			using (var grid = new BookDetailsGridView { Width = 1000 })
			using (var stream = new MemoryStream())
			{
				grid.ConfigureGrid();
				grid.SetLibrary(Open());
				using (var writer = new StreamWriter(stream, Encoding.UTF8))
					grid.ExportRows(writer);
				// TrimStart drops the byte order mark that a StreamWriter with Encoding.UTF8
				// writes first; ToArray still works after the writer has closed the memory stream.
				string[] lines = Encoding.UTF8.GetString(stream.ToArray()).TrimStart('\uFEFF').Split(new[] { Environment.NewLine }, StringSplitOptions.None);
				Assert.Equal(5, lines.Length); // header, two books, the blank end line and the split's tail
				// The first book line is Fiction/Old: its key, a path ending in the last primary
				// track, and an empty fifth field.
				string[] fields = lines[1].Split(grid.Separator);
				Assert.Equal(8, fields.Length);
				Assert.Equal(Old, fields[0]);
				Assert.EndsWith(Path.Combine("Fiction", "Old - 02.mp3"), fields[2]);
				Assert.Equal(string.Empty, fields[4]);
			}
		}

		[Fact]
		public void RenameBookRenamesFolderTracksPlaylistAndCover()
		{
			Library library = Open();
			using (var dialog = new RenameBookDialog { book = library.FindBook(Old), primaryRoot = primary, secondaryRoot = secondary })
			{
				// The load handler runs first, as when the dialog opens, and only then is the new
				// name typed and OK pressed.
				Call(dialog, "RenameAudioBookDialog_Load");
				Field<TextBox>(dialog, "txtStringToRename").Text = "New";
				Call(dialog, "BtnOk_Click");
				Assert.Equal(DialogResult.OK, dialog.DialogResult);
			}
			// Reloading from disk makes the asserts see the renamed files instead of the records
			// held before the rename.
			library.Load();
			Assert.Null(library.FindBook(Old));
			BookRecord renamed = library.FindBook(Path.Combine("Fiction", "New"));
			// Three files: the two primary tracks and the secondary one, all carried over to the
			// new name.
			Assert.Equal(3, renamed.GetFileCount());
			Assert.Equal("New.jpg", Path.GetFileName(renamed.Cover.Name));
			Assert.Equal("New.m3u", Path.GetFileName(renamed.Cato.Name));
			Assert.NotNull(renamed.NotesFilePath);
		}

		[Fact]
		public void LinkTypedInThePanelIsSavedAndReadBackAfterARescan()
		{
			Library library = Open();
			using (var panel = new BookDetailsUrlControl { PrimaryBookStorage = library })
			{
				// Index 0 of this sort is Fiction/Old, whose folder then receives link.url.
				panel.SetBookContext(BookNode.SortRecords(library.Records.Values, n => n.GetRecord().Key, false)[0]);
				// The surrounding spaces are deliberate; the saved URL line shows that they are
				// trimmed.
				Field<TextBox>(panel, "urlTextBox").Text = " https://example.org/book ";
				panel.CommitUrl();
			}
			// The link is saved as an Internet shortcut inside the book folder, where the later
			// rescan picks it up.
			string[] lines = File.ReadAllLines(Path.Combine(primary, Old, "link.url"));
			Assert.Equal(new[] { "[InternetShortcut]", "URL=https://example.org/book" }, lines);

			library.Load();
			using (var panel = new BookDetailsUrlControl { PrimaryBookStorage = library })
			{
				// A fresh root node is built from the reloaded record, so the text box can only be
				// filled from the saved file.
				panel.SetBookContext(new BookRootNode(library.FindBook(Old), null));
				Assert.Equal("https://example.org/book", Field<TextBox>(panel, "urlTextBox").Text);
			}
		}

		// The images panel pages through cover and pages whatever the track count (five here): Insert
		// is enabled below four images, and swap-forward does nothing on the last page.
		[Fact]
		public void SwapForwardExchangesCoverAndFirstPageAndSelectsThePage()
		{
			// Tracks 03 and 04 bring the book to five tracks; the constructor's tree is rebuilt
			// for every test, so no other test sees them.
			Touch(primary, "Fiction/Old - 03.mp3", "Fiction/Old - 04.mp3");
			Library library = Open();
			BookRootNode node = library.GetImagesNode(library.FindBook(Old));
			string cover = library.GetAbsoluteFilePath(node.GetFile());
			// Single() also asserts that the images node has exactly one page child.
			string page = library.GetAbsoluteFilePath(node.Children.Single().GetFile());
			byte[] coverBytes = File.ReadAllBytes(cover), pageBytes = File.ReadAllBytes(page);
			BookNode selected = null;
			using (var panel = new BookDetailsImagesControl { PrimaryBookStorage = library })
			{
				// The handler records the node the panel selects after a swap.
				panel.AddPageSelected(new EventHandler<ItemSelectedArgs>((s, e) => selected = e.GetItem()));
				panel.SetBookContext(node);
				Image coverImage = Field<PictureBox>(panel, "pctImage").Image;
				Assert.True(Field<Button>(panel, "m_btnInsert").Enabled);
				Call(panel, "SwapForward_Click");
				// Showing the selected page puts the panel on the last page, so the second swap
				// must leave the files as the first one left them.
				panel.SetBookContext(selected);
				Call(panel, "SwapForward_Click");
				// The image the page replaced is disposed, not left to the finalizer.
				Assert.Throws<ArgumentException>(() => coverImage.Width);
			}
			// Bytes are compared, not names: both files keep their paths and only their contents
			// trade places.
			Assert.Equal(pageBytes, File.ReadAllBytes(cover));
			Assert.Equal(coverBytes, File.ReadAllBytes(page));
			Assert.Same(node.Children[0], selected);
		}

		[Fact]
		public void InsertSavesTheNextFreePageAndCutPointMarksTheBookCut()
		{
			Library library = Open();
			BookRecord old = library.FindBook(Old);
			using (var image = new Bitmap(4, 4))
				Assert.Equal(1, library.Insert_Before(old, image));
			Assert.True(File.Exists(Path.Combine(primary, Old, "page-002.png")));
			Assert.False(old.Is_Cut());
			// Children[1] is the page just inserted; a cut point on it turns Is_Cut from false to
			// true.
			Assert.True(library.Add_CutPoint_For_Audio(library.GetImagesNode(old).Children[1]));
			Assert.True(old.Is_Cut());
		}

		[Fact]
		public void RedoCropTrimsUniformBordersAndClearRotateDropsTheOrientation()
		{
			string path = Path.Combine(root, "crop.png");
			// The image is 20x10 and white, with a 4x3 black block at (5,2); trimming the uniform
			// white borders must leave exactly that block.
			using (var bitmap = new Bitmap(20, 10))
			{
				using (var g = Graphics.FromImage(bitmap))
				{
					g.Clear(Color.White);
					g.FillRectangle(Brushes.Black, 5, 2, 4, 3);
				}
				bitmap.Save(path, ImageFormat.Png);
				// A JPEG copy is kept for the rotate half, because the orientation is written to
				// it as a TIFF IFD tag.
				bitmap.Save(path + ".jpg", ImageFormat.Jpeg);
			}
			Assert.True(CollectionHelpers.Redo_Crop(path));
			using (var cropped = Image.FromFile(path))
				Assert.Equal(new Size(4, 3), cropped.Size);

			using (var file = (TagLib.Image.File)TagLib.File.Create(path + ".jpg"))
			{
				((TagLib.Image.ImageTag)file.GetTag(TagLib.TagTypes.TiffIFD, true)).Orientation = TagLib.Image.ImageOrientation.RightTop;
				file.Save();
			}
			Assert.True(CollectionHelpers.Clear_Rotate(path + ".jpg"));
			using (var file = (TagLib.Image.File)TagLib.File.Create(path + ".jpg"))
				Assert.Equal(TagLib.Image.ImageOrientation.None, file.ImageTag.Orientation);
		}

		// A track is "<name> - NN.ext" or "<name>.ext"; any other suffix is part of the name.
		[Theory]
		[InlineData("Tale - 07.ogg", "Tale")]
		[InlineData("Tale.m4b", "Tale")]
		[InlineData("Tale - Intro.flac", "Tale - Intro")]
		public void TrackNamesGiveTheBookKey(string track, string name)
		{
			Touch(primary, "Drama/" + track);
			Assert.NotNull(Open().FindBook(Path.Combine("Drama", name)));
		}

		[Fact]
		public void SortRecordsPutsFilesUnderTheirBookInKeyOrder()
		{
			Library library = Open();
			var nodes = BookNode.SortRecords(library.Records.Values, n => n.GetRecord().Key, true);
			// Solo sorts before Old, and Old's root node is followed by its three file nodes, so
			// "Old" appears four times while Solo has no children.
			Assert.Equal(new[] { "Solo", "Old", "Old", "Old", "Old" }, nodes.Select(n => n.GetRecord().sTitle));
			Assert.IsType<BookRootNode>(nodes[1]);
			Assert.All(nodes.Skip(2), n => Assert.Same(nodes[1], n.GetRoot()));
			Assert.Empty(((BookRootNode)nodes[0]).Children);
		}

		[Fact]
		public void GetLibraryKeepsOneLibraryPerRootsAndRemembersTheRoots()
		{
			// A primary root that does not exist yields null instead of a library.
			Assert.Null(AppEvents.GetLibrary(Path.Combine(root, "missing"), null, true));
			Library library = Open();
			Assert.Same(library, AppEvents.GetLibrary(primary, secondary, false));
			// A different pair of roots yields a separate library with its own id.
			Assert.NotEqual(library.GetId(), AppEvents.GetLibrary(secondary, null, false).GetId());
			Open();
			// The settings string is captured after Open so that it holds these roots; replacing
			// primary with root and reading it back must change LastPrimaryRoot.
			string settings = AppEvents.ToSettingsString();
			AppEvents.FromSettingsString(AppEvents.ToSettingsString().Replace(primary, root));
			Assert.Equal(root, AppEvents.LastPrimaryRoot);
			// Reading the saved string back restores the remembered roots, because AppEvents keeps
			// them in static state shared with other tests.
			AppEvents.FromSettingsString(settings);
			Assert.Equal(secondary, AppEvents.LastSecondaryRoot);
		}
	}
}
