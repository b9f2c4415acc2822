using System;
using System.Collections.Generic;

namespace Support
{
	/// <summary>
	/// Note templates (template name → field names) and the chosen extra search columns, kept in
	/// the status file's "ViewManager" line.
	/// </summary>
	internal static class FieldNameRegistry
	{
		internal static Dictionary<string, List<string>> Templates = new Dictionary<string, List<string>>();

		/// <summary>
		/// Names of the extra search columns chosen in the column dialog.
		/// </summary>
		internal static List<string> ExtraColumns = new List<string>();

		/// <summary>
		/// The item-details fields (note captions) offered as search columns, with descriptions.
		/// </summary>
		internal static Dictionary<string, string> ItemDetailsDefinitions = new Dictionary<string, string>
		{
			{ "Title", "Title of the book" },
			{ "Author", "Author of the book" },
			{ "Narrator", "Reader of the recording" },
			{ "Publisher", "Publisher of the book" }
		};

		private static event EventHandler Changed;

		/// <summary>
		/// Adds a handler called when the templates change.
		/// </summary>
		internal static void AddChangedHandler(EventHandler handler)
		{
			Changed += handler;
		}

		/// <summary>
		/// Removes a handler added by AddChangedHandler.
		/// </summary>
		internal static void RemoveChangedHandler(EventHandler handler)
		{
			Changed -= handler;
		}

		private static void OnChanged()
		{
			Changed?.Invoke(null, EventArgs.Empty);
		}

		/// <summary>
		/// The field names of a template; an empty list when there is no such template.
		/// </summary>
		internal static List<string> GetFieldNames(string key)
		{
			List<string> fields;
			if (key != null && Templates.TryGetValue(key, out fields))
			{
				return fields;
			}
			return new List<string>();
		}

		/// <summary>
		/// Adds (or replaces) a template; null fields give an empty template.
		/// </summary>
		internal static void AddTemplate(string name, List<string> fieldNames)
		{
			Templates[name] = fieldNames ?? new List<string>();
			OnChanged();
		}

		/// <summary>
		/// Gives the default template when none was loaded from the status file.
		/// </summary>
		internal static void Initialize()
		{
			if (Templates.Count == 0)
			{
				AddTemplate("Book", new List<string> { "Title", "Author", "Narrator" });
			}
		}

		/// <summary>
		/// One line: "name:field,field;name:…|column,column", each name escaped.
		/// </summary>
		internal static string ToSettingsString()
		{
			List<string> templates = new List<string>();
			foreach (KeyValuePair<string, List<string>> template in Templates)
			{
				templates.Add(Uri.EscapeDataString(template.Key) + ":" + Join(template.Value));
			}
			return string.Join(";", templates) + "|" + Join(ExtraColumns);
		}

		internal static void FromSettingsString(string s)
		{
			Templates.Clear();
			ExtraColumns = new List<string>();
			string[] parts = s.Split('|');
			foreach (string template in parts[0].Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
			{
				int colon = template.IndexOf(':');
				Templates[Uri.UnescapeDataString(colon < 0 ? template : template.Substring(0, colon))] = colon < 0 ? new List<string>() : Split(template.Substring(colon + 1));
			}
			if (parts.Length > 1)
			{
				ExtraColumns = Split(parts[1]);
			}
			OnChanged();
		}

		private static string Join(List<string> names)
		{
			return string.Join(",", names.ConvertAll(name => Uri.EscapeDataString(name)));
		}

		private static List<string> Split(string text)
		{
			return new List<string>(Array.ConvertAll(text.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries), name => Uri.UnescapeDataString(name)));
		}
	}
}
