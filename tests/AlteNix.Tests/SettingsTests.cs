/*
 * Tests for saving and loading settings. Each test gets its own temporary folder. One test runs
 * the real application start and shutdown twice with XDG_DATA_HOME pointed at that folder, to show
 * that values survive a restart through the status file. The other tests check the text codec, the
 * date format, the one-line forms of AppSettings and User, and backup rotation in RotatingLogFile.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using AlteNix;
using Support;
using Xunit;

namespace AlteNix.Tests
{
	/// <summary>
	/// Tests in the same xUnit collection never run in parallel, so tests that change the static
	/// AppController state cannot overlap.
	/// </summary>
	[Collection("AppController")]
	public class SettingsTests : IDisposable
	{
		/// <summary>
		/// xUnit creates a new instance for every test, so each test gets its own unique folder,
		/// and Dispose removes it with everything inside.
		/// </summary>
		private readonly string folder = Path.Combine(Path.GetTempPath(), "AlteNixSettings" + Guid.NewGuid().ToString("N"));

		public SettingsTests()
		{
			Directory.CreateDirectory(this.folder);
		}

		public void Dispose()
		{
			Directory.Delete(this.folder, true);
		}

		// The first start creates the data folder and log, closing writes the status file, and a
		// second start reads the settings back from it.
		[Fact]
		public void StartupAndShutdownKeepSettingsAcrossRuns()
		{
			string oldHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
			string oldDirectory = Environment.CurrentDirectory;
			// Pointing XDG_DATA_HOME at the test folder keeps the data folder, the log and the
			// status file inside it, which the next assertion checks.
			Environment.SetEnvironmentVariable("XDG_DATA_HOME", this.folder);
			try
			{
				AppController.Config = null;
				AppController.Startup();
				Assert.StartsWith(this.folder, AppController.DataFolder);
				Assert.True(File.Exists(AppController.LogFilePath));
				string statusFile = Path.Combine(AppController.GetDataPath(), App2.UiStrings.StatusFileName());
				// The status file must not exist yet; the assertion after the first shutdown then
				// proves that shutdown created it.
				Assert.False(File.Exists(statusFile));
				AppController.Config.CurrentPort = 9123;
				AppController.Config.Bounds.Rectangle = new Rectangle(10, 20, 640, 480);
				AppController.ShutdownApp(false);
				Assert.True(File.Exists(statusFile));

				// Clearing Config before the second start means the values checked below must come
				// from the status file, not from the object already in memory.
				AppController.Config = null;
				AppController.Startup();
				AppController.ShutdownApp(true);
				Assert.Equal(9123, AppController.Config.CurrentPort);
				Assert.Equal(new Rectangle(10, 20, 640, 480), AppController.Config.Bounds.Rectangle);
			}
			finally
			{
				// The current directory is put back in case startup changed it, so later tests are
				// not affected.
				Environment.CurrentDirectory = oldDirectory;
				Environment.SetEnvironmentVariable("XDG_DATA_HOME", oldHome);
			}
		}

		/// <summary>
		/// Split cuts only at the first '='. "Name=a=b" gives "Name" and "a=b", "=x" gives an empty
		/// key, and text with no '=' returns false with both outputs null.
		/// </summary>
		[Theory]
		[InlineData("Name=a=b", true, "Name", "a=b")]
		[InlineData("=x", true, "", "x")]
		[InlineData("NoPair", false, null, null)]
		public void SplitCutsAtTheFirstEquals(string pair, bool expected, string key, string value)
		{
			Assert.Equal(expected, SettingsTextCodec.Split(pair, out string k, out string v));
			Assert.Equal(key, k);
			Assert.Equal(value, v);
		}

		[Theory]
		[InlineData("plain name")]
		[InlineData("a^b`c=d")]
		[InlineData("100%5E sure%")]
		[InlineData("two\r\nlines\n")]
		public void PackedTextHasNoSeparatorsAndUnpacks(string text)
		{
			// Pack must remove '^', '`', '=', CR and LF, because these act as separators in the
			// settings lines. The cases with percent signs check that text already containing them
			// still unpacks exactly.
			string packed = SettingsTextCodec.Pack(text);
			Assert.Equal(-1, packed.IndexOfAny(new[] { '^', '`', '=', '\r', '\n' }));
			Assert.Equal(text, SettingsTextCodec.Unpack(packed));
		}

		[Theory]
		[InlineData(DateTimeKind.Local)]
		[InlineData(DateTimeKind.Utc)]
		[InlineData(DateTimeKind.Unspecified)]
		public void DatesRoundTripWhateverTheCulture(DateTimeKind kind)
		{
			// The leap day, the milliseconds and the 1234 extra ticks require the format to keep
			// the full tick value, and each DateTimeKind must come back unchanged.
			DateTime date = new DateTime(2024, 2, 29, 23, 5, 6, 789, kind).AddTicks(1234);
			CultureInfo culture = Thread.CurrentThread.CurrentCulture;
			Thread.CurrentThread.CurrentCulture = new CultureInfo("ar-SA");
			try
			{
				string text = SettingsTextCodec.WriteDateTime(date);
				// The date is written under one culture and read under another, so the text must
				// not depend on the current culture.
				Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
				DateTime read = SettingsTextCodec.ReadDateTime(text);
				Assert.Equal(date, read);
				Assert.Equal(kind, read.Kind);
			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = culture;
			}
		}

		[Fact]
		public void AppSettingsRoundTripInOneLine()
		{
			AppSettings settings = new AppSettings
			{
				AutoSearch = true,
				ConfirmOnExit = false,
				ShowSearchVariableDescription = false,
				ShowToolTips = false,
				CurrentPort = 65000
			};
			settings.Bounds.Rectangle = new Rectangle(-8, 5, 1200, 900);
			string text = settings.ToSettingsString();
			Assert.Equal(-1, text.IndexOfAny(new[] { '\r', '\n' }));
			// GetValue removes the "ProgramSettings:" prefix, so the constructor gets only the
			// settings text.
			AppSettings read = new AppSettings(SettingsTextCodec.GetValue("ProgramSettings:" + text, "ProgramSettings:"));
			Assert.Equal(text, read.ToSettingsString());
			Assert.Equal(new Rectangle(-8, 5, 1200, 900), read.Bounds.Rectangle);
			Assert.Equal(65000, read.CurrentPort);
			// A port value that is not a number throws FormatException; it is not ignored.
			Assert.Throws<FormatException>(() => new AppSettings("CurrentPort=port"));
		}

		// A user's base and extended settings written as one line and parsed back, bookmarks
		// (BookmarkEntry lines nested in the User line) included.
		[Fact]
		public void UserLineRoundTrip()
		{
			string track = Path.Combine(this.folder, "Fiction", "Old - 01.mp3");
			Directory.CreateDirectory(Path.GetDirectoryName(track));
			// The empty track file exists so that GetBookmarkPath(0) can resolve to its full path.
			File.WriteAllText(track, string.Empty);
			User user = new User { Id = "7", Enabled = false, ShowBookDetails = true, SkipIncrement = 30, View = User.ViewEnum.Search, SearchType = User.SearchTypeEnum.Files };
			user.SetName("ann^=`x");
			user.SetPassword("p=w^d");
			user.SetDefaultAudioBasePath(this.folder);
			user.SetSearchMatchAny(true);
			user.LastLoginTime = new DateTime(2023, 1, 2, 3, 4, 5, DateTimeKind.Utc);
			user.ClientIpAddress = "127.0.0.1";
			user.SetPlayBookmark(new BookmarkEntry { BasePath = this.folder, Folder = "Fiction", FileName = "Old - 01.mp3", Index = 4 });
			user.GetBookmarks().Add(new BookmarkEntry { BasePath = this.folder, Folder = "Poems", FileName = "New.mp3", Index = 2 });
			user.GetBookmarks().Add(new BookmarkEntry { BasePath = this.folder, FileName = "Gone.mp3" });

			// The base and extended parts are joined by '^', which is why names and passwords
			// containing '^', '=' and '`' must be packed.
			User read = new User(user.SerializeBaseSettings() + "^" + user.SerializeAllSettings());

			// LastRequestTime is never set, so it comes back as DateTime.MinValue.
			Assert.Equal(new object[] { "7", "ann^=`x", "p=w^d", this.folder, false, true, 30, User.ViewEnum.Search, User.SearchTypeEnum.Files, true, user.LastLoginTime, DateTimeKind.Utc, DateTime.MinValue, "127.0.0.1" },
				new object[] { read.Id, read.GetName(), read.GetPassword(), read.GetDefaultAudioBasePath(), read.Enabled, read.ShowBookDetails, read.SkipIncrement, read.View, read.SearchType, read.GetSearchMatchAny(), read.LastLoginTime, read.LastLoginTime.Kind, read.LastRequestTime, read.ClientIpAddress });
			Assert.Equal(4, read.GetPlayBookmark().Index);
			Assert.Equal(track, read.GetBookmarkPath(0));
			// A bookmark with no Folder reads back with an empty folder and index 0.
			Assert.Equal(new[] { "Poems|New.mp3|2", "|Gone.mp3|0" }, read.GetBookmarks().Select(b => b.Folder + "|" + b.FileName + "|" + b.Index));
		}

		[Fact]
		public void RotatingLogFileKeepsCountBackups()
		{
			string path = Path.Combine(this.folder, "Status.txt");
			// With a count of 2, four writes leave version 4 in Status.txt, version 3 in .1 and
			// version 2 in .2, and version 1 is dropped.
			RotatingLogFile file = new RotatingLogFile(path, 2);
			Assert.Empty(file.GetLatestBackupLines());
			for (int i = 1; i <= 4; i++)
			{
				file.WriteBackup("version " + i + Environment.NewLine + "second line");
			}
			Assert.Equal(new[] { "Status.txt", "Status.txt.1", "Status.txt.2" }, Directory.GetFiles(this.folder).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal));
			Assert.Equal(new[] { "version 4", "second line" }, file.GetLatestBackupLines());
			Assert.StartsWith("version 2", File.ReadAllText(path + ".2"));
			File.Delete(path);
			// Once the main file is gone, the latest lines come from the .1 backup, which holds
			// version 3.
			Assert.Equal("version 3", file.GetLatestBackupLines()[0]);
		}
	}
}
