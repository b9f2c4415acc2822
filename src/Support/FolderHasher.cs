using System;

namespace Support
{
	/// <summary>
	/// Name comparisons and a stable text hash.
	/// </summary>
	internal static class FolderHasher
	{
		/// <summary>
		/// 32-bit FNV-1a over the UTF-16 code units: the same on every run and machine (unlike
		/// string.GetHashCode). Never -1, which callers use for "no folder".
		/// </summary>
		internal static int ComputeHash(string s)
		{
			uint hash = 2166136261;
			foreach (char c in s)
			{
				hash ^= (byte)c;
				hash *= 16777619;
				hash ^= (byte)(c >> 8);
				hash *= 16777619;
			}
			int result = unchecked((int)hash);
			return result == -1 ? 0 : result;
		}

		internal static bool IsNameMatch(string a, bool ignoreCase, string b)
		{
			return string.Equals(a, b, ignoreCase ? StringComparison.InvariantCultureIgnoreCase : StringComparison.InvariantCulture);
		}

		/// <summary>
		/// Index of the first prefix text starts with, or -1.
		/// </summary>
		internal static int FindPrefix(string text, bool ignoreCase, string[] prefixes)
		{
			for (int i = 0; i < prefixes.Length; i++)
			{
				if (text.StartsWith(prefixes[i], ignoreCase ? StringComparison.InvariantCultureIgnoreCase : StringComparison.InvariantCulture))
				{
					return i;
				}
			}
			return -1;
		}

		/// <summary>
		/// True when text contains any of the characters.
		/// </summary>
		internal static bool ContainsAny(string text, char[] chars)
		{
			return text.IndexOfAny(chars) >= 0;
		}
	}
}
