/*
 * Holds the program's visible texts, control names, resource keys, file names and format strings,
 * one parameterless static method per value, grouped by the class that uses them. Most values are
 * joined with +: a prefix, a name supplied by the caller and a suffix form one message. Folder and
 * file suffixes carry a leading platform separator so they can be appended to a folder path
 * directly. Several keys come in pairs, one read and one written, that must stay equal for a file
 * to be read back. Only ProbeHost depends on the configuration file.
 */
using System.Configuration;
using System.IO;

namespace App2
{
	/// <summary>
	/// Texts, names, keys and formats of the program, one method per value. Entries that write a
	/// settings key equal the constant that reads it back; file and folder entries appended to a
	/// folder with + start with the platform separator.
	/// </summary>
	internal static class UiStrings
	{
		// AddNoteTemplateDialog: messages, control names and texts.
		internal static string EmptyTemplateNameMessage() { return "Enter a template name."; }
		/// <summary>
		/// Prefix, name and suffix read as: A template named "Poems" already exists.
		/// </summary>
		internal static string TemplateExistsPrefix() { return "A template named \""; }
		internal static string TemplateExistsSuffix() { return "\" already exists."; }
		/// <summary>
		/// As in RenameDialog's InitializeComponent, the ...Name values go to a control's Name
		/// property and the ...Text values to the caption the user sees, so changing a caption
		/// never changes a name.
		/// </summary>
		internal static string OkButtonName() { return "okButton"; }
		internal static string OkButtonText() { return "OK"; }
		internal static string CancelButtonName() { return "cancelButton"; }
		internal static string CancelButtonText() { return "Cancel"; }
		internal static string TemplateNameTextBoxName() { return "nameTextBox"; }
		internal static string TemplateNameLabelName() { return "nameLabel"; }
		internal static string TemplateNameLabelText() { return "Template name:"; }
		internal static string AddNoteTemplateDialogName() { return "AddNoteTemplateDialog"; }
		internal static string AddNoteTemplateDialogTitle() { return "Add note template"; }

