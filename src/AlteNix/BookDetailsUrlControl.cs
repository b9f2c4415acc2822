/*
 * A WinForms control that shows, edits and stores one web address for the selected book, kept in a
 * URL file on the book record. Setting a book context loads that file into the text box. Leaving
 * the box, pressing Ctrl+S, pasting or cleaning calls CommitUrl, which calls SaveUrl only when the
 * trimmed text differs from the file. SaveUrl writes a new file for non-empty text or deletes the
 * file for empty text, then raises a record-changed event. UpdateButtons runs after every text
 * change and enables buttons by whether the text is an absolute URI or merely non-empty.
 */
#region

using System;
using System.ComponentModel;
using System.Drawing;
using System.Media;
using System.Windows.Forms;
using UiStrings = App2.UiStrings;
using Support;

#endregion

namespace AlteNix
{
    public class BookDetailsUrlControl : BookDetailsControlBase
    {
        /// <summary>
        /// Owns the image list and tooltip created in InitializeComponent, so Dispose releases them
        /// with this container.
        /// </summary>
        private IContainer components;
        private Panel textPanel;
        private Panel toolPanel;
        private Label urlLabel;
        /// <summary>
        /// Holds the edited text, which may differ from the stored file until CommitUrl runs.
        /// </summary>
        private TextBox urlTextBox;
        private Button folderButton;
        private ImageList buttonImages;
        private Button deleteButton;
        private ToolTip toolTip;
        private Button openButton;
        private Button pasteButton;
        private Button cleanButton;

        public BookDetailsUrlControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Reloads only when the record really changes: either context is null, or the records are
        /// different instances by reference. Setting another node for the same record keeps the
        /// text box as it is, so unsaved edits are not overwritten.
        /// </summary>
        internal override void SetBookContext(BookNode value)
        {
            if (GetBookContext() == null || value == null ||
                !ReferenceEquals(GetBookContext().GetRecord(), value.GetRecord()))
            {
                base.SetBookContext(value);
                LoadUrl();
            }
        }

        /// <summary>
        /// Hands the control's own tooltip to the base class.
        /// </summary>
        internal override ToolTip GetToolTip() => toolTip;

        private string GetClipboardUrl()
        {
            var result = string.Empty;
            string url = Clipboard.GetText();
            if (!string.IsNullOrWhiteSpace(url))
            {
                url = url.Trim();
                if (Uri.IsWellFormedUriString(url, UriKind.Absolute))
                {
                    result = url;
                }
            }

            return result;
        }

        /// <summary>
        /// The text box and paste need a book. Open and clean need a valid absolute URL. Folder and
        /// delete need only non-empty text, even though open and folder act on the stored file
        /// rather than on the text.
        /// </summary>
        private void UpdateButtons()
        {
            urlTextBox.Enabled = GetBookContext() != null;
            pasteButton.Enabled = GetBookContext() != null;
            string url = urlTextBox.Text.Trim();
            CollectionHelpers.SetEnabled(IsValidUrl(url), new Control[] {openButton, cleanButton});
            CollectionHelpers.SetEnabled(!string.IsNullOrEmpty(url), new Control[] {folderButton, deleteButton});
        }

        private bool IsValidUrl(string url)
        {
            return !string.IsNullOrWhiteSpace(url) && Uri.IsWellFormedUriString(url, UriKind.Absolute);
        }

        private bool HasUrlFile()
        {
            return GetBookContext() != null && GetBookContext().GetRecord() != null &&
                   GetBookContext().GetRecord().UrlFile != null;
        }

        /// <summary>
        /// With no book, no record or no URL file, the box is cleared. Either way SetUrlText
        /// refreshes the buttons.
        /// </summary>
        private void LoadUrl()
        {
            if (HasUrlFile())
            {
                string path = GetAbsoluteFilePath(GetBookContext().GetRecord().UrlFile);
                SetUrlText(CollectionHelpers.ReadUrl(path));
                return;
            }

            SetUrlText(null);
        }

        /// <summary>
        /// Null or whitespace-only input becomes an empty box.
        /// </summary>
        private void SetUrlText(string url)
        {
            urlTextBox.Text = !string.IsNullOrWhiteSpace(url) ? url : string.Empty;
            UpdateButtons();
        }

