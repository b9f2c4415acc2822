using System;

namespace Support
{
	/// <summary>
	/// One file of a book; its path is relative to the library root chosen by Location.
	/// </summary>
	internal class BookFile
	{
		internal enum BookLocation
		{
			Primary,
			Secondary
		}

		/// <summary>
		/// Path relative to the root chosen by Location.
		/// </summary>
		internal string Name;

		internal string RelativePath => Name;

		internal BookLocation Location;

		/// <summary>
		/// Same path and root (two nulls are equal).
		/// </summary>
		internal static bool AreEqual(BookFile a, BookFile b)
		{
			if (a == null || b == null)
				return a == b;
			return a.Location == b.Location && string.Equals(a.Name, b.Name, StringComparison.Ordinal);
		}
	}
}