		// AdBarControl: one link per group (opened as dks() + link), then entries, tool tips, resource keys and names.
		internal static string dfr() { return "https://example.org/ads/group0"; }
		internal static string dfs() { return "https://example.org/ads/group1"; }
		internal static string dft() { return "https://example.org/ads/group2"; }
		internal static string dfu() { return "https://example.org/ads/group3"; }
		internal static string dfv() { return "https://example.org/ads/group4"; }
		internal static string dfw() { return "https://example.org/ads/group5"; }
		internal static string dfx() { return "https://example.org/ads/group6"; }
		internal static string dfy() { return "https://example.org/ads/group7"; }
		internal static string dfz() { return "https://example.org/ads/group8"; }
		internal static string dga() { return "https://example.org/ads/group9"; }
		// Ad bar entries (placeholder texts).
		internal static string dgb() { return "Sample entry 1"; }
		/// <summary>
		/// The entry numbers follow the method names in sequence, 119 entries from dgb to dkp. Each
		/// entry is a separate method, so adding one needs a new method.
		/// </summary>
		internal static string dgc() { return "Sample entry 2"; }
		internal static string dgd() { return "Sample entry 3"; }
		internal static string dge() { return "Sample entry 4"; }
		internal static string dgf() { return "Sample entry 5"; }
		internal static string dgg() { return "Sample entry 6"; }
		internal static string dgh() { return "Sample entry 7"; }
		internal static string dgi() { return "Sample entry 8"; }
		internal static string dgj() { return "Sample entry 9"; }
		internal static string dgk() { return "Sample entry 10"; }
		internal static string dgl() { return "Sample entry 11"; }
		internal static string dgm() { return "Sample entry 12"; }
		internal static string dgn() { return "Sample entry 13"; }
		internal static string dgo() { return "Sample entry 14"; }
		internal static string dgp() { return "Sample entry 15"; }
		internal static string dgq() { return "Sample entry 16"; }
		internal static string dgr() { return "Sample entry 17"; }
		internal static string dgs() { return "Sample entry 18"; }
		internal static string dgt() { return "Sample entry 19"; }
		internal static string dgu() { return "Sample entry 20"; }
		internal static string dgv() { return "Sample entry 21"; }
		internal static string dgw() { return "Sample entry 22"; }
		internal static string dgx() { return "Sample entry 23"; }
		internal static string dgy() { return "Sample entry 24"; }
		internal static string dgz() { return "Sample entry 25"; }
		internal static string dha() { return "Sample entry 26"; }
		internal static string dhb() { return "Sample entry 27"; }
		internal static string dhc() { return "Sample entry 28"; }
		internal static string dhd() { return "Sample entry 29"; }
		internal static string dhe() { return "Sample entry 30"; }
		internal static string dhf() { return "Sample entry 31"; }
		internal static string dhg() { return "Sample entry 32"; }
		internal static string dhh() { return "Sample entry 33"; }
		internal static string dhi() { return "Sample entry 34"; }
		internal static string dhj() { return "Sample entry 35"; }
		internal static string dhk() { return "Sample entry 36"; }
		internal static string dhl() { return "Sample entry 37"; }
		internal static string dhm() { return "Sample entry 38"; }
		internal static string dhn() { return "Sample entry 39"; }
		internal static string dho() { return "Sample entry 40"; }
		internal static string dhp() { return "Sample entry 41"; }
		internal static string dhq() { return "Sample entry 42"; }
		internal static string dhr() { return "Sample entry 43"; }
		internal static string dhs() { return "Sample entry 44"; }
		internal static string dht() { return "Sample entry 45"; }
		internal static string dhu() { return "Sample entry 46"; }
		internal static string dhv() { return "Sample entry 47"; }
		internal static string dhw() { return "Sample entry 48"; }
		internal static string dhx() { return "Sample entry 49"; }
		internal static string dhy() { return "Sample entry 50"; }
		internal static string dhz() { return "Sample entry 51"; }
		internal static string dia() { return "Sample entry 52"; }
		internal static string dib() { return "Sample entry 53"; }
		internal static string dic() { return "Sample entry 54"; }
		internal static string did() { return "Sample entry 55"; }
		internal static string die() { return "Sample entry 56"; }
		internal static string dif() { return "Sample entry 57"; }
		internal static string dig() { return "Sample entry 58"; }
		internal static string dih() { return "Sample entry 59"; }
		internal static string dii() { return "Sample entry 60"; }
		internal static string dij() { return "Sample entry 61"; }
		internal static string dik() { return "Sample entry 62"; }
		internal static string dil() { return "Sample entry 63"; }
		internal static string dim() { return "Sample entry 64"; }
		internal static string din() { return "Sample entry 65"; }
		internal static string dio() { return "Sample entry 66"; }
		internal static string dip() { return "Sample entry 67"; }
		internal static string diq() { return "Sample entry 68"; }
		internal static string dir() { return "Sample entry 69"; }
		internal static string dis() { return "Sample entry 70"; }
		internal static string dit() { return "Sample entry 71"; }
		internal static string diu() { return "Sample entry 72"; }
		internal static string div() { return "Sample entry 73"; }
		internal static string diw() { return "Sample entry 74"; }
		internal static string dix() { return "Sample entry 75"; }
		internal static string diy() { return "Sample entry 76"; }
		internal static string diz() { return "Sample entry 77"; }
		internal static string dja() { return "Sample entry 78"; }
		internal static string djb() { return "Sample entry 79"; }
		internal static string djc() { return "Sample entry 80"; }
		internal static string djd() { return "Sample entry 81"; }
		internal static string dje() { return "Sample entry 82"; }
		internal static string djf() { return "Sample entry 83"; }
		internal static string djg() { return "Sample entry 84"; }
		internal static string djh() { return "Sample entry 85"; }
		internal static string dji() { return "Sample entry 86"; }
		internal static string djj() { return "Sample entry 87"; }
		internal static string djk() { return "Sample entry 88"; }
		internal static string djl() { return "Sample entry 89"; }
		internal static string djm() { return "Sample entry 90"; }
		internal static string djn() { return "Sample entry 91"; }
		internal static string djo() { return "Sample entry 92"; }
		internal static string djp() { return "Sample entry 93"; }
		internal static string djq() { return "Sample entry 94"; }
		internal static string djr() { return "Sample entry 95"; }
		internal static string djs() { return "Sample entry 96"; }
		internal static string djt() { return "Sample entry 97"; }
		internal static string dju() { return "Sample entry 98"; }
		internal static string djv() { return "Sample entry 99"; }
		internal static string djw() { return "Sample entry 100"; }
		internal static string djx() { return "Sample entry 101"; }
		internal static string djy() { return "Sample entry 102"; }
		internal static string djz() { return "Sample entry 103"; }
		internal static string dka() { return "Sample entry 104"; }
		internal static string dkb() { return "Sample entry 105"; }
		internal static string dkc() { return "Sample entry 106"; }
		internal static string dkd() { return "Sample entry 107"; }
		internal static string dke() { return "Sample entry 108"; }
		internal static string dkf() { return "Sample entry 109"; }
		internal static string dkg() { return "Sample entry 110"; }
		internal static string dkh() { return "Sample entry 111"; }
		internal static string dki() { return "Sample entry 112"; }
		internal static string dkj() { return "Sample entry 113"; }
		internal static string dkk() { return "Sample entry 114"; }
		internal static string dkl() { return "Sample entry 115"; }
		internal static string dkm() { return "Sample entry 116"; }
		internal static string dkn() { return "Sample entry 117"; }
		internal static string dko() { return "Sample entry 118"; }
		internal static string dkp() { return "Sample entry 119"; }
		// Ad bar image keys, one per group.
		internal static string dky() { return "group0.png"; }
		internal static string dkz() { return "group1.png"; }
		internal static string dla() { return "group2.png"; }
		internal static string dlb() { return "group3.png"; }
		internal static string dlc() { return "group4.png"; }
		internal static string dld() { return "group5.png"; }
		internal static string dle() { return "group6.png"; }
		internal static string dlf() { return "group7.png"; }
		internal static string dlg() { return "group8.png"; }
		internal static string dlh() { return "group9.png"; }
		/// <summary>
		/// dkq, an entry text and dkr read as: Click to open "Sample entry 1". MetaNotesWorker's
		/// messages use dkr as well, so a change here changes both.
		/// </summary>
		internal static string dkq() { return "Click to open \""; }
		internal static string dkr() { return "\"."; }
		internal static string dks() { return ""; }
		internal static string dkt() { return "adLabel"; }
		internal static string dku() { return "Click to open the link"; }
		/// <summary>
		/// dkv and dkx follow the resource key form "&lt;control name&gt;.&lt;property&gt;" that
		/// WinForms designer resources use. They start with dkw's "adPicture" and "adImages", so
		/// renaming those controls means changing the keys too.
		/// </summary>
		internal static string dkv() { return "adPicture.Image"; }
		internal static string dkw() { return "adPicture"; }
		internal static string dkx() { return "adImages.ImageStream"; }
		internal static string dli() { return "AdBarControl"; }

