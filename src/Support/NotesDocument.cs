using System;
using System.Collections.Generic;
using System.Text;

namespace Support
{
	/// <summary>
	/// A book's notes text parsed into notes: a line starting with "[Caption]" starts a note, the rest of
	/// that line and the following lines are its value. Text before the first caption is kept and written
	/// back first. Written back as "[Caption] value" lines joined by new lines (as NotesFieldValueControl.Value).
	/// </summary>
	internal class NotesDocument
	{
		internal List<string> Captions = new List<string>();
		internal List<string> Values = new List<string>();
		private string leadingText = string.Empty;

		internal NotesDocument(string text)
		{
			List<string> lines = null;
			List<string> leading = new List<string>();
			foreach (string line in (text ?? string.Empty).Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None))
			{
				string caption, rest;
				if (TryParseCaption(line, out caption, out rest))
				{
					Flush(lines);
					Captions.Add(caption);
					lines = new List<string> { rest };
				}
				else
				{
					(lines ?? leading).Add(line);
				}
			}
			Flush(lines);
			leadingText = string.Join(Environment.NewLine, leading).Trim();
		}

		private static bool TryParseCaption(string line, out string caption, out string rest)
		{
			caption = rest = null;
			int end = line.IndexOf(']');
			if (!line.StartsWith("[") || end < 0)
			{
				return false;
			}
			caption = line.Substring(1, end - 1).Trim();
			rest = line.Substring(end + 1);
			return caption.Length > 0;
		}

		private void Flush(List<string> lines)
		{
			if (lines != null)
			{
				Values.Add(string.Join(Environment.NewLine, lines).Trim());
			}
		}

		internal string GetTextToWrite()
		{
			StringBuilder sb = new StringBuilder(leadingText);
			for (int i = 0; i < Captions.Count; i++)
			{
				if (sb.Length > 0)
				{
					sb.Append(Environment.NewLine);
				}
				sb.Append("[").Append(Captions[i].Trim()).Append("] ").Append(Values[i]);
			}
			return sb.ToString();
		}

		/// <summary>Inserts a note at the top.</summary>
		internal void InsertNote(string caption, string value)
		{
			Captions.Insert(0, caption);
			Values.Insert(0, (value ?? string.Empty).Trim());
		}

		/// <summary>Sets the value of the note with this caption, or appends a new note when there is none.</summary>
		internal void AddNote(string caption, string value)
		{
			int i = Captions.IndexOf(caption);
			if (i < 0)
			{
				Captions.Add(caption);
				Values.Add((value ?? string.Empty).Trim());
			}
			else
			{
				Values[i] = (value ?? string.Empty).Trim();
			}
		}

		/// <summary>Sets the three metadata notes of the import; true when the text changed.</summary>
		internal bool SetMetadataNotes(ImportResult result)
		{
			string before = GetTextToWrite();
			string caption, value;
			result.GetFirstNote(out caption, out value);
			AddNote(caption, value);
			result.GetSecondNote(out caption, out value);
			AddNote(caption, value);
			result.GetThirdNote(out caption, out value);
			AddNote(caption, value);
			return GetTextToWrite() != before;
		}

		/// <summary>The value of the first note with this caption, null when there is none.</summary>
		internal string GetNoteValue(string caption)
		{
			int i = Captions.IndexOf(caption);
			return i < 0 ? null : Values[i];
		}
	}
}
