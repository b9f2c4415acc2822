using System.Globalization;

namespace Support
{
	internal static partial class DateFormatter
	{
		/// <summary>
		/// Parses a size note (a byte count, as ImportResult.GetThirdNote writes it).
		/// </summary>
		internal static long ParseSize(string s)
		{
			return long.Parse(s.Trim(), NumberStyles.None, CultureInfo.InvariantCulture);
		}
	}
}