		// AppController: data folders and files (suffixes appended with + start with the separator).
		internal static string StatusFileName() { return "Status.txt"; }
		/// <summary>
		/// A base folder F plus this gives F\AlteNix with "\" as separator, or F/AlteNix where it
		/// is "/". Passed to Path.Combine, a second part that starts with a separator would replace
		/// F instead.
		/// </summary>
		internal static string DataFolderSuffix() { return Path.DirectorySeparatorChar + "AlteNix"; }
		internal static string CredentialsFileName() { return Path.DirectorySeparatorChar + "Credentials.dat"; }
		/// <summary>
		/// These folder names have no leading separator, so they need Path.Combine or an explicit
		/// separator, not a bare +.
		/// </summary>
		internal static string LogFolderName() { return "Logs"; }
		internal static string ExportFolderName() { return "Export"; }
		internal static string ConfigFolderName() { return "Config"; }
		internal static string DataFolderName() { return "Data"; }
		internal static string CacheFolderName() { return "Cache"; }
		internal static string RuntimeFolderSuffix() { return Path.DirectorySeparatorChar + "Runtime"; }
		/// <summary>
		/// Folder + LogFilePrefix + the date in LogFileDateFormat + LogFileExtension give one log
		/// name per calendar day: \AlteNix_yyyy-MM-dd.log.
		/// </summary>
		internal static string LogFilePrefix() { return Path.DirectorySeparatorChar + "AlteNix_"; }
		/// <summary>
		/// Year, month and day in fixed widths, so the log names sort by date as plain text.
		/// </summary>
		internal static string LogFileDateFormat() { return "yyyy-MM-dd"; }
		internal static string LogFileExtension() { return ".log"; }
		/// <summary>
		/// The separator as a one-character string, for joins that need a string rather than a
		/// char.
		/// </summary>
		internal static string PathSeparator() { return Path.DirectorySeparatorChar.ToString(); }
		internal static string AllFilesPattern() { return "*"; }
		/// <summary>
		/// Runtime.zip also appears inside RuntimeArchiveMissingMessage, so the two must be changed
		/// together.
		/// </summary>
		internal static string RuntimeArchiveName() { return "Runtime.zip"; }
		internal static string ServerExecutableName() { return "LibraryServer.exe"; }
		internal static string ProgramName() { return "AlteNix"; }
		/// <summary>
		/// Has no extension, unlike ServerExecutableName, which matches the form of
		/// Process.ProcessName.
		/// </summary>
		internal static string HostProcessName() { return "mono-sgen"; }
		/// <summary>
		/// The IPv4 loopback address.
		/// </summary>
		internal static string DefaultIpAddress() { return "127.0.0.1"; }
		/// <summary>
		/// Read from appSettings on every call. ConfigurationManager.AppSettings returns null for a
		/// missing key, so callers get null when the setting is absent.
		/// </summary>
		internal static string ProbeHost() { return ConfigurationManager.AppSettings["ProbeHost"]; }

