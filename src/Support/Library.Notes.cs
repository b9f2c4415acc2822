using System;
using System.IO;

namespace Support
{
	internal partial class Library
	{
		/// <summary>
		/// Metadata of the book's tracks: EntryCount is the track count; with doImport also the total duration
		/// (seconds, read with TagLib) and size (bytes). Null when the book is unknown, a track can't be read or the import was cancelled.
		/// </summary>
		internal ImportResult ImportNotes(string key, out bool cancelled, bool doImport, Func<bool> isCancelled)
		{
			cancelled = false;
			BookRecord record = FindBook(key);
			if (record == null)
			{
				return null;
			}
			ImportResult result = new ImportResult();
			result.EntryCount = record.Files.Count;
			if (doImport)
			{
				TimeSpan duration = TimeSpan.Zero;
				foreach (BookFile track in record.Files)
				{
					if (isCancelled != null && isCancelled())
					{
						cancelled = true;
						return null;
					}
					string path = GetAbsoluteFilePath(track);
					try
					{
						result.TotalBytes += new FileInfo(path).Length;
						using (TagLib.File file = TagLib.File.Create(path))
						{
							duration += file.Properties.Duration;
						}
					}
					catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is TagLib.CorruptFileException || ex is TagLib.UnsupportedFormatException)
					{
						// A track that can't be read fails the whole import.
						return null;
					}
				}
				result.TotalSeconds = (long)Math.Round(duration.TotalSeconds);
			}
			return result;
		}

		/// <summary>
		/// Creates the book's folder and notes file (Key/notes.txt) when missing; null when that fails.
		/// </summary>
		internal BookFile CreateNotesFile(string key)
		{
			BookFile file = new BookFile { Name = Path.Combine(key, NotesFileName), Location = BookFile.BookLocation.Primary };
			string path = GetAbsoluteFilePath(file);
			try
			{
				Directory.CreateDirectory(Path.GetDirectoryName(path));
				if (!File.Exists(path))
				{
					File.WriteAllText(path, string.Empty);
				}
			}
			catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
			{
				return null;
			}
			return file;
		}
	}
}