        /// <summary>
        /// Opens the saved file, not the text in the box. It beeps when there is no file or the
        /// open fails.
        /// </summary>
        private void OpenButton_Click(object sender, EventArgs e)
        {
            BookFile file = GetBookContext().GetRecord().UrlFile;
            if (file == null || !CollectionHelpers.OpenFile(GetAbsoluteFilePath(file)))
            {
                AppController.PlayWarningBeep();
            }
        }

        private void DeleteButton_Click(object sender, EventArgs e)
        {
            string url = urlTextBox.Text.Trim();
            if (GetBookContext() != null && !string.IsNullOrEmpty(url))
            {
                DeleteUrlFile();
            }
            else
            {
                AppController.PlayWarningBeep();
            }
        }

        /// <summary>
        /// Asks for confirmation, showing the record key. Answering no changes nothing and returns
        /// false. On a successful delete, the record's file reference is cleared, listeners are
        /// notified and the box is emptied. A failed delete reports the path.
        /// </summary>
        private bool DeleteUrlFile()
        {
            bool result = false;
            if (HasUrlFile())
            {
                string path = GetAbsoluteFilePath(GetBookContext().GetRecord().UrlFile);
                if (DisplayYesNoQuestion(UiStrings.DeleteUrlPrompt() + GetBookContext().GetRecord().Key +
                            UiStrings.QuestionMark()))
                {
                    if (CollectionHelpers.DeleteFile(path, false))
                    {
                        GetBookContext().GetRoot().GetRecord().UrlFile = null;
                        AppEvents.OnBookRecordChanged(PrimaryBookStorage, GetBookContext().GetRecord());
                        SetUrlText(null);
                        result = true;
                    }
                    else
                    {
                        DisplayMessage(UiStrings.DeleteUrlFailed() + Environment.NewLine + UiStrings.OpenQuote() + path +
                                  UiStrings.CloseQuote() + Environment.NewLine + UiStrings.CheckAccess(), true);
                    }
                }
            }

            return result;
        }

        private void FolderButton_Click(object sender, EventArgs e)
        {
            if (!HasUrlFile() ||
                !CollectionHelpers.ShowFileInFolder(GetAbsoluteFilePath(GetBookContext().GetRecord().UrlFile)))
            {
                AppController.PlayWarningBeep();
            }
        }

        /// <summary>
        /// An empty url removes any existing file. If the delete fails, an error is shown and the
        /// record keeps its file. A non-empty url asks storage for a file under the record key,
        /// writes it, and only then stores it on the record and notifies listeners.
        /// </summary>
        private void SaveUrl(string url)
        {
            if (GetBookContext() != null && GetBookContext().GetRecord() != null)
            {
                string folder = GetBookContext().GetRecord().Key;
                if (string.IsNullOrEmpty(url))
                {
                    if (GetBookContext().GetRecord().UrlFile != null)
                    {
                        string path = GetAbsoluteFilePath(GetBookContext().GetRecord().UrlFile);
                        if (CollectionHelpers.DeleteFile(path, false))
                        {
                            GetBookContext().GetRoot().GetRecord().UrlFile = null;
                            UpdateButtons();
                            AppEvents.OnBookRecordChanged(PrimaryBookStorage, GetBookContext().GetRecord());
                            return;
                        }

                        DisplayMessage(UiStrings.DeleteUrlFailed() + Environment.NewLine + UiStrings.OpenQuote() + path +
                                  UiStrings.CloseQuote() + Environment.NewLine + UiStrings.CheckAccess(), false);
                    }

                    return;
                }

                // A null file from CreateUrlFile or a failed write leaves saved false, and the
                // creation error names the folder.
                BookFile file = PrimaryBookStorage.CreateUrlFile(folder);
                bool saved = file != null;
                if (saved)
                {
                    saved = CollectionHelpers.WriteUrlFile(url, GetAbsoluteFilePath(file));
                    if (saved)
                    {
                        GetBookContext().GetRecord().UrlFile = file;
                        UpdateButtons();
                        AppEvents.OnBookRecordChanged(PrimaryBookStorage, GetBookContext().GetRecord());
                    }
                }

                if (!saved)
                {
                    DisplayMessage(UiStrings.CreateUrlFailed() + folder + UiStrings.CloseQuote() + Environment.NewLine +
                              UiStrings.CheckAccess(), false);
                }
            }
        }