		// AppController: log texts ({0} program, {1} version, {2} debug tag, {3} build date).
		internal static string StartupLogFormat() { return "{0} {1} started{2}, built {3}"; }
		internal static string DebugTag() { return " [debug]"; }
		/// <summary>
		/// With ProgramName as {0}: AlteNix closed.
		/// </summary>
		internal static string ShutdownLogFormat() { return "{0} closed"; }
		internal static string BuildInfoPrefix() { return "Build: "; }
		internal static string StartingStatus() { return "Starting..."; }
		/// <summary>
		/// Started/Completed, a name, the detail separator, a detail, the duration separator, a
		/// time and the suffix combine into a line such as: Completed: X - d, took t.
		/// </summary>
		internal static string EventStartedPrefix() { return "Started: "; }
		internal static string EventCompletedPrefix() { return "Completed: "; }
		internal static string EventDetailSeparator() { return " - "; }
		internal static string EventDurationSeparator() { return ", took "; }
		internal static string EventLogSuffix() { return "."; }
		internal static string SignatureFilePrefix() { return "|"; }
		internal static string SignatureLengthSeparator() { return ":"; }
		internal static string SignatureTimeSeparator() { return ":"; }
		/// <summary>
		/// The prefix, a folder, the separator and an exception message form the log line, while
		/// DeleteRuntimeErrorMessage is the short text for the user that points to the log.
		/// </summary>
		internal static string DeleteRuntimeErrorPrefix() { return "Could not delete the runtime folder "; }
		internal static string DeleteRuntimeErrorSeparator() { return ": "; }
		internal static string DeleteRuntimeErrorMessage() { return "The old server runtime folder could not be deleted. See the log file for details."; }
		/// <summary>
		/// The archive name is written into this text, matching RuntimeArchiveName.
		/// </summary>
		internal static string RuntimeArchiveMissingMessage() { return "The server runtime archive Runtime.zip was not found beside the program."; }
		/// <summary>
		/// With the runtime folder R in both gaps and error e this reads: Could not unpack the
		/// server runtime into R (delete R and start again): e.
		/// </summary>
		internal static string ExtractRuntimeErrorPrefix() { return "Could not unpack the server runtime into "; }
		internal static string ExtractRuntimeErrorMiddle() { return " (delete "; }
		internal static string ExtractRuntimeErrorSeparator() { return " and start again): "; }
		internal static string ExtractRuntimeErrorMessage() { return "The server runtime could not be unpacked. See the log file for details."; }
		/// <summary>
		/// Replacing each carriage return and line feed with LineBreakReplacement keeps a message
		/// on one log line. A CRLF pair becomes two spaces.
		/// </summary>
		internal static string CarriageReturn() { return "\r"; }
		internal static string LineFeed() { return "\n"; }
		internal static string LineBreakReplacement() { return " "; }
		/// <summary>
		/// Separates the timestamp from the message text on a log line.
		/// </summary>
		internal static string LogTimestampSeparator() { return " "; }
		/// <summary>
		/// string.Format with a process id as {0} and an error message as {1}.
		/// </summary>
		internal static string KillProcessErrorFormat() { return "Could not end the earlier server process {0}: {1}"; }
		/// <summary>
		/// The prefix and suffix wrap the rejected line in quotes: Ignored invalid status line "x".
		/// </summary>
		internal static string InvalidStatusLinePrefix() { return "Ignored invalid status line \""; }
		internal static string InvalidStatusLineSuffix() { return "\""; }
		internal static string LaunchServerErrorPrefix() { return "Could not start the server: "; }
		internal static string ShutdownRequestedMessage() { return "Server shutdown requested."; }

		// AppController: status file keys; each Entry (written) equals its Key (read) and AppController's ...Prefix constant.
		internal static string FileVersionKey() { return "FileVersion:"; }
		/// <summary>
		/// Each Key/Entry pair must stay equal. A value written with the Entry is looked up with
		/// the Key when read back, so changing only one half leaves the value unfound.
		/// </summary>
		internal static string FileVersionEntry() { return "FileVersion:"; }
		internal static string ProgramSettingsKey() { return "ProgramSettings:"; }
		internal static string ProgramSettingsEntry() { return "ProgramSettings:"; }
		internal static string ViewManagerKey() { return "ViewManager:"; }
		internal static string ViewManagerEntry() { return "ViewManager:"; }
		internal static string BookDetailsManagerKey() { return "BookDetailsManager"; }
		internal static string BookDetailsManagerEntry() { return "BookDetailsManager"; }
		internal static string LastProcessIdKey() { return "LastDotNetProcessID:"; }
		internal static string LastProcessIdEntry() { return "LastDotNetProcessID:"; }
		internal static string WebSiteHashKey() { return "webSiteHash:"; }
		internal static string WebSiteHashEntry() { return "webSiteHash:"; }

		// BookDetailsGridView: menu, columns, tool tips, export headers (no commas or semicolons: they are CSV fields).
		internal static string ContextMenuName() { return "groupMenu"; }
		internal static string ExpandAllItemName() { return "expandAllMenuItem"; }
		internal static string ExpandAllText() { return "Expand all"; }
		internal static string CollapseAllItemName() { return "collapseAllMenuItem"; }
		internal static string CollapseAllText() { return "Collapse all"; }
		/// <summary>
		/// The toggle header is ExpandSymbol and CollapseSymbol joined by "/".
		/// </summary>
		internal static string ToggleColumnHeader() { return "+/-"; }
		internal static string ToggleColumnToolTip() { return "Click or press Space to show or hide the book's files."; }
		internal static string KeyColumnHeader() { return "Book"; }
		internal static string KeyColumnToolTip() { return "Folder and name of the book in the library."; }
		/// <summary>
		/// The ...Detail texts add a second line of tool tip about double-clicking; the other tool
		/// tips have none.
		/// </summary>
		internal static string KeyColumnToolTipDetail() { return "Double-click to open the book's folder."; }
		internal static string PrimaryFileColumnHeader() { return "File"; }
		internal static string PrimaryFileColumnToolTip() { return "Track file of this row."; }
		internal static string FileColumnToolTipDetail() { return "Double-click to open the file."; }
		internal static string MainFileColumnHeader() { return "Main file"; }
		internal static string MainFileColumnToolTip() { return "First track in the primary library."; }
		internal static string MainFileColumnToolTipDetail() { return "Double-click to open the file."; }
		internal static string AltFileColumnHeader() { return "Alternate file"; }
		internal static string AltFileColumnToolTip() { return "First track in the secondary library."; }
		internal static string DateColumnHeader() { return "Date"; }
		internal static string DateColumnToolTip() { return "Last change of the newest track."; }
		internal static string ExpandSymbol() { return "+"; }
		internal static string CollapseSymbol() { return "-"; }
		internal static string FileNamePrefix() { return "File: "; }
		internal static string DateMeasurePadding() { return " "; }
		/// <summary>
		/// Export headers become CSV fields, which the main window writes through ExportRows. A
		/// comma or semicolon inside a header would split it into two columns in readers using
		/// either delimiter.
		/// </summary>
		internal static string ExportFile1Header() { return "File 1"; }
		internal static string ExportFile2Header() { return "File 2"; }
		internal static string ExportFile3Header() { return "File 3"; }
		internal static string ExportFile4Header() { return "File 4"; }
		internal static string ExportMainFileHeader() { return "Main file"; }
		internal static string ExportAltFileHeader() { return "Alternate file"; }
		/// <summary>
		/// Names the library root a file lies in, primary or secondary.
		/// </summary>
		internal static string PrimaryLocationLabel() { return "Primary"; }
		internal static string SecondaryLocationLabel() { return "Secondary"; }

