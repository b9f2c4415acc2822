using System;
using System.Collections.Generic;
using System.IO;

namespace Support
{
	/// <summary>
	/// One book: its tracks, cover, playlist and the notes/link files of its own folder.
	/// </summary>
	internal class BookRecord
	{
		private readonly string cutPointsPath;

		internal BookRecord(string key, string cutPointsPath)
		{
			Key = key;
			this.cutPointsPath = cutPointsPath;
		}

		/// <summary>
		/// Book path relative to the primary root, e.g. "Fiction/Old".
		/// </summary>
		internal string Key { get; }

		/// <summary>
		/// Tracks: primary ones first, each group in name order.
		/// </summary>
		internal List<BookFile> Files = new List<BookFile>();

		internal BookFile MainFile;
		internal BookFile AltFile;
		internal BookFile UrlFile;
		internal BookFile NotesFilePath;
		internal BookFile Cato;
		internal BookFile Cover;
		internal DateTime Date = DateTime.MinValue;

		internal string sTitle => Path.GetFileName(Key);

		internal bool HasTracks()
		{
			return Files.Count > 0;
		}

		internal int GetFileCount()
		{
			return Files.Count;
		}

		/// <summary>
		/// True once a cut point was recorded in the book folder.
		/// </summary>
		internal bool Is_Cut()
		{
			return File.Exists(cutPointsPath);
		}

		/// <summary>
		/// True when the book has a cover (the chapter image).
		/// </summary>
		internal bool Is_Chapter()
		{
			return Cover != null;
		}
	}
}
