using System;
using System.IO;
using System.Linq;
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

		// J5 through the window: opening a library fills the grid, and selecting a book feeds the
		// notes, link and images panels.
		[Fact]
		public void OpenedLibraryFillsGridAndFeedsPanels()
		{
			string root = Path.Combine(Path.GetTempPath(), "AlteNixWindow" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Path.Combine(root, "Fiction"));
			Directory.CreateDirectory(Path.Combine(root, "Poetry"));
			foreach (string file in new[] { "Fiction/Old Tales - 01.mp3", "Fiction/Old Tales - 02.mp3", "Poetry/Verses.mp3" })
			{
				File.WriteAllText(Path.Combine(root, file), string.Empty);
			}
			AppController.Config = AppController.Config ?? new AppSettings();
			// No library from an earlier test is reopened when the window loads.
			AppEvents.FromSettingsString("Primary=^Secondary=");
			try
			{
				using (MainWindow window = new MainWindow())
				{
					window.Show();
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
	}
}