        private void UrlTextBox_Leave(object sender, EventArgs e)
        {
            CommitUrl();
        }

        private void UrlTextBox_TextChanged(object sender, EventArgs e)
        {
            UpdateButtons();
        }

        /// <summary>
        /// Enter is swallowed with a beep, so the multiline box never gets line breaks. Ctrl+S
        /// commits without leaving the box.
        /// </summary>
        private void UrlTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                SystemSounds.Beep.Play();
                e.SuppressKeyPress = true;
                return;
            }

            if (e.Control && e.KeyCode == Keys.S)
            {
                e.SuppressKeyPress = true;
                CommitUrl();
            }
        }

        private string CleanUrl(string url)
        {
            if (string.IsNullOrWhiteSpace(url))
            {
                return string.Empty;
            }

            string result = url;
            string lower = url.ToLower();
            string marker = UiStrings.HostMarker();
            int markerIndex = lower.IndexOf(marker);
            if (markerIndex >= 0)
            {
                int pathStart = lower.IndexOf('/', markerIndex + marker.Length);
                if (pathStart >= 0)
                {
                    string baseUrl = url.Substring(0, pathStart);
                    int segmentIndex = lower.IndexOf(UiStrings.ProductSegment(), pathStart);
                    if (segmentIndex >= pathStart)
                    {
                        int idLength = url.Substring(segmentIndex + UiStrings.ProductSegment().Length)
                            .IndexOfAny(new[] {'/', '?'});
                        if (idLength >= 0)
                        {
                            int idStart = segmentIndex + UiStrings.ProductSegment().Length;
                            result = string.Concat(baseUrl, UiStrings.ProductSegment(),
                                url.Substring(idStart, idLength));
                        }
                    }
                }
            }

            int queryIndex = result.IndexOf(UiStrings.QuestionMark());
            if (queryIndex >= 0)
            {
                result = result.Substring(0, queryIndex);
            }

            return result;
        }

        /// <summary>
        /// handled is set before the replace prompt, so declining the prompt does not beep. Any
        /// exception is swallowed. If it happens before handled is set, such as a clipboard read
        /// failure, the result is only a beep. Text is replaced without asking when the box is
        /// blank.
        /// </summary>
        private void PasteButton_Click(object sender, EventArgs e)
        {
            bool handled = false;
            try
            {
                string clipboardUrl = GetClipboardUrl();
                if (!string.IsNullOrEmpty(clipboardUrl))
                {
                    handled = true;
                    string cleaned = CleanUrl(clipboardUrl);
                    if (string.IsNullOrWhiteSpace(urlTextBox.Text) ||
                        DisplayYesNoQuestion(UiStrings.ReplaceUrlPrompt() + cleaned + UiStrings.ReplaceUrlPromptEnd()))
                    {
                        urlTextBox.Text = cleaned;
                        CommitUrl();
                    }
                }
            }
            catch (Exception)
            {
            }

            if (!handled)
            {
                AppController.PlayWarningBeep();
            }
        }

        /// <summary>
        /// Cleans only text that is already a well-formed absolute URI, then commits it at once.
        /// Anything else beeps.
        /// </summary>
        private void CleanButton_Click(object sender, EventArgs e)
        {
            bool handled = false;
            string url = urlTextBox.Text;
            if (!string.IsNullOrWhiteSpace(url))
            {
                url = url.Trim();
                if (Uri.IsWellFormedUriString(url, UriKind.Absolute))
                {
                    handled = true;
                    urlTextBox.Text = CleanUrl(url);
                    CommitUrl();
                }
            }

            if (!handled)
            {
                AppController.PlayWarningBeep();
            }
        }

        /// <summary>
        /// Internal so the owner can flush a pending edit. A missing URL file counts as changed, so
        /// empty text still reaches SaveUrl, which then does nothing because there is no file to
        /// delete. Otherwise the file is re-read and compared with the trimmed text.
        /// </summary>
        internal void CommitUrl()
        {
            if (GetBookContext() != null)
            {
                string url = urlTextBox.Text.Trim();
                BookRecord record = GetBookContext().GetRecord();
                bool changed = record.UrlFile == null;
                if (!changed)
                {
                    changed = CollectionHelpers.ReadUrl(GetAbsoluteFilePath(record.UrlFile)) != url;
                }

                if (changed)
                {
                    SaveUrl(url);
                }
            }
        }

        /// <summary>
        /// Re-lays out all five tool buttons whenever the control's font changes.
        /// </summary>
        private void BookDetailsUrlControl_FontChanged(object sender, EventArgs e)
        {
            CollectionHelpers.UpdateButtonLayout(1,
                new Control[] {openButton, pasteButton, cleanButton, deleteButton, folderButton});
        }

        /// <summary>
        /// Disposes the designer container, and with it the image list and tooltip, before base
        /// disposal.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout. Each button's ImageIndex matches the SetKeyName order 0 to 4, and the
        /// tab order runs open, paste, clean, delete, folder. The 30-pixel tool panel docks at the
        /// top and the text panel fills the rest.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            var resources = new ComponentResourceManager(typeof(BookDetailsUrlControl));
            buttonImages = new ImageList(components);
            toolTip = new ToolTip(components);
            cleanButton = new Button();
            pasteButton = new Button();
            openButton = new Button();
            deleteButton = new Button();
            folderButton = new Button();
            textPanel = new Panel();
            urlTextBox = new TextBox();
            toolPanel = new Panel();
            urlLabel = new Label();
            textPanel.SuspendLayout();
            toolPanel.SuspendLayout();
            SuspendLayout();
            // 
            // buttonImages
            // 
            buttonImages.ImageStream = (ImageListStreamer) resources.GetObject(UiStrings.ImageStreamKey());
            buttonImages.TransparentColor = Color.White;
            buttonImages.Images.SetKeyName(0, UiStrings.OpenImageKey());
            buttonImages.Images.SetKeyName(1, UiStrings.DeleteImageKey());
            buttonImages.Images.SetKeyName(2, UiStrings.FolderImageKey());
            buttonImages.Images.SetKeyName(3, UiStrings.PasteImageKey());
            buttonImages.Images.SetKeyName(4, UiStrings.CleanImageKey());
            // 
            // cleanButton
            // 
            cleanButton.BackColor = SystemColors.Control;
            cleanButton.FlatStyle = FlatStyle.Popup;
            cleanButton.ForeColor = SystemColors.ControlText;
            cleanButton.ImageIndex = 4;
            cleanButton.ImageList = buttonImages;
            cleanButton.Location = new Point(86, 3);
            cleanButton.Name = UiStrings.CleanButtonName();
            cleanButton.Size = new Size(28, 25);
            cleanButton.TabIndex = 3;
            toolTip.SetToolTip(cleanButton, UiStrings.CleanButtonToolTip());
            cleanButton.UseVisualStyleBackColor = false;
            cleanButton.Click += CleanButton_Click;
            // 
            // pasteButton
            // 
            pasteButton.BackColor = SystemColors.Control;
            pasteButton.FlatStyle = FlatStyle.Popup;
            pasteButton.ForeColor = SystemColors.ControlText;
            pasteButton.ImageIndex = 3;
            pasteButton.ImageList = buttonImages;
            pasteButton.Location = new Point(57, 3);
            pasteButton.Name = UiStrings.PasteButtonName();
            pasteButton.Size = new Size(28, 25);
            pasteButton.TabIndex = 2;
            toolTip.SetToolTip(pasteButton, UiStrings.PasteButtonToolTip());
            pasteButton.UseVisualStyleBackColor = false;
            pasteButton.Click += PasteButton_Click;
            // 
            // openButton
            // 
            openButton.BackColor = SystemColors.Control;
            openButton.FlatStyle = FlatStyle.Popup;
            openButton.ForeColor = SystemColors.ControlText;
            openButton.ImageIndex = 0;
            openButton.ImageList = buttonImages;
            openButton.Location = new Point(28, 3);
            openButton.Name = UiStrings.OpenButtonName();
            openButton.Size = new Size(28, 25);
            openButton.TabIndex = 1;
            toolTip.SetToolTip(openButton, UiStrings.OpenButtonToolTip());
            openButton.UseVisualStyleBackColor = false;
            openButton.Click += OpenButton_Click;
            // 
            // deleteButton
            // 
            deleteButton.BackColor = SystemColors.Control;
            deleteButton.FlatStyle = FlatStyle.Popup;
            deleteButton.ForeColor = SystemColors.ControlText;
            deleteButton.ImageIndex = 1;
            deleteButton.ImageList = buttonImages;
            deleteButton.Location = new Point(115, 3);
            deleteButton.Name = UiStrings.DeleteButtonName();
            deleteButton.Size = new Size(28, 25);
            deleteButton.TabIndex = 4;
            toolTip.SetToolTip(deleteButton, UiStrings.DeleteButtonToolTip());
            deleteButton.UseVisualStyleBackColor = false;
            deleteButton.Click += DeleteButton_Click;
            // 
            // folderButton
            // 
            folderButton.BackColor = SystemColors.Control;
            folderButton.FlatStyle = FlatStyle.Popup;
            folderButton.ForeColor = SystemColors.ControlText;
            folderButton.ImageIndex = 2;
            folderButton.ImageList = buttonImages;
            folderButton.Location = new Point(144, 3);
            folderButton.Name = UiStrings.FolderButtonName();
            folderButton.Size = new Size(28, 25);
            folderButton.TabIndex = 5;
            toolTip.SetToolTip(folderButton, UiStrings.FolderButtonToolTip());
            folderButton.UseVisualStyleBackColor = false;
            folderButton.Click += FolderButton_Click;
            // 
            // textPanel
            // 
            textPanel.AutoScroll = true;
            textPanel.Controls.Add(urlTextBox);
            textPanel.Dock = DockStyle.Fill;
            textPanel.Location = new Point(0, 30);
            textPanel.Name = UiStrings.TextPanelName();
            textPanel.Size = new Size(231, 24);
            textPanel.TabIndex = 1;
            textPanel.TabStop = true;
            // 
            // urlTextBox
            // 
            urlTextBox.Dock = DockStyle.Fill;
            urlTextBox.Location = new Point(0, 0);
            urlTextBox.Multiline = true;
            urlTextBox.Name = UiStrings.UrlTextBoxName();
            urlTextBox.ScrollBars = ScrollBars.Vertical;
            urlTextBox.Size = new Size(231, 24);
            urlTextBox.TabIndex = 0;
            urlTextBox.TextChanged += UrlTextBox_TextChanged;
            urlTextBox.KeyDown += UrlTextBox_KeyDown;
            urlTextBox.Leave += UrlTextBox_Leave;
            // 
            // toolPanel
            // 
            toolPanel.Controls.Add(cleanButton);
            toolPanel.Controls.Add(pasteButton);
            toolPanel.Controls.Add(openButton);
            toolPanel.Controls.Add(deleteButton);
            toolPanel.Controls.Add(folderButton);
            toolPanel.Controls.Add(urlLabel);
            toolPanel.Dock = DockStyle.Top;
            toolPanel.Location = new Point(0, 0);
            toolPanel.Name = UiStrings.ToolPanelName();
            toolPanel.Size = new Size(231, 30);
            toolPanel.TabIndex = 0;
            toolPanel.TabStop = true;
            // 
            // urlLabel
            // 
            urlLabel.AutoSize = true;
            urlLabel.Location = new Point(5, 9);
            urlLabel.Name = UiStrings.UrlLabelName();
            urlLabel.Size = new Size(20, 13);
            urlLabel.TabIndex = 0;
            urlLabel.Text = UiStrings.UrlLabelText();
            // 
            // BookDetailsUrlControl
            // 
            AutoScaleDimensions = new SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(textPanel);
            Controls.Add(toolPanel);
            Name = UiStrings.UrlControlName();
            Size = new Size(231, 54);
            FontChanged += BookDetailsUrlControl_FontChanged;
            textPanel.ResumeLayout(false);
            textPanel.PerformLayout();
            toolPanel.ResumeLayout(false);
            toolPanel.PerformLayout();
            ResumeLayout(false);
        }
    }
}
