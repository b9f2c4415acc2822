using System.Collections.Generic;

namespace Support
{
	internal static class EnumerableExtensions
	{
		/// <summary>
		/// A snapshot of the sequence, so the source may change while the copy is walked.
		/// </summary>
		internal static IEnumerable<T> Copy<T>(this IEnumerable<T> source)
		{
			return new List<T>(source);
		}
	}
}
