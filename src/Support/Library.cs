using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;

namespace Support
{
	/// <summary>
	/// The books of one primary root (and an optional secondary root). A book "Fiction/Old" has
	/// the tracks "Fiction/Old - NN.ext" or "Fiction/Old.ext", the cover "Fiction/Old.jpg|.png",
	/// the playlist "Fiction/Old.m3u" and its own folder "Fiction/Old/" (notes, link, pages).
	/// </summary>
	internal partial class Library
	{
		private const string ScanPatterns = "*.mp3|*.m4a|*.m4b|*.ogg|*.flac|*.wav|*.jpg|*.png|*.m3u";
		private const string PagePatterns = "*.jpg|*.png";
		private const string NotesFileName = "notes.txt";
		private const string LinkFileName = "link.url";
		private const string CutPointsFileName = "cuts.txt";
		private static readonly string[] AudioExtensions = { ".mp3", ".m4a", ".m4b", ".ogg", ".flac", ".wav" };
		private static readonly Regex TrackNumber = new Regex(@"^(.+) - \d+$");
		private static int lastId;

		/// <summary>
		/// Names a book may not take: the base names of the files kept in a book folder.
		/// </summary>
		internal static readonly string[] ReservedNames = { "notes", "link", "cuts" };

		private readonly int id;

		internal Library(string rootPath, string secondaryPath)
		{
			RootPath = rootPath;
			SecondaryPath = secondaryPath;
			id = Interlocked.Increment(ref lastId);
		}

		/// <summary>
		/// Books by Key; also the lock object of the book list.
		/// </summary>
		internal Dictionary<string, BookRecord> Records { get; } = new Dictionary<string, BookRecord>();

		internal string RootPath { get; }

		internal string SecondaryPath { get; }

		/// <summary>
		/// Folder the audio of the books lives in (the primary root), empty when it is gone.
		/// </summary>
		internal string sAudioDirectory => Directory.Exists(RootPath) ? RootPath : string.Empty;

		internal int GetId()
		{
			return id;
		}

		/// <summary>
		/// Rescans both roots and replaces the book list.
		/// </summary>
		internal void Load()
		{
			var watch = Stopwatch.StartNew();
			AppEvents.RaiseStarted("Library scan", RootPath);

			var found = new Dictionary<string, BookRecord>();
			var extras = new List<KeyValuePair<string, BookFile>>();
			ScanRoot(RootPath, BookFile.BookLocation.Primary, found, extras);
			if (!string.IsNullOrEmpty(SecondaryPath) && Directory.Exists(SecondaryPath))
				ScanRoot(SecondaryPath, BookFile.BookLocation.Secondary, found, extras);

			// Covers and playlists only join books that have tracks; the first one found wins.
			foreach (var extra in extras)
			{
				if (found.TryGetValue(extra.Key, out BookRecord record))
				{
					if (Path.GetExtension(extra.Value.Name).ToLowerInvariant() == ".m3u")
						record.Cato = record.Cato ?? extra.Value;
					else
						record.Cover = record.Cover ?? extra.Value;
				}
			}

			foreach (var record in found.Values)
			{
				record.Files.Sort((a, b) => a.Location != b.Location ? a.Location.CompareTo(b.Location) : string.CompareOrdinal(a.Name, b.Name));
				record.MainFile = record.Files.FirstOrDefault(f => f.Location == BookFile.BookLocation.Primary);
				record.AltFile = record.Files.FirstOrDefault(f => f.Location != BookFile.BookLocation.Primary);
				record.NotesFilePath = FindBookFolderFile(record.Key, NotesFileName);
				record.UrlFile = FindBookFolderFile(record.Key, LinkFileName);
			}

			lock (Records)
			{
				Records.Clear();
				foreach (var record in found.Values)
					Records.Add(record.Key, record);
			}

			AppEvents.RaiseCompleted("Library scan", RootPath + " (" + found.Count + " books)", watch.Elapsed);
		}

		/// <summary>
		/// Adds the root's tracks to their books (created on first track) and lists its covers
		/// and playlists by book key.
		/// </summary>
		private void ScanRoot(string root, BookFile.BookLocation location, Dictionary<string, BookRecord> found, List<KeyValuePair<string, BookFile>> extras)
		{
			string fullRoot = Path.GetFullPath(root).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
			foreach (FileEntry entry in FileEntry.GetFileList(fullRoot, ScanPatterns, true))
			{
				string name = entry.FullName.Substring(fullRoot.Length + 1);
				string folder = Path.GetDirectoryName(name);
				string baseName = Path.GetFileNameWithoutExtension(name);
				var file = new BookFile { Name = name, Location = location };

				if (AudioExtensions.Contains(Path.GetExtension(name).ToLowerInvariant()))
				{
					Match numbered = TrackNumber.Match(baseName);
					string key = Path.Combine(folder, numbered.Success ? numbered.Groups[1].Value : baseName);
					if (!found.TryGetValue(key, out BookRecord record))
					{
						record = new BookRecord(key, Path.Combine(RootPath, key, CutPointsFileName));
						found.Add(key, record);
					}
					record.Files.Add(file);
					DateTime written = entry.GetLastWriteTimeLocal();
					if (written > record.Date)
						record.Date = written;
				}
				else
				{
					extras.Add(new KeyValuePair<string, BookFile>(Path.Combine(folder, baseName), file));
				}
			}
		}

