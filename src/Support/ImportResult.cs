using System.Globalization;

namespace Support
{
	/// <summary>
	/// Metadata of a book's tracks (entry count, duration, size), imported from its files or read from its notes.
	/// </summary>
	internal class ImportResult
	{
		/// <summary>Number of entries (tracks).</summary>
		internal int ye;
		/// <summary>Total duration in seconds.</summary>
		internal long yf;
		/// <summary>Total size in bytes.</summary>
		internal long yg;

		internal ImportResult()
		{
		}

		internal int EntryCount
		{
			get { return ye; }
			set { ye = value; }
		}

		// Note values: count as an integer (int.Parse), duration as h:mm:ss (CollectionHelpers.clk), size as a byte count (DateFormatter.cnf).
		internal void GetFirstNote(out string caption, out string value)
		{
			caption = App2.UiStrings.dsr();
			value = ye.ToString(CultureInfo.InvariantCulture);
		}

		internal void GetSecondNote(out string caption, out string value)
		{
			caption = App2.UiStrings.dss();
			value = string.Format(CultureInfo.InvariantCulture, "{0}:{1:00}:{2:00}", yf / 3600, yf / 60 % 60, yf % 60);
		}

		internal void GetThirdNote(out string caption, out string value)
		{
			caption = App2.UiStrings.dst();
			value = yg.ToString(CultureInfo.InvariantCulture);
		}
	}
}
