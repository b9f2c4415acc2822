/*
 * Builds a throwaway tree of eight small files for the listing tests and deletes it in finally
 * blocks. The menu test feeds WM_SYSCOMMAND messages straight into HandleMessage on a real form.
 * The ad-bar test prepends the stubs/bin folder to PATH and points XDG_OPEN_LOG at a temp file, so
 * the shell launch can be seen through that file; both variables are restored afterwards.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;
using Support;
using Xunit;

namespace AlteNix.Tests
{
	/// <summary>
	/// Windows-only calls through the stand-ins: FileEntry over kernel32 (stubs/win32), SystemMenu over
	/// user32, and the ad bar's click through the desktop shell (stubs/bin/xdg-open).
	/// </summary>
	public class PlatformTests
	{
		/// <summary>
		/// Mixed case (c.MP3), nesting two levels deep and non-matching .txt files exercise
		/// case-insensitive matching and recursion.
		/// </summary>
		private static readonly string[] Files = { "a.mp3", "b.txt", "c.MP3", "sub/d.mp3", "sub/e.txt", "sub/deep/f.mp3", "other/g.txt", "other/inner/h.mp3" };

		private static string MakeTree()
		{
			string root = Path.Combine(Path.GetTempPath(), "PlatformTests" + Guid.NewGuid().ToString("N"));
			foreach (string file in Files)
			{
				string path = Path.Combine(root, file);
				Directory.CreateDirectory(Path.GetDirectoryName(path));
				// Each file holds its own relative name, so "sub/deep/f.mp3" is 14 bytes long, the
				// size the next test expects.
				File.WriteAllText(path, file);
			}
			return root;
		}

		[Theory]
		[InlineData("*.mp3", false, "a.mp3 c.MP3")]
		[InlineData("*.mp3", true, "a.mp3 c.MP3 sub/d.mp3 sub/deep/f.mp3 other/inner/h.mp3")]
		[InlineData("*", true, "a.mp3 b.txt c.MP3 sub/d.mp3 sub/e.txt sub/deep/f.mp3 other/g.txt other/inner/h.mp3")]
		[InlineData("*.mp3|a*| |*.MP3", false, "a.mp3 c.MP3")]
		[InlineData("*.txt|*.*|*.mp3", true, "a.mp3 b.txt c.MP3 sub/d.mp3 sub/e.txt sub/deep/f.mp3 other/g.txt other/inner/h.mp3")]
		public void GetFileListMatchesPatternsOnceEach(string pattern, bool recursive, string expected)
		{
			string root = MakeTree();
			try
			{
				// Substring removes the root and its separator, leaving relative paths.
				string[] listed = FileEntry.GetFileList(root, pattern, recursive).Select(e => e.FullName.Substring(root.Length + 1)).ToArray();
				// No path may appear twice even when several patterns match it, as a.mp3 matches
				// both *.mp3 and a* in the fourth case.
				Assert.Equal(listed.Distinct().Count(), listed.Length);
				Assert.Equal(expected.Replace('/', Path.DirectorySeparatorChar).Split(' ').OrderBy(n => n), listed.OrderBy(n => n));
			}
			finally
			{
				Directory.Delete(root, true);
			}
		}

		[Fact]
		public void EnumerateFilesReportsSizeAndWriteTime()
		{
			string root = MakeTree();
			try
			{
				string path = Path.Combine(root, "sub", "deep", "f.mp3");
				// The write time is set in UTC and compared with an unspecified-kind DateTime of
				// the same clock value; DateTime equality compares ticks and ignores Kind.
				File.SetLastWriteTimeUtc(path, new DateTime(2021, 3, 4, 5, 6, 7, DateTimeKind.Utc));
				// The pattern f* from sub, searched recursively, finds only deep/f.mp3.
				FileEntry entry = FileEntry.EnumerateFiles(Path.Combine(root, "sub"), "f*", SearchOption.AllDirectories).Single();
				Assert.Equal(new object[] { path, "f.mp3", 14L, new DateTime(2021, 3, 4, 5, 6, 7) },
					new object[] { entry.FullName, entry.Name, entry.Size, entry.LastWriteTimeUtc });
			}
			finally
			{
				Directory.Delete(root, true);
			}
		}

		[Fact]
		public void SystemMenuRunsCommandsFromSysCommand()
		{
			using (Form form = new Form())
			{
				string ran = "";
				SystemMenu menu = new SystemMenu(form);
				// The first command waits for the handle; the second is appended at once.
				menu.AddCommand("One", () => ran += "1", false);
				// Reading form.Handle forces the window to be created.
				Assert.NotEqual(IntPtr.Zero, form.Handle);
				menu.AddCommand("Two", () => ran += "2", true);
				// 0x0112 is WM_SYSCOMMAND; ids 2 and 1 reach the two added commands, 0xF060 is the
				// standard SC_CLOSE and 3 matches nothing, so only "2" and then "1" run, in the
				// order sent.
				foreach (int id in new[] { 2, 0xF060, 1, 3 })
				{
					Message message = Message.Create(form.Handle, 0x0112, (IntPtr)id, IntPtr.Zero);
					menu.HandleMessage(ref message);
				}
				Assert.Equal("21", ran);
			}
		}

		/// <summary>
		/// CallerFilePath fills in this source file's compile-time path, and the stubs folder is
		/// found relative to it.
		/// </summary>
		private static string SourceFolder([CallerFilePath] string source = "")
		{
			return Path.GetDirectoryName(source);
		}

		[Fact]
		public void AdClickOpensLinkThroughShell()
		{
			// GetTempFileName creates the file, so it is deleted at once; when the file appears
			// again, the click has reached the shell.
			string log = Path.GetTempFileName();
			File.Delete(log);
			string path = Environment.GetEnvironmentVariable("PATH");
			string oldLog = Environment.GetEnvironmentVariable("XDG_OPEN_LOG");
			// Prepending the folder puts its opener ahead of any other on PATH.
			Environment.SetEnvironmentVariable("PATH", Path.GetFullPath(Path.Combine(SourceFolder(), "..", "..", "stubs", "bin")) + Path.PathSeparator + path);
			Environment.SetEnvironmentVariable("XDG_OPEN_LOG", log);
			try
			{
				using (AdBarControl bar = new AdBarControl())
				{
					Label label = bar.Controls.OfType<Label>().Single();
					ToolTip tip = (ToolTip)typeof(AdBarControl).GetField("toolTip", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(bar);
					string comment = tip.GetToolTip(label);
					// The link is the tooltip text with the string UiStrings.dkq returns removed
					// from the front and the one dkr returns removed from the end.
					string link = comment.Substring(App2.UiStrings.dkq().Length, comment.Length - App2.UiStrings.dkq().Length - App2.UiStrings.dkr().Length);
					// OnClick is protected, so reflection raises the click on the label as a user
					// would.
					typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(label, new object[] { EventArgs.Empty });
					// The launch runs asynchronously, so this polls up to 50 times at 100 ms,
					// about five seconds, for the log to appear.
					for (int i = 0; i < 50 && !File.Exists(log); i++)
					{
						Thread.Sleep(100);
					}
					// A missing log compares as an empty array, so the failure message shows what
					// was expected.
					Assert.Equal(new[] { App2.UiStrings.dks() + link }, File.Exists(log) ? File.ReadAllLines(log) : new string[0]);
				}
			}
			finally
			{
				Environment.SetEnvironmentVariable("PATH", path);
				Environment.SetEnvironmentVariable("XDG_OPEN_LOG", oldLog);
				File.Delete(log);
			}
		}
	}
}