		private BookFile FindBookFolderFile(string key, string fileName)
		{
			var file = new BookFile { Name = Path.Combine(key, fileName), Location = BookFile.BookLocation.Primary };
			return File.Exists(GetAbsoluteFilePath(file)) ? file : null;
		}

		internal BookRecord FindBook(string key)
		{
			lock (Records)
				return Records.TryGetValue(key, out BookRecord record) ? record : null;
		}

		internal void RemoveBook(BookRecord record)
		{
			lock (Records)
				Records.Remove(record.Key);
		}

		internal string GetAbsoluteFilePath(BookFile file)
		{
			return Path.Combine(file.Location == BookFile.BookLocation.Primary ? RootPath : SecondaryPath, file.Name);
		}

		/// <summary>
		/// Creates the book folder and an empty link file when missing; null on failure.
		/// </summary>
		internal BookFile CreateUrlFile(string key)
		{
			try
			{
				var file = new BookFile { Name = Path.Combine(key, LinkFileName), Location = BookFile.BookLocation.Primary };
				string path = GetAbsoluteFilePath(file);
				Directory.CreateDirectory(Path.GetDirectoryName(path));
				if (!File.Exists(path))
					File.WriteAllText(path, string.Empty);
				return file;
			}
			catch (Exception)
			{
				return null;
			}
		}

		/// <summary>
		/// Node for the images panel: its file is the book's cover, its children the page images
		/// of the book folder in name order.
		/// </summary>
		internal BookRootNode GetImagesNode(BookRecord record)
		{
			var root = new BookRootNode(record, record.Cover);
			string folder = Path.Combine(RootPath, record.Key);
			if (Directory.Exists(folder))
			{
				var names = FileEntry.GetFileList(folder, PagePatterns, false).Select(e => e.Name).OrderBy(n => n, StringComparer.Ordinal);
				foreach (string name in names)
					root.Children.Add(new BookChildNode(record, new BookFile { Name = Path.Combine(record.Key, name), Location = BookFile.BookLocation.Primary }, root));
			}
			return root;
		}

		/// <summary>
		/// Saves the image as the next free page file ("page-NNN.png") of the book folder and
		/// returns its place among the pages, -1 on failure.
		/// </summary>
		internal int Insert_Before(BookRecord record, Image image)
		{
			try
			{
				string folder = Path.Combine(RootPath, record.Key);
				Directory.CreateDirectory(folder);
				int number = 1;
				while (File.Exists(Path.Combine(folder, PageName(number, ".png"))) || File.Exists(Path.Combine(folder, PageName(number, ".jpg"))))
					number++;
				string name = PageName(number, ".png");
				image.Save(Path.Combine(folder, name), ImageFormat.Png);
				return GetImagesNode(record).Children.FindIndex(page => Path.GetFileName(page.GetFile().Name) == name);
			}
			catch (Exception)
			{
				return -1;
			}
		}

		private static string PageName(int number, string extension)
		{
			return "page-" + number.ToString("D3") + extension;
		}

		/// <summary>
		/// Overwrites the file with the image (PNG for .png files, JPEG otherwise).
		/// </summary>
		internal bool Replace_Image(BookFile file, Image image)
		{
			try
			{
				string path = GetAbsoluteFilePath(file);
				image.Save(path, Path.GetExtension(path).ToLowerInvariant() == ".png" ? ImageFormat.Png : ImageFormat.Jpeg);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Appends the node's page file name to the cut-points file of the book folder.
		/// </summary>
		internal bool Add_CutPoint_For_Audio(BookNode node)
		{
			try
			{
				string folder = Path.Combine(RootPath, node.GetRecord().Key);
				Directory.CreateDirectory(folder);
				File.AppendAllText(Path.Combine(folder, CutPointsFileName), Path.GetFileName(node.GetFile().Name) + Environment.NewLine);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Rewrites the file's line in the book's playlist (created beside the tracks when
		/// missing), or adds the line when the playlist lacks it.
		/// </summary>
		internal bool Redo_File(BookRecord record, BookFile file)
		{
			try
			{
				if (record.Cato == null)
					record.Cato = new BookFile { Name = record.Key + ".m3u", Location = BookFile.BookLocation.Primary };
				string playlist = GetAbsoluteFilePath(record.Cato);
				bool besidePlaylist = file.Location == record.Cato.Location && Path.GetDirectoryName(file.Name) == Path.GetDirectoryName(record.Cato.Name);
				string entry = besidePlaylist ? Path.GetFileName(file.Name) : GetAbsoluteFilePath(file);

				var lines = File.Exists(playlist) ? new List<string>(File.ReadAllLines(playlist)) : new List<string>();
				int index = lines.FindIndex(line => string.Equals(Path.GetFileName(line.Trim()), Path.GetFileName(file.Name), StringComparison.OrdinalIgnoreCase));
				if (index >= 0)
					lines[index] = entry;
				else
					lines.Add(entry);
				File.WriteAllLines(playlist, lines);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}
	}
}