		// BookDetailsNotesControl: messages, questions ({0} = count) and the new-note template.
		internal static string NotesSaveError() { return "The notes could not be saved:"; }
		internal static string NotesLoadError() { return "The notes could not be loaded:"; }
		internal static string NotesFileCreateError() { return "The notes file could not be created for \""; }
		internal static string NotesFileDeleteError() { return "The notes file could not be deleted:"; }
		internal static string NotesSaveLogPrefix() { return "Saving notes failed: "; }
		internal static string NotesLoadLogPrefix() { return "Loading notes failed: "; }
		internal static string LogExceptionSeparator() { return ": \""; }
		internal static string PathQuoteOpen() { return "\""; }
		internal static string PathQuoteClose() { return "\""; }
		internal static string CheckFileAccessHint() { return "Check that the file is not in use and that you may write to it."; }
		/// <summary>
		/// Ends with a space, so text typed after it is apart from the bracket.
		/// </summary>
		internal static string NewNoteTemplate() { return "[New note] "; }
		/// <summary>
		/// With a note title: Delete the note "X"?
		/// </summary>
		internal static string DeleteNoteQuestion() { return "Delete the note \""; }
		internal static string QuestionQuoteClose() { return "\"?"; }
		/// <summary>
		/// Ends with QuestionMark after the name: Delete the notes file of X?
		/// </summary>
		internal static string DeleteNotesFileQuestion() { return "Delete the notes file of "; }
		internal static string QuestionMark() { return "?"; }
		/// <summary>
		/// string.Format with the limit as {0}: 50 gives "A book can hold at most 50 notes."
		/// </summary>
		internal static string TooManyNotesFormat() { return "A book can hold at most {0} notes."; }
		/// <summary>
		/// Prefix, template name and suffix give: Insert the fields of template "T":, with
		/// ListSeparator between items of a list.
		/// </summary>
		internal static string FieldListTooltipPrefix() { return "Insert the fields of template \""; }
		internal static string FieldListTooltipSuffix() { return "\": "; }
		internal static string ListSeparator() { return ", "; }
		internal static string ImportNoResultPrefix() { return "No tracks could be read from \""; }
		internal static string ImportNoResultSuffix() { return "\"."; }
		/// <summary>
		/// These formats take an entry count as {0}.
		/// </summary>
		internal static string ImportTooManyEntriesFormat() { return "This book has {0} entries, too many to import."; }
		internal static string ImportExcludeQuestion() { return "Remove this book from the library list?"; }
		internal static string ImportManyEntriesQuestionFormat() { return "This book has {0} entries. Reading them all may take a while. Continue?"; }
		internal static string ImportEmptyPrefix() { return "There are no tracks in \""; }
		internal static string ImportEmptySuffix() { return "\"."; }

		// BookDetailsUrlControl: prompts, link cleaning (host marker, product segment), resource keys, control names.
		internal static string DeleteUrlPrompt() { return "Delete the link file of "; }
		internal static string DeleteUrlFailed() { return "The link file could not be deleted:"; }
		internal static string CreateUrlFailed() { return "The link file could not be created in \""; }
		internal static string OpenQuote() { return "\""; }
		internal static string CloseQuote() { return "\""; }
		internal static string CheckAccess() { return "Check that the file is not in use and that you may write to it."; }
		internal static string HostMarker() { return "://"; }
		internal static string ProductSegment() { return "/item/"; }
		/// <summary>
		/// With a link L: Replace the link with "L"?
		/// </summary>
		internal static string ReplaceUrlPrompt() { return "Replace the link with \""; }
		internal static string ReplaceUrlPromptEnd() { return "\"?"; }
		/// <summary>
		/// Same "&lt;component&gt;.&lt;property&gt;" key form as dkx. The image keys after it name
		/// the images inside that stream.
		/// </summary>
		internal static string ImageStreamKey() { return "buttonImages.ImageStream"; }
		internal static string OpenImageKey() { return "open.png"; }
		internal static string DeleteImageKey() { return "delete.png"; }
		internal static string FolderImageKey() { return "folder.png"; }
		internal static string PasteImageKey() { return "paste.png"; }
		internal static string CleanImageKey() { return "clean.png"; }
		internal static string CleanButtonName() { return "cleanButton"; }
		internal static string CleanButtonToolTip() { return "Clean the link (drop tracking parts and the query)"; }
		internal static string PasteButtonName() { return "pasteButton"; }
		internal static string PasteButtonToolTip() { return "Paste a link from the clipboard"; }
		internal static string OpenButtonName() { return "openButton"; }
		internal static string OpenButtonToolTip() { return "Open the link"; }
		internal static string DeleteButtonName() { return "deleteButton"; }
		internal static string DeleteButtonToolTip() { return "Delete the link file"; }
		internal static string FolderButtonName() { return "folderButton"; }
		internal static string FolderButtonToolTip() { return "Show the link file in its folder"; }
		internal static string TextPanelName() { return "textPanel"; }
		internal static string UrlTextBoxName() { return "urlTextBox"; }
		internal static string ToolPanelName() { return "toolPanel"; }
		internal static string UrlLabelName() { return "urlLabel"; }
		internal static string UrlLabelText() { return "Link"; }
		internal static string UrlControlName() { return "BookDetailsUrlControl"; }

