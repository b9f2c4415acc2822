using System;
using System.Globalization;

namespace Support
{
	/// <summary>
	/// Date, time and duration texts for the log, the grid and the CSV export.
	/// </summary>
	internal static partial class DateFormatter
	{
		/// <summary>A date for the log, e.g. the build date: "yyyy-MM-dd".</summary>
		internal static string FormatDate(DateTime d)
		{
			return d.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
		}

		/// <summary>Timestamp at the start of a log line.</summary>
		internal static string FormatTimestamp(DateTime d)
		{
			return d.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
		}

		/// <summary>Date and time for display, in the user's culture (short date and time).</summary>
		internal static string Format(DateTime d)
		{
			return d.ToString("g", CultureInfo.CurrentCulture);
		}

		/// <summary>Culture-invariant date and time for a CSV field; empty for no date.</summary>
		internal static string FormatForExport(DateTime d)
		{
			return d == DateTime.MinValue ? string.Empty : d.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// "h:mm:ss" (hours not limited to 24), with ".fff" milliseconds when withMilliseconds.
		/// </summary>
		internal static string FormatDuration(TimeSpan t, bool withMilliseconds)
		{
			string text = string.Format(CultureInfo.InvariantCulture, "{0}:{1:00}:{2:00}", (long)t.TotalHours, t.Minutes, t.Seconds);
			if (withMilliseconds)
			{
				text += string.Format(CultureInfo.InvariantCulture, ".{0:000}", t.Milliseconds);
			}
			return text;
		}
	}
}
