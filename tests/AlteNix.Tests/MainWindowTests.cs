using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Support;
using Xunit;

namespace AlteNix.Tests
{
	[Collection("AppController")]
	public class MainWindowTests
	{
		private static T Find<T>(Control parent) where T : Control
		{
			return parent.Controls.OfType<T>().Concat(parent.Controls.Cast<Control>().Select(Find<T>)).FirstOrDefault(c => c != null);
		}

		private static T Field<T>(MainWindow window, string name)
		{
			return (T)typeof(MainWindow).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(window);
		}

		// A temp library of empty tracks; no library from an earlier test is reopened when the
		// window loads.
		private static string MakeLibrary(params string[] files)
		{
			string root = Path.Combine(Path.GetTempPath(), "AlteNixWindow" + Guid.NewGuid().ToString("N"));
			foreach (string file in files)
			{
				Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(root, file)));
				File.WriteAllText(Path.Combine(root, file), string.Empty);
			}
			AppController.Config = AppController.Config ?? new AppSettings();
			AppEvents.FromSettingsString("Primary=^Secondary=");
			return root;
		}

		// The library grid through the window: the panels start with no book (no notes, link box disabled),
		// opening a library fills the grid, and selecting a book feeds the notes, link and images
		// panels.
		[Fact]
		public void OpenedLibraryFillsGridAndFeedsPanels()
		{
			string root = MakeLibrary("Fiction/Old Tales - 01.mp3", "Fiction/Old Tales - 02.mp3", "Poetry/Verses.mp3");
			try
			{
				using (MainWindow window = new MainWindow())
				{
					window.Show();
					Assert.False(Find<NotesFieldValueControl>(Find<BookDetailsNotesControl>(window)).Visible);
					Assert.False(Find<TextBox>(Find<BookDetailsUrlControl>(window)).Enabled);
					window.OpenLibrary(root, null);
					BookDetailsGridView grid = Find<BookDetailsGridView>(window);
					Assert.Equal(4, grid.RowCount);
					grid.SelectCell(3, 1);
					Assert.Equal("Poetry" + Path.DirectorySeparatorChar + "Verses", Find<BookDetailsNotesControl>(window).GetBookContext().GetRecord().Key);
					Assert.Same(grid.GetCurrentItem(), Find<BookDetailsUrlControl>(window).GetBookContext());
					Assert.Equal("Verses.mp3", Find<BookDetailsImagesControl>(window).GetBookContext().GetRecord().MainFile.Name.Split(Path.DirectorySeparatorChar).Last());
					window.Close();
				}
			}
			finally
			{
				Directory.Delete(root, true);
			}
		}

		// Search through the window: with "Search all" unchecked only the books in the chosen folder
		// and its subfolders are listed, not those of a folder whose name starts the same.
		[Fact]
		public void SearchInAFolderListsOnlyItsBooks()
		{
			string root = MakeLibrary("Crime/Book A.mp3", "Crime/Deep/Book B.mp3", "Crime Novels/Book C.mp3");
			try
			{
				using (MainWindow window = new MainWindow())
				{
					window.Show();
					window.OpenLibrary(root, null);
					FolderCheckStateControl folders = Find<FolderCheckStateControl>(window);
					folders.SetCheckState(CheckState.Unchecked);
					Find<CueTextBox>(folders).Text = "Crime";
					Field<TextBox>(window, "queryBox").Text = "Book";
					// The search button is on a tab not shown, so its handler is called directly.
					typeof(MainWindow).GetMethod("RunSearch", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(window, null);
					DataGridView results = Field<DataGridView>(window, "resultsGrid");
					for (int i = 0; i < 1000 && results.RowCount == 0; i++)
					{
						Application.DoEvents();
						Thread.Sleep(10);
					}
					string separator = Path.DirectorySeparatorChar.ToString();
					Assert.Equal(new[] { "Crime" + separator + "Book A", "Crime" + separator + "Deep" + separator + "Book B" },
						results.Rows.Cast<DataGridViewRow>().Select(row => (string)row.Cells[0].Value).OrderBy(key => key).ToArray());
					window.Close();
				}
			}
			finally
			{
				Directory.Delete(root, true);
			}
		}
	}
}