		// BookmarkEntry: keys (read) and entries (written, key + "="), fields separated by "`".
		internal static string BasePathKey() { return "BasePath"; }
		/// <summary>
		/// Each Entry is its Key plus "=", so BasePathEntry must stay BasePathKey + "=".
		/// </summary>
		internal static string BasePathEntry() { return "BasePath="; }
		internal static string FolderKey() { return "Folder"; }
		internal static string FolderEntry() { return "Folder="; }
		internal static string FileNameKey() { return "FileName"; }
		internal static string FileNameEntry() { return "FileName="; }
		internal static string IndexKey() { return "Index"; }
		internal static string IndexEntry() { return "Index="; }
		/// <summary>
		/// EntrySeparator separates the fields of one bookmark, and JoinSeparator separates whole
		/// bookmarks when joined.
		/// </summary>
		internal static string EntrySeparator() { return "`"; }
		internal static string JoinSeparator() { return "|"; }

		// ExtraSearchColumnsDialog: extra date variable, item page prefix, title prefix.
		internal static string ExtraDateSearchVariable() { return "SearchFile_Date"; }
		/// <summary>
		/// Shares the "SearchItem_" start with dwj's "SearchItem_Field_", which differ only after
		/// it.
		/// </summary>
		internal static string ItemFieldPagePrefix() { return "SearchItem_Page_"; }
		/// <summary>
		/// Equals ProgramNamePrefix and dth, and matches the "AlteNix - " form MainWindow builds
		/// for its title from ProgramName.
		/// </summary>
		internal static string ProductName() { return "AlteNix - "; }

		// FileEntry: search patterns, argument names, display prefix.
		internal static string dvq() { return "*"; }
		/// <summary>
		/// In .NET's Directory file enumeration both "*" and "*.*" match every file, including
		/// files with no extension.
		/// </summary>
		internal static string dor() { return "*.*"; }
		/// <summary>
		/// These equal the parameter names path, searchPattern and searchOption of the .NET
		/// Directory enumeration methods.
		/// </summary>
		internal static string dvr() { return "path"; }
		internal static string dvs() { return "searchPattern"; }
		internal static string dvt() { return "searchOption"; }
		/// <summary>
		/// Same text as FileNamePrefix.
		/// </summary>
		internal static string dvu() { return "File: "; }

		// FolderCheckStateControl: check box suffix and text, cue text, control names.
		internal static string dvv() { return " all"; }
		internal static string dvw() { return "checkBox"; }
		internal static string dvx() { return "Search all"; }
		internal static string dvy() { return "Folder to search in"; }
		/// <summary>
		/// dwo holds the same name. Control names need to differ only among controls of the same
		/// parent.
		/// </summary>
		internal static string dvz() { return "cueTextBox"; }
		internal static string dwa() { return "FolderCheckStateControl"; }

		// NavigableTextBox: keys sent when the caret leaves the first or last line.
		internal static string FirstLineUpKeys() { return "+{TAB}"; }
		internal static string LastLineDownKeys() { return "{TAB}"; }

		// NotesFieldNameControl: custom field prefix, validation messages, cue text, control names.
		internal static string dwj() { return "SearchItem_Field_"; }
		internal static string dwk() { return "A field name must start with \""; }
		internal static string dpr() { return "\"."; }
		internal static string dwl() { return "Enter a field name after the prefix."; }
		/// <summary>
		/// The text itself lists the characters that are refused.
		/// </summary>
		internal static string dwm() { return "A field name may not contain $ [ ] . ( )"; }
		/// <summary>
		/// The cue text shows the prefix followed by where the caption goes.
		/// </summary>
		internal static string dwn() { return "SearchItem_Field_<note caption>"; }
		internal static string dwo() { return "cueTextBox"; }
		internal static string dwp() { return "NotesFieldNameControl"; }

		// NotesFieldValueControl: a note title holding one of these is read-only.
		internal static string ReadOnlyMarker() { return "(read-only)"; }
		internal static string AlternateReadOnlyMarker() { return "(locked)"; }

