using System;
using System.Globalization;
using System.Text;

namespace Support
{
	/// <summary>
	/// Key/value encoding of the settings lines: "key=value" pairs, joined by separators ('^' for
	/// User sections, '`' for bookmark fields) that packed values never contain.
	/// </summary>
	internal static class SettingsTextCodec
	{
		/// <summary>Characters Pack replaces by '%' and two hex digits ('%' itself first, so Unpack can tell them apart).</summary>
		private const string EscapedChars = "%^`=\r\n";

		/// <summary>
		/// Splits at the first '=', so the value may hold further '=' (e.g. a nested bookmark).
		/// False when the pair has no '='.
		/// </summary>
		internal static bool Split(string pair, out string key, out string value)
		{
			int index = pair.IndexOf('=');
			if (index < 0)
			{
				key = null;
				value = null;
				return false;
			}
			key = pair.Substring(0, index);
			value = pair.Substring(index + 1);
			return true;
		}

		/// <summary>
		/// The value of a status-file line: the line without its key prefix (callers check the prefix).
		/// </summary>
		internal static string GetValue(string line, string key)
		{
			return line.Substring(key.Length);
		}

		internal static string Pack(string s)
		{
			StringBuilder builder = new StringBuilder(s.Length);
			foreach (char c in s)
			{
				if (EscapedChars.IndexOf(c) >= 0)
				{
					builder.Append('%').Append(((int)c).ToString("X2", CultureInfo.InvariantCulture));
				}
				else
				{
					builder.Append(c);
				}
			}
			return builder.ToString();
		}

		/// <summary>
		/// Reverses Pack; a '%' not followed by two hex digits is kept as it is.
		/// </summary>
		internal static string Unpack(string s)
		{
			StringBuilder builder = new StringBuilder(s.Length);
			for (int i = 0; i < s.Length; i++)
			{
				int code;
				if (s[i] == '%' && i + 2 < s.Length
					&& int.TryParse(s.Substring(i + 1, 2), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out code))
				{
					builder.Append((char)code);
					i += 2;
				}
				else
				{
					builder.Append(s[i]);
				}
			}
			return builder.ToString();
		}

		/// <summary>Round-trip ("o") format, culture-invariant; the kind is kept.</summary>
		internal static string WriteDateTime(DateTime d)
		{
			return d.ToString("o", CultureInfo.InvariantCulture);
		}

		internal static DateTime ReadDateTime(string s)
		{
			return DateTime.Parse(s, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
		}
	}
}
