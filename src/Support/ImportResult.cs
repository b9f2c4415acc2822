using System.Globalization;

namespace Support
{
	/// <summary>
	/// Metadata of a book's tracks (entry count, duration, size), imported from its files or read from its notes.
	/// </summary>
	internal class ImportResult
	{
		/// <summary>Number of entries (tracks).</summary>
		internal int EntryCount;
		/// <summary>Total duration in seconds.</summary>
		internal long TotalSeconds;
		/// <summary>Total size in bytes.</summary>
		internal long TotalBytes;

		internal ImportResult()
		{
		}

		// Note values: count as an integer (int.Parse), duration as h:mm:ss (CollectionHelpers.ParseDuration), size as a byte count (DateFormatter.ParseSize).
		internal void GetFirstNote(out string caption, out string value)
		{
			caption = App2.UiStrings.dsr();
			value = EntryCount.ToString(CultureInfo.InvariantCulture);
		}

		internal void GetSecondNote(out string caption, out string value)
		{
			caption = App2.UiStrings.dss();
			value = string.Format(CultureInfo.InvariantCulture, "{0}:{1:00}:{2:00}", TotalSeconds / 3600, TotalSeconds / 60 % 60, TotalSeconds % 60);
		}

		internal void GetThirdNote(out string caption, out string value)
		{
			caption = App2.UiStrings.dst();
			value = TotalBytes.ToString(CultureInfo.InvariantCulture);
		}
	}
}