		// RenameBookDialog: title prefix, validation messages, reserved suffixes, control names and texts.
		internal static string ProgramNamePrefix() { return "AlteNix - "; }
		internal static string EmptyNameError() { return "Enter a new name."; }
		internal static string SameNameError() { return "The new name is the same as the current name."; }
		internal static string InvalidCharsError() { return "The new name holds characters that file names may not contain."; }
		/// <summary>
		/// Followed by the reserved suffixes and SentenceEnd.
		/// </summary>
		internal static string ReservedNameError() { return "This name is reserved. Reserved names are "; }
		internal static string Quote() { return "\""; }
		internal static string SentenceEnd() { return "."; }
		internal static string BookExistsError() { return "A book with this name already exists."; }
		internal static string FolderExistsError() { return "A folder with this name already exists."; }
		internal static string LibraryNotFoundError() { return "The library of this book was not found."; }
		internal static string ReservedNameLogMessage() { return "Rename refused, reserved names are "; }
		internal static string RenameFailedError() { return "The book could not be renamed. Check that its files are not in use and that you may change them."; }
		/// <summary>
		/// The four suffixes listed after ReservedNameError.
		/// </summary>
		internal static string ReservedSuffix1() { return " (1)"; }
		internal static string ReservedSuffix2() { return " (2)"; }
		internal static string ReservedSuffix3() { return " - Copy"; }
		internal static string ReservedSuffix4() { return "_backup"; }
		internal static string CurrentNameCaptionName() { return "lblCurrentNameCaption"; }
		internal static string CurrentNameCaptionText() { return "Current name:"; }
		internal static string NewNameCaptionName() { return "lblNewNameCaption"; }
		internal static string NewNameCaptionText() { return "New name:"; }
		internal static string NewNameTextBoxName() { return "txtStringToRename"; }
		internal static string CurrentNameLabelName() { return "textBoxNewNameHere"; }
		internal static string InfoLabelName() { return "lblInfo"; }
		internal static string InfoLabelText() { return "Renames the book's folder, tracks, playlist and cover."; }
		internal static string FolderLabelName() { return "cboBookLocationText"; }
		internal static string FolderCaptionName() { return "lblFolderCaption"; }
		internal static string FolderCaptionText() { return "Folder:"; }
		internal static string RootLabelName() { return "cboBookLocation"; }
		internal static string RootCaptionName() { return "lblRootCaption"; }
		internal static string RootCaptionText() { return "Library root:"; }
		internal static string RenameDialogName() { return "RenameBookDialog"; }
		internal static string RenameDialogTitle() { return "Rename book"; }

		// RenameDialog: title prefix, control names and texts.
		internal static string dth() { return "AlteNix - "; }
		/// <summary>
		/// dtt to dwh are the Name values of RenameDialog's controls and of the dialog itself, and
		/// dtu, dts, dwc and dwe are the captions shown.
		/// </summary>
		internal static string dtt() { return "buttonOK"; }
		internal static string dtu() { return "OK"; }
		internal static string dtr() { return "buttonCancel"; }
		internal static string dts() { return "Cancel"; }
		internal static string dwb() { return "labelOldName"; }
		internal static string dwc() { return "Current name:"; }
		internal static string dwd() { return "labelNewName"; }
		internal static string dwe() { return "New name:"; }
		internal static string dwf() { return "textBoxNewName"; }
		internal static string dwg() { return "labelCurrentName"; }
		internal static string dwh() { return "RenameDialog"; }
		internal static string dwi() { return "Rename"; }

		// MetaNotesWorker: result messages (dkr above closes fjb) and the three metadata note captions.
		internal static string fjb() { return "No track metadata could be read for \""; }
		internal static string fjc() { return "Nothing to write for \""; }
		internal static string fjd() { return "\": no tracks or no duration."; }
		internal static string fje() { return "The notes file could not be created for \""; }
		internal static string fjf() { return "\"."; }
		internal static string drc() { return "Notes file \""; }
		internal static string drd() { return "\" failed: "; }
		/// <summary>
		/// The three note captions, for track count, duration and size.
		/// </summary>
		internal static string dsr() { return "Track count"; }
		internal static string dss() { return "Duration"; }
		internal static string dst() { return "Size"; }

