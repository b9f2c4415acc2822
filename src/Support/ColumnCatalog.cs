using System;
using System.Collections.Generic;
using System.IO;
using Cryptography;

namespace Support
{
	/// <summary>
	/// One book of the library as a search target, and the catalogue of search columns (variables):
	/// "Search&lt;X&gt;" reads the note [X], "SearchItem_Field_&lt;k&gt;" and "SearchItem_Page_&lt;k&gt;" the note [k].
	/// </summary>
	internal class ColumnCatalog : ConditionTarget
	{
		private const string VariablePrefix = "Search";

		/// <summary>
		/// The variables of the column dialog's groups and their kinds.
		/// </summary>
		private static readonly Dictionary<string, ColumnKind> Variables = CreateVariables();

		private readonly BookRecord record;

		private readonly Library library;

		private NotesDocument notes;

		private string notesText;

		private bool notesRead;

		internal bool IsMatch;

		/// <summary>
		/// With preloadNotes the notes file is read now, otherwise on first use.
		/// </summary>
		internal ColumnCatalog(BookRecord record, Library library, bool preloadNotes)
		{
			this.record = record;
			this.library = library;
			if (preloadNotes)
			{
				ReadNotes();
			}
		}

		internal BookRecord Record
		{
			get { return record; }
		}

		internal override string GetValue(ColumnDefinition column)
		{
			ReadNotes();
			return notes == null ? null : notes.GetNoteValue(column.NoteCaption);
		}

		/// <summary>
		/// The value of the search column of that variable name (a results-grid cell), null when none.
		/// </summary>
		internal string GetColumnValue(string name)
		{
			ColumnDefinition column = GetVariableDefinition(name);
			return column == null ? null : GetValue(column);
		}

		internal override bool ContainsText(string text)
		{
			if (Contains(record.Key, text))
			{
				return true;
			}
			foreach (BookFile file in record.Files)
			{
				if (Contains(file.Name, text))
				{
					return true;
				}
			}
			ReadNotes();
			return Contains(notesText, text);
		}

		private static bool Contains(string value, string text)
		{
			return value != null && value.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0;
		}

		private void ReadNotes()
		{
			if (notesRead)
			{
				return;
			}
			notesRead = true;
			if (record.NotesFilePath != null && library != null)
			{
				string path = library.GetAbsoluteFilePath(record.NotesFilePath);
				if (File.Exists(path))
				{
					notesText = File.ReadAllText(path);
					notes = new NotesDocument(notesText.Trim());
				}
			}
		}

