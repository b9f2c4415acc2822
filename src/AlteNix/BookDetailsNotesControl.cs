/*
 * Shows a book's notes file as a fixed pool of MAX_NOTES field controls, and keeps the fields and
 * the file in step. CreateNoteFields must build that pool before anything else runs, because
 * SetBookContext, ParseTextString and UpdateControlState all read m_FieldValueControls.
 * LoadNotesFromFile reads the file and hands the text to ParseTextString. ParseTextString splits
 * the text through NotesDocument and fills the front of the pool in list order.
 * GetSingleTextString joins the dirty fields back into one text, which SaveNotesToFile normalizes
 * and then writes or deletes. List position is the single ordering: it sets the save order, the
 * docking order, the TabIndex and which field is highlighted.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Support;

namespace AlteNix
{
	public class BookDetailsNotesControl : BookDetailsControlBase
	{
		/// <summary>
		/// Size of the field pool; it also caps how many captions ParseTextString fills and how
		/// many notes an insert or import may produce.
		/// </summary>
		private const int MAX_NOTES = 20;
		/// <summary>
		/// Always holds MAX_NOTES controls after CreateNoteFields. Filled fields sit at the front,
		/// and the list order is both the save order and the index space that FocusFieldValue
		/// compares against.
		/// </summary>
		private List<NotesFieldValueControl> m_FieldValueControls;
		/// <summary>
		/// True only while ParseTextString rewrites the fields, so the Leave events it may cause do
		/// not trigger a save in the middle of a refill.
		/// </summary>
		private bool m_IsRefillingControls;

		/// <summary>
		/// Thresholds used by ImportNotesFromLibrary. Above 50 entries a progress dialog is shown,
		/// above 1000 the user is asked before importing, and above 5000 the user is offered
		/// removal of the book instead; 1200 entries, for example, lands in the yes/no question.
		/// </summary>
		private const int PROGRESS_DIALOG_MIN_ENTRIES = 50;
		private const int MAX_IMPORT_ENTRIES_WARNING = 1000;
		private const int MAX_IMPORT_ENTRIES_ERROR = 5000;

		private System.ComponentModel.IContainer components;

		private NotesScrollPanel NotesControlsContainer;

		/// <summary>
		/// Writing this field directly skips the UpdateControlState call that the TemplateName
		/// setter makes.
		/// </summary>
		internal string templateName = string.Empty;

		private Panel NotesCommandsControlsPanel;
		private ToolTip toolTip1;
		private Button button1;
		private ImageList ImageList1;
		private Button btnImportNotes;
		private Button btnPasteNotes;
		private Button btnShowNotes;
		private Button btnHideNotes;
		private Label label1;
		private Button btnCopyNotes;
		private Button btnExportNotes;
		private Button btnSaveNotes;
		private Button btnExportAllNotes;
		/// <summary>
		/// Set while toolTip1_Popup calls SetToolTip, so any Popup event raised during that call
		/// returns at once.
		/// </summary>
		private bool m_ShowCmdToolTip;

		public BookDetailsNotesControl()
		{
			InitializeComponent();
		}

		internal override void SetBookContext(BookNode item_)
		{
			// Reloads only when there was no book, there is no new book, or the new book has a
			// different BookRecord. Switching between items that share one record keeps
			// the current controls.
			if (GetBookContext() == null || item_ == null || !object.ReferenceEquals(GetBookContext().GetRecord(), item_.GetRecord()))
			{
				base.SetBookContext(item_);
				// Runs after base.SetBookContext because LoadNotesFromFile reads the new context
				// through GetBookContext.
				LoadNotesFromFile();
			}
		}

		/// <summary>
		/// Replaces m_FieldValueControls with a new pool on each call. The placeholder titles and
		/// texts stay out of every save, because isDirty is false until ParseTextString fills a
		/// field.
		/// </summary>
		internal void CreateNoteFields()
		{
			m_FieldValueControls = new List<NotesFieldValueControl>();
			for (int i = 0; i < MAX_NOTES; i++)
			{
				NotesFieldValueControl NotesFieldValueControl = new NotesFieldValueControl();
				NotesFieldValueControl.Dock = DockStyle.Top;
				NotesFieldValueControl.TabIndex = i;
				NotesFieldValueControl.Name = "NotesFieldValueControl" + i;
				NotesFieldValueControl.Title = "Notiz #" + i;
				NotesFieldValueControl.Notes = "Inhalt von Notiz #" + i + Environment.NewLine + "mit mehreren Absätzen...";
				NotesFieldValueControl.Visible = true;
				NotesFieldValueControl.isDirty = false;
				NotesFieldValueControl.Enter += field_OnEnter;
				NotesFieldValueControl.Leave += field_OnLeave;
				NotesFieldValueControl.CaretPositionChanged += field_OnSubControlEnter;
				NotesFieldValueControl.SaveShortcutPressed += field_OnSaveShortcutPressed;
				m_FieldValueControls.Add(NotesFieldValueControl);
			}
			// add in revsere order because the docking mode has captions at the top
			for (int i = m_FieldValueControls.Count - 1; i >= 0; i--)
			{
				NotesControlsContainer.Controls.Add(m_FieldValueControls[i]);
			}
		}

		/// <summary>
		/// Scrolls the container when the focused field reports a caret position outside the
		/// visible client area.
		/// </summary>
		void field_OnSubControlEnter(object sender_, NotesFieldValueControl.CaretEventArgs e_)
		{
			if (e_.IsFocused)
			{
				Point clientPoint = NotesControlsContainer.PointToClient(e_.CaretPosition);
				if (!NotesControlsContainer.ClientRectangle.Contains(clientPoint))
				{
					NotesControlsContainer.KeyBoardScrolling = true;
					// calc the needed scroll position
					NotesControlsContainer.VerticalScroll.Value = Math.Max(0, Math.Min(NotesControlsContainer.VerticalScroll.Maximum, NotesControlsContainer.VerticalScroll.Value + clientPoint.Y - NotesControlsContainer.ClientRectangle.Height + Font.Height + 1));
					NotesControlsContainer.PerformLayout();
					NotesControlsContainer.KeyBoardScrolling = false;
				}
			}
		}

		void field_OnSaveShortcutPressed(object sender_, System.EventArgs e_)
		{
			SaveNotesToFile();
		}

		internal override ToolTip GetToolTip()
		{
			return toolTip1;
		}

		/// <summary>
		/// Intersects the control's screen rectangle with the client rectangle of each ancestor in
		/// turn. A control clipped away by any parent ends with an empty rectangle and returns
		/// false.
		/// </summary>
		internal static bool IsOnScreen(Control ctrl_)
		{
			Control p = ctrl_;
			Rectangle ctrl_rect = p.RectangleToScreen(p.ClientRectangle);
			while (p != null && p.Parent != null)
			{
				p = p.Parent;
				ctrl_rect = Rectangle.Intersect(ctrl_rect, p.RectangleToScreen(p.ClientRectangle));
			}
			return ctrl_rect.Width > 0 && ctrl_rect.Height > 0;
		}

		private void field_OnEnter(object sender_, System.EventArgs e_)
		{
			NotesFieldValueControl FieldControl = sender_ as NotesFieldValueControl;
			if (FieldControl != null)
			{
				MakeFieldValueVisibleAndScrollToIt(FieldControl);
			}
		}

		/// <summary>Focus or scroll to FieldControl</summary>
		private void MakeFieldValueVisibleAndScrollToIt(NotesFieldValueControl FieldControl_)
		{
			// KeyBoardScrolling is true only when the field is clipped out of view.
			// FocusFieldValue then treats TabIndex as a list position, which holds after
			// UpdateTabIndexes or ParseTextString.
			NotesControlsContainer.KeyBoardScrolling = !IsOnScreen(FieldControl_);

			FocusFieldValue(FieldControl_.TabIndex);
		}
		private void field_OnLeave(object sender_, System.EventArgs e_)
		{
			if (!m_IsRefillingControls)
			{
				NotesFieldValueControl fieldValueControl = sender_ as NotesFieldValueControl;
				if (fieldValueControl != null)
				{
					// A field whose title is blank has its text cleared. The fields are then
					// rebuilt from the joined text of all dirty fields, as NotesDocument reads it.
					if (string.IsNullOrWhiteSpace(fieldValueControl.Title))
					{
						fieldValueControl.Notes = string.Empty;
						ParseTextString(GetSingleTextString(), false);
					}
					SaveNotesToFile();
				}
			}
		}

		protected override void OnLeave(EventArgs e_)
		{
			// The file is read first, so when its content differs from the fields, the fields are
			// refilled from it. The save that follows writes only if the normalized text differs
			// from the file.
			LoadNotesFromFile();
			SaveNotesToFile();
			base.OnLeave(e_);
		}

		/// <summary>
		/// Clears the field and moves it to the end of the list, so the pool keeps MAX_NOTES
		/// entries and the remaining fields close up at the front. Tab indexes are then renumbered
		/// to match.
		/// </summary>
		private void RemoveAndResetNoteControl(NotesFieldValueControl field_)
		{
			field_.Title = field_.Notes = string.Empty;
			field_.Visible = field_.isDirty = false;
			m_FieldValueControls.Remove(field_);
			m_FieldValueControls.Add(field_);
			UpdateTabIndexes();
		}

		private void UpdateTabIndexes()
		{
			// necessary for proper keybord focus behavior
			NoteIndexer tabIndexCounter = new NoteIndexer();
			// A fresh NoteIndexer starts at 0, so each TabIndex becomes the control's list
			// position: 0, 1, 2 and so on.
			m_FieldValueControls.ForEach(tabIndexCounter.AssignTabIndex);
		}
		/// <summary>
		/// Save the current book details to the file defined by BookRecord.NotesFilePath
		/// </summary>
		internal void SaveNotesToFile()
		{
			// Does nothing without a context, a record or a NotesFilePath. File.ReadAllText must
			// also succeed, so a missing file ends in the error message and nothing is written.
			if (IsLoaded())
			{
				string NotesFilePath = GetAbsoluteFilePath(GetBookContext().GetRecord().NotesFilePath);
				try
				{
					string oldString = File.ReadAllText(NotesFilePath);

					string NewContentString = NormalizedNotesText;
					// When normalizing changed the text, the fields are re-parsed so they show
					// exactly what is about to be stored.
					if (GetSingleTextString() != NewContentString)
					{
						ParseTextString(NewContentString, false);
					}
					if (oldString != NewContentString)
					{
						// Writes only when the normalized text differs from the file. Text that is
						// empty or only whitespace deletes the file instead.
						if (!string.IsNullOrWhiteSpace(NewContentString))
						{
							File.WriteAllText(NotesFilePath, NewContentString, System.Text.Encoding.UTF8);
						}
						else
						{
							CollectionHelpers.DeleteFile(NotesFilePath, false);
						}
					}
				}
				catch (Exception ex)
				{
					DisplayMessage(App2.UiStrings.NotesSaveError() + Environment.NewLine + App2.UiStrings.PathQuoteOpen() + NotesFilePath + App2.UiStrings.PathQuoteClose() + Environment.NewLine + App2.UiStrings.CheckFileAccessHint(), false);
					AppController.LogMessage(App2.UiStrings.NotesSaveLogPrefix() + NotesFilePath + App2.UiStrings.LogExceptionSeparator() + ex.Message + App2.UiStrings.PathQuoteOpen());
				}
			}
		}

		/// <summary>
		/// Get the current controls content as unsorted single text
		/// </summary>
		private string GetSingleTextString()
		{
			string result = string.Empty;
			foreach (NotesFieldValueControl FieldControl in m_FieldValueControls)
			{
				if (FieldControl.isDirty)
				{
					var value = FieldControl.Value;
					if (!string.IsNullOrEmpty(result) && !string.IsNullOrEmpty(value))
					{
						result += Environment.NewLine;
					}
					result += value;
				}
			}
			return result;
		}

		internal string NormalizedNotesText
		{
			// Round-trips the joined field text through NotesDocument to get the form that
			// SaveNotesToFile compares and writes.
			get { return new NotesDocument(GetSingleTextString()).GetTextToWrite(); }
		}

		/// <summary>
		/// Load the current book details from the file defined by BookRecord.NotesFilePath
		/// </summary>
		private void LoadNotesFromFile()
		{
			bool SuccessfullyLoadedNotes = false;
			if (GetBookContext() != null)
			{
				BookRecord daisyBook = GetBookContext().GetRecord();
				if (daisyBook != null && daisyBook.NotesFilePath != null)
				{
					string notesFilePath = GetAbsoluteFilePath(GetBookContext().GetRecord().NotesFilePath);
					try
					{
						string newString = File.ReadAllText(notesFilePath).Trim();
						if (newString != GetSingleTextString())
						{
							ParseTextString(newString, false);
						}
						SuccessfullyLoadedNotes = true;
					}
					catch (Exception ex)
					{
						DisplayMessage(App2.UiStrings.NotesLoadError() + Environment.NewLine + App2.UiStrings.PathQuoteOpen() + notesFilePath + App2.UiStrings.PathQuoteClose() + Environment.NewLine + App2.UiStrings.CheckFileAccessHint(), false);
						AppController.LogMessage(App2.UiStrings.NotesLoadLogPrefix() + notesFilePath + App2.UiStrings.LogExceptionSeparator() + ex.Message + App2.UiStrings.PathQuoteOpen());
					}
				}
			}
			if (!SuccessfullyLoadedNotes)
			{
				ParseTextString(null, false);
			}
		}

		/// <summary>
		/// Resets the whole pool, then fills positions 0..n-1, where n is at most MAX_NOTES, from
		/// the captions and values. Every call in this file passes false for fromimport, so the
		/// first field is the one highlighted.
		/// </summary>
		private void ParseTextString(string text, bool fromimport = false)
		{
			m_IsRefillingControls = true;
			// clear everything
			m_FieldValueControls.ForEach(x =>
			{
				x.Visible = x.isDirty = false;
				x.TabIndex = 0;
				x.IsHighlighted = false;
			});

			if (!string.IsNullOrWhiteSpace(text))
			{
				int end = 0;
				NotesDocument notesDocument = new NotesDocument(text);
				for (int i = 0; i < notesDocument.Captions.Count && i < MAX_NOTES; i++)
				{
					NotesFieldValueControl control = m_FieldValueControls[end];
					control.Title = notesDocument.Captions[i];
					control.Notes = notesDocument.Values[i];
					control.Visible = control.isDirty = true;
					control.TabIndex = end;
					control.Dock = DockStyle.Top;
					control.IsHighlighted = false;
					// BringToFront in list order leaves earlier fields deeper in the z-order. With
					// DockStyle.Top that stacks them visually in list order, the first at the top.
					control.BringToFront();
					end++;
				}
				if (end > 0)
				{
					// The field to show is the last one filled when fromimport is set, otherwise
					// the first. end is at least 1 here, so end - 1 is a valid position.
					NotesFieldValueControl itemToShow = m_FieldValueControls[fromimport ? end - 1 : 0];
					MakeFieldValueVisibleAndScrollToIt(itemToShow);
				}
			}
			// Runs before the flag is cleared so the button state reflects the refilled fields.
			UpdateControlState();
			m_IsRefillingControls = false;
		}

		private void FocusFieldValue(int focusedIndex_)
		{
			// Drawing and layout are suspended while every visible field is re-fronted in list
			// order. After MoveFieldUp or MoveFieldDown this makes the on-screen order follow the
			// list.
			GridDrawing.SuspendDrawing(this);
			SuspendLayout();

			for (int i = 0; i < m_FieldValueControls.Count; i++)
			{
				NotesFieldValueControl control = m_FieldValueControls[i];
				if (control.Visible)
				{
					control.BringToFront();
					// The index is compared with the list position, so callers must pass a
					// position, for example a TabIndex set by UpdateTabIndexes.
					control.IsHighlighted = i == focusedIndex_;
				}
			}

			ResumeLayout();
			GridDrawing.ResumeDrawing(this);
			UpdateControlState();
		}

		private NotesFieldValueControl GetHighlightedField()
		{
			// Returns the first highlighted field, or null when none is highlighted.
			return m_FieldValueControls.Find(x => x.IsHighlighted);
		}

		private NotesFieldValueControl GetLastField()
		{
			return m_FieldValueControls.FindLast(delegate (NotesFieldValueControl x)
			{
				return x.Visible;
			});
		}

		/// <summary>
		/// Requires a book context. When PrimaryBookStorage creates a file for the record's Key,
		/// the file is stored in NotesFilePath and a record-changed event is raised; otherwise the
		/// user sees an error and false is returned.
		/// </summary>
		private bool CreateNotesFileForBook()
		{
			bool Result = false;
			Library library = PrimaryBookStorage;
			BookRecord record = GetBookContext().GetRecord();
			string bookKey = record.Key;
			BookFile notesFile = library.CreateNotesFile(bookKey);
			if (notesFile != null)
			{
				Result = true;
				record.NotesFilePath = notesFile;
				AppEvents.OnBookRecordChanged(library, record);
			}
			else
			{
				DisplayMessage(App2.UiStrings.NotesFileCreateError() + bookKey + App2.UiStrings.PathQuoteClose() + Environment.NewLine + App2.UiStrings.CheckFileAccessHint(), true);
			}
			return Result;
		}

		private void InsertFieldData(object sender_, EventArgs e_)
		{
			// Filled fields always occupy the front of the pool, so a dirty last slot means all
			// MAX_NOTES notes are in use.
			if (m_FieldValueControls[MAX_NOTES - 1].isDirty)
			{
				DisplayMessage("The maximum number of notes has been reached.", true);
				return;
			}
			bool Result = true;

			// A notes file is created only when no field has text yet. The template is then
			// appended to the joined text, the result is re-parsed and saved, and the caret goes
			// to the last visible field.
			if (string.IsNullOrEmpty(GetSingleTextString()))
			{
				Result = CreateNotesFileForBook();
			}
			if (Result)
			{
				ParseTextString(GetSingleTextString() + Environment.NewLine + App2.UiStrings.NewNoteTemplate(), false);
				SaveNotesToFile();
				GetLastField()?.FocusNotes();
			}
		}

		/// <summary>
		/// Moves the highlighted field one position up, then renumbers the tab indexes and
		/// highlights the new position; highlighted at 3, for example, it ends at 2. With no
		/// highlight (-1) or at position 0 it beeps. The new order reaches the file on the next
		/// save.
		/// </summary>
		private void MoveFieldUp(object sender_, System.EventArgs e_)
		{
			int i = m_FieldValueControls.FindIndex(x => x.IsHighlighted);
			if (i > 0)
			{
				NotesFieldValueControl ctrl = m_FieldValueControls[i];
				m_FieldValueControls.Remove(ctrl);
				m_FieldValueControls.Insert(i = i - 1, ctrl);
				UpdateTabIndexes();
				FocusFieldValue(i);
			}
			else
			{
				AppController.PlayWarningBeep();
			}
		}

		/// <summary>
		/// Moves the highlighted field one position down, but never past the last visible field;
		/// otherwise it beeps.
		/// </summary>
		private void MoveFieldDown(object sender_, System.EventArgs e_)
		{
			int i = m_FieldValueControls.FindIndex(x => x.IsHighlighted);
			int last_vis_index = m_FieldValueControls.FindLastIndex(delegate (NotesFieldValueControl x)
			{
				return x.Visible;
			});
			if (i >= 0 && i < last_vis_index)
			{
				NotesFieldValueControl ctrl = m_FieldValueControls[i];
				m_FieldValueControls.Remove(ctrl);
				m_FieldValueControls.Insert(i = i + 1, ctrl);
				UpdateTabIndexes();
				FocusFieldValue(i);
			}
			else
			{
				AppController.PlayWarningBeep();
			}
		}

		/// <summary>
		/// After confirmation the highlighted field is reset and moved to the end. If any text
		/// remains, the fields are re-parsed and saved; otherwise the notes file is deleted without
		/// a second question.
		/// </summary>
		private void RemoveFieldValue(object sender_, EventArgs e_)
		{
			NotesFieldValueControl fieldValueControl = GetHighlightedField();
			if (fieldValueControl != null)
			{
				if (DisplayYesNoQuestion(App2.UiStrings.DeleteNoteQuestion() + fieldValueControl.Title + App2.UiStrings.QuestionQuoteClose()))
				{
					RemoveAndResetNoteControl(fieldValueControl);
					string newString = GetSingleTextString();
					if (!string.IsNullOrWhiteSpace(newString))
					{
						ParseTextString(newString, false);
						SaveNotesToFile();
					}
					else
					{
						DeleteNotesFile(false);
					}
				}
			}
			else
			{
				AppController.PlayWarningBeep();
			}
		}

		private bool IsLoaded()
		{
			return GetBookContext() != null && GetBookContext().GetRecord() != null && GetBookContext().GetRecord().NotesFilePath != null;
		}

		internal string TemplateName
		{
			get { return templateName; }
			set
			{
				templateName = value;
				UpdateControlState();
			}
		}

		/// <summary>
		/// button1, btnImportNotes and btnPasteNotes need a book context, and the four buttons on
		/// the later line need a loaded notes file. btnHideNotes (move down) needs the highlighted
		/// field to sit before the last dirty one, and btnCopyNotes (move up) needs it past
		/// position 0.
		/// </summary>
		private void UpdateControlState()
		{
			CollectionHelpers.SetEnabled(GetBookContext() != null, new Control[] { button1, btnImportNotes, btnPasteNotes });
			// This overrides the state set on the line above. Import also needs at least one field
			// name registered for TemplateName.
			btnImportNotes.Enabled = GetBookContext() != null && FieldNameRegistry.GetFieldNames(TemplateName).Count > 0;
			CollectionHelpers.SetEnabled(IsLoaded(), new Control[] { btnExportNotes, btnExportAllNotes, btnShowNotes, btnSaveNotes });
			int field_i = m_FieldValueControls.FindIndex(x => x.IsHighlighted);
			int last_dirty_index = m_FieldValueControls.FindLastIndex(delegate (NotesFieldValueControl x)
			{
				return x.isDirty;
			});
			btnHideNotes.Enabled = field_i >= 0 && field_i < last_dirty_index;
			btnCopyNotes.Enabled = field_i > 0;
		}

		/// <summary>
		/// Deletes the notes file, asking first only when ask_user_ is true. On success it clears
		/// the stored path and the fields, raises a record-changed event and refreshes the buttons.
		/// On failure it shows an error, and it returns whether the file was deleted.
		/// </summary>
		private bool DeleteNotesFile(bool ask_user_)
		{
			bool SuccessfullyDeletedNotesFile = false;
			if (IsLoaded())
			{
				string NotesFilePath = GetAbsoluteFilePath(GetBookContext().GetRecord().NotesFilePath);
				if (!ask_user_ || DisplayYesNoQuestion(App2.UiStrings.DeleteNotesFileQuestion() + GetBookContext().GetRecord().Key + App2.UiStrings.QuestionMark()))
				{
					if (CollectionHelpers.DeleteFile(NotesFilePath, false))
					{
						// The path is cleared on the root node's record, not on the current node's own
						// record.
						GetBookContext().GetRoot().GetRecord().NotesFilePath = null;
						ParseTextString(null, false);
						SaveNotesToFile();
						AppEvents.OnBookRecordChanged(PrimaryBookStorage, GetBookContext().GetRecord());
						SuccessfullyDeletedNotesFile = true;
						UpdateControlState();
					}
					else
					{
						DisplayMessage(App2.UiStrings.NotesFileDeleteError() + Environment.NewLine + App2.UiStrings.PathQuoteOpen() + NotesFilePath + App2.UiStrings.PathQuoteClose() + Environment.NewLine + App2.UiStrings.CheckFileAccessHint(), true);
					}
				}
			}
			return SuccessfullyDeletedNotesFile;
		}

		/// <summary>
		/// btnSaveNotes runs this handler, which asks the user and then deletes the notes file.
		/// </summary>
		private void BtnSaveNotesClick(object sender_, EventArgs e_)
		{
			if (IsLoaded())
			{
				DeleteNotesFile(true);
			}
			else
			{
				AppController.PlayWarningBeep();
			}
		}

		private void BtnExportAllNotesClick(object sender_, EventArgs e_)
		{
			// Opens the notes file in an editor. Beeps when no file is loaded or the open fails.
			if (!IsLoaded() || !CollectionHelpers.OpenFileInEditor(GetAbsoluteFilePath(GetBookContext().GetRecord().NotesFilePath)))
			{
				AppController.PlayWarningBeep();
			}
		}

		private void BtnExportNotesClick(object sender_, EventArgs e_)
		{
			// Shows the notes file in its folder. Beeps when no file is loaded or the call fails.
			if (!IsLoaded() || !CollectionHelpers.ShowFileInFolder(GetAbsoluteFilePath(GetBookContext().GetRecord().NotesFilePath)))
			{
				AppController.PlayWarningBeep();
			}
		}

		private int VisibleNotesCount
		{
			get { return m_FieldValueControls.FindAll(x => x.Visible).Count; }
		}

		#region Import/Export

		/// <summary>
		/// Adds one empty note per field name registered for TemplateName. When the total would
		/// exceed MAX_NOTES, only a message is shown and nothing changes. Otherwise a notes file is
		/// created, and the fields are refilled and saved.
		/// </summary>
		private void BtnImportNotesClick(object sender_, EventArgs e_)
		{
			List<string> fieldNames = FieldNameRegistry.GetFieldNames(TemplateName);
			if (fieldNames.Count > 0)
			{
				NotesDocument notesDocument = new NotesDocument(GetSingleTextString());
				string newString;
				foreach (string fieldName in Enumerable.Reverse(fieldNames))
				{
					notesDocument.InsertNote(fieldName, null);
				}
				newString = notesDocument.GetTextToWrite();
				if (notesDocument.Captions.Count <= MAX_NOTES)
				{
					if (CreateNotesFileForBook())
					{
						ParseTextString(newString, false);
						SaveNotesToFile();
						return;
					}
					AppController.PlayWarningBeep();
					return;
				}
				DisplayMessage(string.Format(App2.UiStrings.TooManyNotesFormat(), MAX_NOTES), true);
				return;
			}
			AppController.PlayWarningBeep();
		}

		/// <summary>
		/// For btnImportNotes with a known template, builds the tooltip as prefix, template name
		/// and suffix, followed by the entries joined with ListSeparator.
		/// </summary>
		private void toolTip1_Popup(object sender, PopupEventArgs e)
		{
			if (m_ShowCmdToolTip) return;
			if (e.AssociatedControl == this.btnImportNotes)
			{
				string toolstring = string.Empty;
				if (FieldNameRegistry.Templates.ContainsKey(TemplateName))
				{
					foreach (string entry in FieldNameRegistry.Templates[TemplateName])
					{
						if (string.IsNullOrEmpty(toolstring))
						{
							toolstring = App2.UiStrings.FieldListTooltipPrefix() + TemplateName + App2.UiStrings.FieldListTooltipSuffix();
						}
						else
						{
							toolstring += App2.UiStrings.ListSeparator();
						}
						toolstring += entry;
					}
					m_ShowCmdToolTip = true;
					toolTip1.SetToolTip(e.AssociatedControl, toolstring);
					m_ShowCmdToolTip = false;
				}
			}
		}

		/// <summary>
		/// The first ImportNotes call, made with false, only supplies EntryCount to pick a branch;
		/// the branches are tested from the largest threshold down. Only when doImport is set is
		/// ImportNotes called again with true, and that second result is returned. Every other
		/// branch returns null.
		/// </summary>
		private ImportResult ImportNotesFromLibrary(string relativePath_)
		{
			bool cancelled = false;
			ImportResult result = PrimaryBookStorage.ImportNotes(relativePath_, out cancelled, false, null);
			bool doImport = false;
			string fullPath = Path.Combine(PrimaryBookStorage.RootPath, relativePath_);
			if (result == null)
			{
				DisplayMessage(App2.UiStrings.ImportNoResultPrefix() + fullPath + App2.UiStrings.ImportNoResultSuffix(), true);
			}
			else if (result.EntryCount > MAX_IMPORT_ENTRIES_ERROR)
			{
				if (DisplayOkCancelQuestion(relativePath_ + Environment.NewLine + string.Format(App2.UiStrings.ImportTooManyEntriesFormat(), result.EntryCount) + Environment.NewLine + App2.UiStrings.ImportExcludeQuestion()))
				{
					BookRecord record = PrimaryBookStorage.FindBook(relativePath_);
					if (record != null)
					{
						PrimaryBookStorage.RemoveBook(record);
					}
				}
			}
			else if (result.EntryCount > MAX_IMPORT_ENTRIES_WARNING)
			{
				doImport = Support.MainForms.MessageDialogs.AskYesNo(FindForm(), string.Format(App2.UiStrings.ImportManyEntriesQuestionFormat(), result.EntryCount));
			}
			else if (result.EntryCount == 0)
			{
				DisplayMessage(App2.UiStrings.ImportEmptyPrefix() + fullPath + App2.UiStrings.ImportEmptySuffix(), true);
			}
			else
			{
				doImport = true;
			}
			if (doImport)
			{
				// Whether the progress dialog appears depends on the entry count from the first
				// call.
				ProgressDialog progress = result.EntryCount > PROGRESS_DIALOG_MIN_ENTRIES ? new ProgressDialog(FindForm()) : null;
				result = PrimaryBookStorage.ImportNotes(relativePath_, out cancelled, true, null);
				if (progress != null)
				{
					progress.Finish();
				}
			}
			else
			{
				result = null;
			}
			return result;
		}

		/// <summary>
		/// Appends the three notes carried by the import result to the current text, with the same
		/// MAX_NOTES check and notes-file creation as BtnImportNotesClick.
		/// </summary>
		private void ApplyImportResult(ImportResult result_)
		{
			NotesDocument notesDocument = new NotesDocument(GetSingleTextString());
			string caption, value;
			result_.GetFirstNote(out caption, out value);
			notesDocument.AddNote(caption, value);
			result_.GetSecondNote(out caption, out value);
			notesDocument.AddNote(caption, value);
			result_.GetThirdNote(out caption, out value);
			notesDocument.AddNote(caption, value);
			string newString = notesDocument.GetTextToWrite();
			if (notesDocument.Captions.Count <= MAX_NOTES)
			{
				if (CreateNotesFileForBook())
				{
					ParseTextString(newString, false);
					SaveNotesToFile();
					return;
				}
				AppController.PlayWarningBeep();
				return;
			}
			DisplayMessage(string.Format(App2.UiStrings.TooManyNotesFormat(), MAX_NOTES), true);
		}

		private void BtnPasteNotesClick(object sender_, EventArgs e_)
		{
			if (GetBookContext() != null)
			{
				// The record's Key is passed as the path relative to PrimaryBookStorage.RootPath.
				ImportResult result = ImportNotesFromLibrary(GetBookContext().GetRecord().Key);
				if (result != null)
				{
					ApplyImportResult(result);
				}
			}
			else
			{
				AppController.PlayWarningBeep();
			}
		}
		#endregion

		private void BookDetailsNotesControl_FontChanged(object sender_, EventArgs e_)
		{
			// Lays the command buttons out again whenever the control's font changes.
			CollectionHelpers.UpdateButtonLayout(1, new Control[] { button1, btnShowNotes, btnCopyNotes, btnHideNotes, btnImportNotes, btnPasteNotes, btnSaveNotes, btnExportAllNotes, btnExportNotes });
		}

		private sealed class NoteIndexer
		{
			/// <summary>
			/// Starts at 0 for each new instance and is incremented once per assigned control.
			/// </summary>
			public int nextTabIndex;
			internal void AssignTabIndex(NotesFieldValueControl NotesFieldValueControl)
			{
				NotesFieldValueControl.TabIndex = nextTabIndex++;
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		/// <summary>
		/// Besides layout, this wires the buttons to their handlers: button1 runs InsertFieldData,
		/// btnShowNotes runs RemoveFieldValue, btnCopyNotes runs MoveFieldUp, btnHideNotes runs
		/// MoveFieldDown, btnSaveNotes runs BtnSaveNotesClick, btnPasteNotes runs
		/// BtnPasteNotesClick and btnImportNotes runs BtnImportNotesClick.
		/// </summary>
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BookDetailsNotesControl));
			NotesControlsContainer = new NotesScrollPanel();
			NotesCommandsControlsPanel = new Panel();
			btnPasteNotes = new Button();
			ImageList1 = new System.Windows.Forms.ImageList(components);
			btnImportNotes = new Button();
			btnExportNotes = new Button();
			btnExportAllNotes = new Button();
			label1 = new System.Windows.Forms.Label();
			btnSaveNotes = new Button();
			btnHideNotes = new Button();
			btnCopyNotes = new Button();
			btnShowNotes = new Button();
			button1 = new Button();
			toolTip1 = new ToolTip(components);
			NotesCommandsControlsPanel.SuspendLayout();
			SuspendLayout();
			// 
			// NotesControlsContainer
			// 
			NotesControlsContainer.AutoScroll = true;
			NotesControlsContainer.Dock = DockStyle.Fill;
			NotesControlsContainer.Location = new Point(0, 30);
			NotesControlsContainer.Name = "NotesControlsContainer";
			NotesControlsContainer.Size = new Size(305, 514);
			NotesControlsContainer.TabIndex = 1;
			NotesControlsContainer.TabStop = true;
			// 
			// NotesCommandsControlsPanel
			// 
			NotesCommandsControlsPanel.Controls.Add(btnPasteNotes);
			NotesCommandsControlsPanel.Controls.Add(btnImportNotes);
			NotesCommandsControlsPanel.Controls.Add(btnExportNotes);
			NotesCommandsControlsPanel.Controls.Add(btnExportAllNotes);
			NotesCommandsControlsPanel.Controls.Add(label1);
			NotesCommandsControlsPanel.Controls.Add(btnSaveNotes);
			NotesCommandsControlsPanel.Controls.Add(btnHideNotes);
			NotesCommandsControlsPanel.Controls.Add(btnCopyNotes);
			NotesCommandsControlsPanel.Controls.Add(btnShowNotes);
			NotesCommandsControlsPanel.Controls.Add(button1);
			NotesCommandsControlsPanel.Dock = DockStyle.Top;
			NotesCommandsControlsPanel.Location = new Point(0, 0);
			NotesCommandsControlsPanel.Name = "NotesCommandsControlsPanel";
			NotesCommandsControlsPanel.Size = new Size(305, 30);
			NotesCommandsControlsPanel.TabIndex = 0;
			NotesCommandsControlsPanel.TabStop = true;
			// 
			// btnPasteNotes
			// 
			btnPasteNotes.BackColor = SystemColors.Control;
			btnPasteNotes.FlatStyle = FlatStyle.Popup;
			btnPasteNotes.ForeColor = SystemColors.ControlText;
			btnPasteNotes.ImageIndex = 8;
			btnPasteNotes.ImageList = ImageList1;
			btnPasteNotes.Location = new Point(187, 3);
			btnPasteNotes.Name = "btnPasteNotes";
			btnPasteNotes.Size = new Size(28, 25);
			btnPasteNotes.TabIndex = 6;
			toolTip1.SetToolTip(this.btnPasteNotes, "Paste notes from clipboard");
			btnPasteNotes.UseVisualStyleBackColor = false;
			btnPasteNotes.Click += BtnPasteNotesClick;
			// 
			// ImageList1
			// 
			ImageList1.ImageStream = (System.Windows.Forms.ImageListStreamer)resources.GetObject("ImageList1.ImageStream");
			ImageList1.TransparentColor = Color.White;
			ImageList1.Images.SetKeyName(0, "page_white_add.png");
			ImageList1.Images.SetKeyName(1, "page_copy.png");
			ImageList1.Images.SetKeyName(2, "disk.png");
			ImageList1.Images.SetKeyName(3, "arrow_down.png");
			ImageList1.Images.SetKeyName(4, "arrow_up.png");
			ImageList1.Images.SetKeyName(5, "database_go.png");
			ImageList1.Images.SetKeyName(6, "database_lightning.png");
			ImageList1.Images.SetKeyName(7, "folder_go.png");
			ImageList1.Images.SetKeyName(8, "page_copy.png");
			// 
			// btnImportNotes
			// 
			btnImportNotes.BackColor = SystemColors.Control;
			btnImportNotes.FlatStyle = FlatStyle.Popup;
			btnImportNotes.ForeColor = SystemColors.ControlText;
			btnImportNotes.ImageIndex = 7;
			btnImportNotes.ImageList = ImageList1;
			btnImportNotes.Location = new Point(158, 3);
			btnImportNotes.Name = "btnImportNotes";
			btnImportNotes.Size = new Size(28, 25);
			btnImportNotes.TabIndex = 5;
			toolTip1.SetToolTip(this.btnImportNotes, "Import notes from file or book folder");
			btnImportNotes.UseVisualStyleBackColor = false;
			btnImportNotes.Click += BtnImportNotesClick;
			// 
			// btnExportNotes
			// 
			btnExportNotes.BackColor = SystemColors.Control;
			btnExportNotes.FlatStyle = FlatStyle.Popup;
			btnExportNotes.ForeColor = SystemColors.ControlText;
			btnExportNotes.ImageIndex = 6;
			btnExportNotes.ImageList = ImageList1;
			btnExportNotes.Location = new Point(274, 3);
			btnExportNotes.Name = "btnExportNotes";
			btnExportNotes.Size = new Size(28, 25);
			btnExportNotes.TabIndex = 9;
			toolTip1.SetToolTip(this.btnExportNotes, "Export notes to book folder");
			btnExportNotes.UseVisualStyleBackColor = false;
			btnExportNotes.Click += BtnExportNotesClick;
			// 
			// btnExportAllNotes
			// 
			btnExportAllNotes.BackColor = SystemColors.Control;
			btnExportAllNotes.FlatStyle = FlatStyle.Popup;
			btnExportAllNotes.ForeColor = SystemColors.ControlText;
			btnExportAllNotes.ImageIndex = 5;
			btnExportAllNotes.ImageList = ImageList1;
			btnExportAllNotes.Location = new Point(245, 3);
			btnExportAllNotes.Name = "btnExportAllNotes";
			btnExportAllNotes.Size = new Size(28, 25);
			btnExportAllNotes.TabIndex = 8;
			toolTip1.SetToolTip(this.btnExportAllNotes, "Export all notes to the selected import folder");
			btnExportAllNotes.UseVisualStyleBackColor = false;
			btnExportAllNotes.Click += BtnExportAllNotesClick;
			// 
			// label1
			// 
			label1.AutoSize = true;
			label1.Location = new Point(4, 9);
			label1.Name = "label1";
			label1.Size = new Size(35, 13);
			label1.TabIndex = 0;
			label1.Text = "Notes";
			// 
			// btnSaveNotes
			// 
			btnSaveNotes.BackColor = SystemColors.Control;
			btnSaveNotes.FlatStyle = FlatStyle.Popup;
			btnSaveNotes.ForeColor = SystemColors.ControlText;
			btnSaveNotes.ImageIndex = 2;
			btnSaveNotes.ImageList = ImageList1;
			btnSaveNotes.Location = new Point(216, 3);
			btnSaveNotes.Name = "btnSaveNotes";
			btnSaveNotes.Size = new Size(28, 25);
			btnSaveNotes.TabIndex = 7;
			toolTip1.SetToolTip(this.btnSaveNotes, "Save notes to file");
			btnSaveNotes.UseVisualStyleBackColor = false;
			btnSaveNotes.Click += BtnSaveNotesClick;
			// 
			// btnHideNotes
			// 
			btnHideNotes.BackColor = SystemColors.Control;
			btnHideNotes.FlatStyle = FlatStyle.Popup;
			btnHideNotes.ForeColor = SystemColors.ControlText;
			btnHideNotes.ImageIndex = 4;
			btnHideNotes.ImageList = ImageList1;
			btnHideNotes.Location = new Point(129, 3);
			btnHideNotes.Name = "btnHideNotes";
			btnHideNotes.Size = new Size(28, 25);
			btnHideNotes.TabIndex = 4;
			toolTip1.SetToolTip(this.btnHideNotes, "Lower notes priority");
			btnHideNotes.UseVisualStyleBackColor = false;
			btnHideNotes.Click += MoveFieldDown;
			// 
			// btnCopyNotes
			// 
			btnCopyNotes.BackColor = SystemColors.Control;
			btnCopyNotes.FlatStyle = FlatStyle.Popup;
			btnCopyNotes.ForeColor = SystemColors.ControlText;
			btnCopyNotes.ImageIndex = 3;
			btnCopyNotes.ImageList = ImageList1;
			btnCopyNotes.Location = new Point(100, 3);
			btnCopyNotes.Name = "btnCopyNotes";
			btnCopyNotes.Size = new Size(28, 25);
			btnCopyNotes.TabIndex = 3;
			toolTip1.SetToolTip(this.btnCopyNotes, "Raise notes priority");
			btnCopyNotes.UseVisualStyleBackColor = false;
			btnCopyNotes.Click += MoveFieldUp;
			// 
			// btnShowNotes
			// 
			btnShowNotes.BackColor = SystemColors.Control;
			btnShowNotes.FlatStyle = FlatStyle.Popup;
			btnShowNotes.ForeColor = SystemColors.ControlText;
			btnShowNotes.ImageIndex = 1;
			btnShowNotes.ImageList = ImageList1;
			btnShowNotes.Location = new Point(71, 3);
			btnShowNotes.Name = "btnShowNotes";
			btnShowNotes.Size = new Size(28, 25);
			btnShowNotes.TabIndex = 2;
			toolTip1.SetToolTip(this.btnShowNotes, "Copy selected notes");
			btnShowNotes.UseVisualStyleBackColor = false;
			btnShowNotes.Click += RemoveFieldValue;
			// 
			// button1
			// 
			button1.BackColor = SystemColors.Control;
			button1.FlatStyle = FlatStyle.Popup;
			button1.ForeColor = SystemColors.ControlText;
			button1.ImageIndex = 0;
			button1.ImageList = ImageList1;
			button1.Location = new Point(42, 3);
			button1.Name = "button1";
			button1.Size = new Size(28, 25);
			button1.TabIndex = 1;
			toolTip1.SetToolTip(this.button1, "Add new notes");
			button1.UseVisualStyleBackColor = false;
			button1.Click += InsertFieldData;
			// 
			// toolTip1
			// 
			toolTip1.Popup += new PopupEventHandler(toolTip1_Popup);
			// 
			// BookDetailsNotesControl
			// 
			AutoScaleDimensions = new SizeF(6f, 13f);
			AutoScaleMode = AutoScaleMode.Font;
			Controls.Add(NotesControlsContainer);
			Controls.Add(NotesCommandsControlsPanel);
			Name = "BookDetailsNotesControl";
			Size = new Size(305, 544);
			FontChanged += new EventHandler(BookDetailsNotesControl_FontChanged);
			NotesCommandsControlsPanel.ResumeLayout(false);
			NotesCommandsControlsPanel.PerformLayout();
			ResumeLayout(false);

		}
	}
}
