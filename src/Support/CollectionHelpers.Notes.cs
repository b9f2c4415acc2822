using System.Globalization;

namespace Support
{
	internal static partial class CollectionHelpers
	{
		/// <summary>
		/// Parses a duration note ("h:mm:ss", also "m:ss" or plain seconds) into seconds.
		/// </summary>
		internal static long ParseDuration(string text)
		{
			long seconds = 0;
			foreach (string part in text.Trim().Split(':'))
			{
				seconds = seconds * 60 + long.Parse(part, NumberStyles.None, CultureInfo.InvariantCulture);
			}
			return seconds;
		}
	}
}