		// ScanJob: log and status texts ({0} formats as passed), tokens, syntax errors, operators and condition text.
		internal static string QueryLogPrefix() { return "Query \""; }
		internal static string ParseErrorSeparator() { return "\": syntax error: "; }
		internal static string ErrorSeparator() { return "\": error: "; }
		internal static string QueryErrorPrefix() { return "Search error: "; }
		internal static string ScanStartPrefix() { return "Search started: "; }
		/// <summary>
		/// Wraps the compiled form of the query: Search started: q [compiled: c].
		/// </summary>
		internal static string CompiledLabel() { return " [compiled: "; }
		internal static string ClosingBracket() { return "]"; }
		internal static string ResultLimitReached() { return "Search stopped at the limit of 1000000 records."; }
		/// <summary>
		/// ScanEndPrefix, Stopped or Finished, then the scanned, matched and elapsed parts give:
		/// Search finished: scanned 1,234, matched 5, elapsed t.
		/// </summary>
		internal static string ScanEndPrefix() { return "Search "; }
		internal static string Stopped() { return "stopped"; }
		internal static string Finished() { return "finished"; }
		internal static string ScannedLabel() { return ": scanned "; }
		/// <summary>
		/// N0 groups digits by the current culture and drops decimals, so 1234.6 gives "1,235" in
		/// en-US.
		/// </summary>
		internal static string CountFormat() { return "{0:N0}"; }
		internal static string MatchedLabel() { return ", matched "; }
		internal static string ElapsedLabel() { return ", elapsed "; }
		internal static string Empty() { return ""; }
		/// <summary>
		/// Paired with ClosingBracket: Invalid condition [x].
		/// </summary>
		internal static string InvalidQueryPrefix() { return "Invalid condition ["; }
		internal static string AndKeyword() { return "and"; }
		internal static string OrKeyword() { return "or"; }
		internal static string NotKeyword() { return "not"; }
		internal static string OpenParenthesis() { return "("; }
		internal static string CloseParenthesis() { return ")"; }
		internal static string ConditionKeyword() { return "condition"; }
		/// <summary>
		/// string.Format with a text and a token: "a [and]" for text a and token and.
		/// </summary>
		internal static string TokenFormat() { return "{0} [{1}]"; }
		internal static string UnexpectedTokens() { return "unexpected text"; }
		internal static string MissingAndOperand() { return "\"and\" needs a condition after it"; }
		internal static string MissingOrOperand() { return "\"or\" needs a condition after it"; }
		internal static string ExpectedOperator() { return "\"and\" or \"or\" expected between conditions"; }
		internal static string MissingNotOperand() { return "\"not\" needs a condition after it"; }
		internal static string EmptyParentheses() { return "empty parentheses"; }
		internal static string UnclosedParenthesis() { return "missing \")\""; }
		/// <summary>
		/// Wraps one of the syntax messages above, optionally followed by RemainingTokensFormat:
		/// Syntax error: missing ")" (at: x y), with TokenSeparator between tokens.
		/// </summary>
		internal static string SyntaxErrorFormat() { return "Syntax error: {0}"; }
		internal static string RemainingTokensFormat() { return " (at: {0})"; }
		internal static string TokenSeparator() { return " "; }
		/// <summary>
		/// Padded with a space on each side so they join two condition texts directly.
		/// </summary>
		internal static string AndOperator() { return " and "; }
		internal static string OrOperator() { return " or "; }
		internal static string NotOperator() { return " not "; }
		internal static string UnclosedBracket() { return "Missing \"]\" after a condition."; }
		internal static string EmptyBracket() { return "A condition in brackets needs at least two characters."; }
		/// <summary>
		/// With an unknown word w: unknown word "w" (put conditions in [brackets]).
		/// </summary>
		internal static string UnknownTokenFormat() { return "unknown word \"{0}\" (put conditions in [brackets])"; }
		/// <summary>
		/// Conditions a and b read "(a and b)", nested ones "(a or (b and c))", and a negation "not
		/// (a)".
		/// </summary>
		internal static string AndTextStart() { return "("; }
		internal static string AndTextSeparator() { return " and "; }
		internal static string AndTextEnd() { return ")"; }
		internal static string OrTextStart() { return "("; }
		internal static string OrTextSeparator() { return " or "; }
		internal static string OrTextEnd() { return ")"; }
		internal static string NotTextStart() { return "not ("; }
		internal static string NotTextEnd() { return ")"; }

		// Timestamp: author of the build stamp.
		internal static string TimeStampAuthor() { return "AlteNix build"; }

		// User: entries written before each value; each is the key User reads (its ...Key constant) plus "=".
		internal static string NameEntry() { return "Name="; }
		/// <summary>
		/// Each value follows its entry directly, as in Name=X or Enabled= followed by the value.
		/// </summary>
		internal static string PasswordEntry() { return "Password="; }
		internal static string DefaultAudioBasePathEntry() { return "DefaultAudioBasePath="; }
		internal static string DocBasePathEntry() { return "DocBasePath="; }
		internal static string EnabledEntry() { return "Enabled="; }
		internal static string ShowBookDetailsEntry() { return "ShowBookDetails="; }
		internal static string IdEntry() { return "Id="; }
		internal static string BookmarkWhatsPlayingEntry() { return "BookmarkWhatsPlaying="; }
		internal static string FollowWhatsPlayingEntry() { return "FollowWhatsPlaying="; }
		internal static string SearchMatchCaseEntry() { return "SearchMatchCase="; }
		internal static string SearchMatchAnyEntry() { return "SearchMatchAny="; }
		internal static string SearchTypeEntry() { return "SearchType="; }
		internal static string SkipIncrementEntry() { return "SkipIncrement="; }
		internal static string ViewEntry() { return "View="; }
		internal static string LastLoginTimeEntry() { return "LastLoginTime="; }
		internal static string LastRequestTimeEntry() { return "LastRequestTime="; }
		internal static string ClientIpAddressEntry() { return "ClientIpAddress="; }
		internal static string PlayBookmarkEntry() { return "PlayBookmark="; }
		internal static string BookmarkItemEntry() { return "Bookmark="; }
	}
}