		/// <summary>
		/// The column of a search variable (a new definition each call), null for an unknown name.
		/// </summary>
		internal static ColumnDefinition GetVariableDefinition(string name)
		{
			foreach (KeyValuePair<string, ColumnKind> variable in Variables)
			{
				if (string.Equals(variable.Key, name, StringComparison.OrdinalIgnoreCase))
				{
					string caption = variable.Key.Substring(VariablePrefix.Length);
					return new ColumnDefinition(variable.Key, variable.Value, false, false, caption, "[" + caption + "]");
				}
			}
			foreach (string prefix in new string[] { App2.UiStrings.dwj(), App2.UiStrings.ItemFieldPagePrefix() })
			{
				if (name.Length > prefix.Length && name.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
				{
					string key = name.Substring(prefix.Length);
					string description;
					if (!FieldNameRegistry.ItemDetailsDefinitions.TryGetValue(key, out description))
					{
						description = "[" + key + "]";
					}
					return new ColumnDefinition(prefix + key, ColumnKind.Url, false, false, key, description);
				}
			}
			return null;
		}

		/// <summary>
		/// The columns of the given variable names, skipping unknown ones.
		/// </summary>
		internal static List<ColumnDefinition> GetColumns(IEnumerable<string> names)
		{
			List<ColumnDefinition> columns = new List<ColumnDefinition>();
			foreach (string name in names)
			{
				ColumnDefinition column = GetVariableDefinition(name);
				if (column != null)
				{
					column.IsVisible = true;
					columns.Add(column);
				}
			}
			return columns;
		}

		private static Dictionary<string, ColumnKind> CreateVariables()
		{
			Dictionary<string, ColumnKind> variables = new Dictionary<string, ColumnKind>();
			foreach (string name in new string[] { "SearchInstrument", "SearchComposer", "SearchPerformer", "SearchProvenance", "SearchLabel" })
			{
				variables[name] = ColumnKind.Text;
			}
			foreach (string name in new string[] { "SearchDownload_Year", "SearchDigitization_Year", "SearchDownload_Date",
				"SearchMetadata_Update_Contents_Date", App2.UiStrings.ExtraDateSearchVariable() })
			{
				variables[name] = ColumnKind.Date;
			}
			foreach (string name in new string[] { "SearchSortIndex", "SearchTrackNo", "SearchTrackTotal", "SearchTrackDisp",
				"SearchTrackCount", "SearchTrackLength", "SearchTrackDuration", "SearchTimeBitrate", "SearchChannels",
				"SearchSampling", "SearchMplsCount", "SearchDigitization_Quality", "SearchDigitization_AudioQuality",
				"SearchMeasurementCount", "SearchSequenceCount", "SearchDigitization_Files", "SearchDigitization_Time",
				"SearchMetadata_Update_Contents_Count" })
			{
				variables[name] = ColumnKind.Number;
			}
			foreach (string name in new string[] { "SearchCallNoPage", "SearchItem_UniqueIDPage", "SearchItem_Level1IDPage",
				"SearchItem_Level2IDPage", "SearchItem_Level3IDPage", "SearchMarc_Link", "SearchCatalog_Page",
				"SearchPreview_Page", "SearchDatabase_Link" })
			{
				variables[name] = ColumnKind.Url;
			}
			return variables;
		}

		internal enum ColumnKind
		{
			Text,
			Date,
			Number,
			Url
		}

		/// <summary>
		/// A search column: the variable name, its kind and the note it reads.
		/// </summary>
		internal class ColumnDefinition
		{
			internal string Name;

			internal ColumnKind Kind;

			internal bool IsVisible;

			internal bool IsCheckboxColumn;

			internal string NoteCaption;

			internal string Description;

			/// <summary>
			/// A column made by hand (a custom item field): its note is the name's item-field key.
			/// </summary>
			internal ColumnDefinition(string name, ColumnKind kind, bool isVisible, bool isCheckboxColumn)
				: this(name, kind, isVisible, isCheckboxColumn, ItemKey(name), "[" + ItemKey(name) + "]")
			{
			}

			internal ColumnDefinition(string name, ColumnKind kind, bool isVisible, bool isCheckboxColumn, string noteCaption, string description)
			{
				Name = name;
				Kind = kind;
				IsVisible = isVisible;
				IsCheckboxColumn = isCheckboxColumn;
				NoteCaption = noteCaption;
				Description = description;
			}

			private static string ItemKey(string name)
			{
				string prefix = App2.UiStrings.dwj();
				return name.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) ? name.Substring(prefix.Length) : name;
			}

			/// <summary>
			/// The operators a condition on this column may use.
			/// </summary>
			internal bool FitsOperator(string op)
			{
				if (Kind == ColumnKind.Number || Kind == ColumnKind.Date)
				{
					return op != FieldConditionParser.ContainsOperator;
				}
				return op != "<" && op != ">";
			}

			public override string ToString()
			{
				return Name;
			}
		}

		/// <summary>
		/// Parse context of the search: compiled mode tries the field syntax first, for known variables.
		/// </summary>
		internal class CatalogParseContext : ParseContext
		{
			internal CatalogParseContext(bool compiled, bool isEnabled)
				: base(isEnabled, compiled)
			{
			}

			internal override ParseContext CreateNested()
			{
				return new CatalogParseContext(AllowCompiled(), IsEnabled());
			}

			/// <summary>
			/// True for a known search variable.
			/// </summary>
			internal override bool Matches(string variableName)
			{
				return GetVariableDefinition(variableName) != null;
			}

			/// <summary>
			/// True for an operator of the field syntax.
			/// </summary>
			internal override bool Accepts(string op)
			{
				return Array.IndexOf(FieldConditionParser.Operators, op) >= 0;
			}
		}

		/// <summary>
		/// Binds each field condition to its column; an unknown variable is an error.
		/// </summary>
		internal class ColumnBinder : NodeVisitor
		{
			internal override void Visit(Node node)
			{
				FieldConditionParser.FieldCondition condition = node as FieldConditionParser.FieldCondition;
				if (condition != null)
				{
					condition.Column = GetVariableDefinition(condition.VariableName);
					if (condition.Column == null)
					{
						throw new ParseException("Unknown search variable: " + condition.VariableName);
					}
				}
			}
		}

		/// <summary>
		/// Rejects a field condition whose operator does not fit its column's kind.
		/// </summary>
		internal class ConditionValidator : NodeVisitor
		{
			internal override void Visit(Node node)
			{
				FieldConditionParser.FieldCondition condition = node as FieldConditionParser.FieldCondition;
				if (condition != null && !condition.Column.FitsOperator(condition.Operator))
				{
					throw new ParseException("The operator \"" + condition.Operator + "\" does not fit the " + condition.Column.Kind.ToString().ToLower() + " variable " + condition.Column.Name + ".");
				}
			}
		}

		/// <summary>
		/// Collects the columns the query uses, once each, in the order they appear.
		/// </summary>
		internal class StepCollector : NodeVisitor
		{
			internal List<ColumnDefinition> Steps = new List<ColumnDefinition>();

			internal override void Visit(Node node)
			{
				FieldConditionParser.FieldCondition condition = node as FieldConditionParser.FieldCondition;
				if (condition != null && Steps.Find(step => step.Name == condition.Column.Name) == null)
				{
					Steps.Add(condition.Column);
				}
			}
		}
	}
}
