using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using App2;
using Support;

namespace AlteNix
{
  /// <summary>
  /// Callers set book, primaryRoot and secondaryRoot before showing the dialog; book.Key is
  /// relative to primaryRoot. With book null the fields stay empty on load.
  /// </summary>
  public class RenameBookDialog : LimitSizingForm
  {
    // The book being renamed
    internal BookRecord book;

    // The library roots the book's files live in
    internal string primaryRoot = string.Empty;
    internal string secondaryRoot = string.Empty;

    public RenameBookDialog()
    {
      InitializeComponent();

      // Set the visual thumbnail of the file
      Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath);

      // Prepend the program's name to the title text
      this.Text = UiStrings.ProgramNamePrefix() + this.Text;
    }

    /// <summary>
    /// First thing done when this custom Form displays
    /// </summary>
    private void RenameAudioBookDialog_Load(object sender, EventArgs e)
    {
      // Set the dialog type
      CollectionHelpers.ApplyFormSettings(this);

      // Show the library root, the book's folder and its current name
      if (book != null)
      {
        cboBookLocation.Text = primaryRoot;
        cboBookLocationText.Text = Path.GetDirectoryName(book.Key);
        // The file name part of Key is the current name. CurrentName's setter puts it into
        // both the read-only label and the new-name box.
        CurrentName = Path.GetFileName(book.Key);
      }
    }

    /// <summary>
    /// Gets the current name of the book; setting it also fills the new name
    /// text box with it
    /// </summary>
    internal string CurrentName
    {
      get { return textBoxNewNameHere.Text; }
      // The getter reads the read-only label, so CurrentName keeps the original name while the
      // user edits the new-name box.
      set { txtStringToRename.Text = textBoxNewNameHere.Text = value; }
    }

    /// <summary>
    /// Get the text typed into the new name text box
    /// </summary>
    internal string NewName
    {
      get { return txtStringToRename.Text.Trim(); }
    }

    /// <summary>
    /// Get new path, used by callers when renaming audio books
    /// </summary>
    internal string NewFullPath
    {
      get
      {
        // The new path stays in the book's folder, e.g. Key "Fiction\Old" and NewName "New"
        // give "Fiction\New".
        return Path.Combine(
          Path.GetDirectoryName(book.Key), NewName);
      }
    }

    #region GUI event handlers
    private void ShowErrorMessage(string s)
    {
      MainForms.MessageDialogs.ShowMessage(this.FindForm(), s, MessageBoxIcon.Hand);
    }

    /// <summary>
    /// See if [newName] holds only characters that are valid in paths and
    /// filenames
    /// </summary>
    /// <param name="newName">New name to check</param>
    /// <returns>True if no invalid characters were found</returns>
    private bool HasValidChars(string newName)
    {
      bool result = true;

      // Create arrays to hold the invalid path & filename characters
      char[] pathChars = Path.GetInvalidPathChars();
      // The file-name set includes the directory separators, so a new name can't point into
      // another folder. An empty name passes here, so callers reject it first.
      char[] fileChars = Path.GetInvalidFileNameChars();

      foreach (char c in newName)
      {
        // Discover if any invalid characters are in the new name
        if (pathChars.Contains(c) || fileChars.Contains(c))
        {
          result = false;
          break;
        }
      }

      return result;
    }

    /// <summary>
    /// See if the new name is valid, showing the user why it isn't if needed
    /// </summary>
    /// <returns>True if the new name can be used</returns>
    private bool IsANewNameValid()
    {
      bool result = false;
      string currentName = CurrentName;
      string newName = NewName;
      string newRelativePath = Path.Combine(cboBookLocationText.Text.Trim(), newName);

      // The checks run in order and only the first failure is shown. The same-name test is
      // case-sensitive, so a change of case alone passes it.
      if (string.IsNullOrEmpty(newName))
      {
        // Empty name is invalid
        ShowErrorMessage(UiStrings.EmptyNameError());
      }
      else if (newName == currentName)
      {
        // The name wasn't changed
        ShowErrorMessage(UiStrings.SameNameError());
      }
      else if (!HasValidChars(newName))
      {
        ShowErrorMessage(UiStrings.InvalidCharsError());
      }
      else if (Library.ReservedNames.Contains(newName,
        StringComparer.CurrentCultureIgnoreCase))
      {
        // Can't use a reserved name
        string message = UiStrings.ReservedNameError();
        // Every reserved name is listed, each quoted, with list separators between them and the
        // sentence end after the last.
        for (int k = 0; k < Library.ReservedNames.Length; k++)
        {
          if (k > 0) message += UiStrings.ListSeparator();
          message = message + UiStrings.Quote() + Library.ReservedNames[k] + UiStrings.Quote();
        }
        message += UiStrings.SentenceEnd();
        ShowErrorMessage(message);
      }
      else
      {
        // See if an audio book called the same already exists
        Library library = AppEvents.GetLibrary(primaryRoot, secondaryRoot, true);

        // A library that can't be loaded counts as invalid. The new name must be free both in the
        // library's book list and as a folder on disk under primaryRoot.
        if (library != null)
        {
          if (library.Records.ContainsKey(newRelativePath))
          {
            ShowErrorMessage(UiStrings.BookExistsError());
          }
          else if (Directory.Exists(
            Path.Combine(primaryRoot, newRelativePath)))
          {
            // A folder with the new name already exists
            ShowErrorMessage(UiStrings.FolderExistsError());
          }
          else
          {
            result = true;
          }
        }
        else
        {
          ShowErrorMessage(UiStrings.LibraryNotFoundError());
        }
      }

      return result;
    }

    /// <summary>
    /// Checks if [newName] is one of the reserved names and, if asked to,
    /// logs a message listing the reserved names
    /// </summary>
    private bool IsReservedName(string newName, bool logMessage = true)
    {
      bool isReserved = Library.ReservedNames.Contains(newName,
        StringComparer.InvariantCultureIgnoreCase);
      if (isReserved && logMessage)
      {
        string message = UiStrings.ReservedNameLogMessage();
        for (int k = 0; k < Library.ReservedNames.Length; k++)
        {
          if (k > 0)
          {
            message += UiStrings.ListSeparator();
          }
          message += Library.ReservedNames[k];
        }
        message += UiStrings.SentenceEnd();
        AppController.LogMessage(message);
      }
      return isReserved;
    }

    /// <summary>
    /// Rename the book's playlist file, then its tracks, cato and cover files
    /// </summary>
    /// <returns>True if every rename worked</returns>
    private bool UpdateAllFiles()
    {
      // The steps run in this order: reserved-name check, playlist file, tracks, cato, cover. The
      // first failure skips every later step, and one error message covers all failures.
      string oldName = CurrentName;
      string newName = NewName;
      string newRelativePath = Path.Combine(cboBookLocationText.Text.Trim(), newName);
      string oldRelativePath = book.Key;
      string complNewPathname = Path.Combine(primaryRoot, newRelativePath);
      string complOldPathname = Path.Combine(primaryRoot, oldRelativePath);

      bool result = !IsReservedName(newName, true);
      if (result)
      {
        result = CollectionHelpers.RenameLiveFile(
          complOldPathname, complNewPathname, true, true);
      }

      if (result && book.HasTracks())
      {
        foreach (BookFile track in book.Files)
        {
          result = UpdateOneFile(track, oldName, newName);
          if (!result)
          {
            break;  // Don't do any more rename operations then
          }
        }
      }

      if (result && book.Cato != null)
      {
        result = UpdateOneFile(book.Cato, oldName, newName);
      }

      if (result && (book.Cover != null))
      {
        result = UpdateOneFile(book.Cover, oldName, newName);
      }

      if (!result)
      {
        // Explain to the user why we can't rename the audio book
        ShowErrorMessage(UiStrings.RenameFailedError());
      }

      return result;
    }

    /// <summary>
    /// Rename one of the book's files by replacing the last occurrence of
    /// [oldName] in its path with [newName]; files with reserved names are
    /// left alone
    /// </summary>
    /// <param name="oldFile">File that needs to be renamed</param>
    /// <param name="oldName">Old book name</param>
    /// <param name="newName">New book name</param>
    private bool UpdateOneFile(
      BookFile oldFile, string oldName, string newName)
    {
      // Blank old or new names fail. A file whose base name is itself reserved is skipped and
      // counts as success. A file that FolderHasher.IsNameMatch pairs with a reserved name, or a
      // reserved name plus one of the four reserved suffixes, fails.
      bool result = !string.IsNullOrWhiteSpace(oldName) && !string.IsNullOrWhiteSpace(newName);

      if (result && !IsReservedName(Path.GetFileNameWithoutExtension(oldFile.RelativePath), false))
      {
        string baseName = Path.GetFileNameWithoutExtension(oldFile.RelativePath);
        foreach (string reservedName in Library.ReservedNames)
        {
          if (FolderHasher.IsNameMatch(baseName, true, reservedName))
          {
            result = false;
            break;
          }
          if (baseName.StartsWith(reservedName, StringComparison.CurrentCultureIgnoreCase))
          {
            string suffix = baseName.Substring(reservedName.Length);
            if (suffix == UiStrings.ReservedSuffix1() || suffix == UiStrings.ReservedSuffix2() ||
              suffix == UiStrings.ReservedSuffix3() || suffix == UiStrings.ReservedSuffix4())
            {
              result = false;
              break;
            }
          }
        }

        if (result)
        {
          string complOldPathname = GetFullPath(oldFile);
          // Only the last case-insensitive match is replaced, e.g. "D:\Lib\Fiction\Old - 01.mp3"
          // with "Old" → "New" gives "D:\Lib\Fiction\New - 01.mp3". A path without oldName fails.
          int index = complOldPathname.LastIndexOf(oldName, StringComparison.CurrentCultureIgnoreCase);
          if (index < 0)
          {
            result = false;
          }
          else
          {
            string complNewPathname = complOldPathname.Substring(0, index) + newName +
              complOldPathname.Substring(index + oldName.Length);
            // Carry out the new file rename
            result = CollectionHelpers.RenameFile(
              complOldPathname, complNewPathname, true, true);
          }
        }
      }

      return result;
    }

    private string GetFullPath(BookFile file)
    {
      return Path.Combine(GetRootFor(file), file.RelativePath);
    }

    private string GetRootFor(BookFile file)
    {
      string root = string.Empty;
      if (file != null)
      {
        // Any location other than Primary uses secondaryRoot. A null file gives an empty root,
        // which leaves the path relative.
        root = file.Location == BookFile.BookLocation.Primary ? primaryRoot : secondaryRoot;
      }
      return root;
    }

    /// <summary>
    /// Rename the book 
    /// </summary>
    private void BtnOk_Click(object sender, EventArgs e)
    {
      // Validation and every rename run in one hold of the library lock, so no other holder of
      // LibraryLock runs between the checks and the renames.
      lock (AppEvents.LibraryLock)
      {
        if (IsANewNameValid() && UpdateAllFiles())
        {
          // Setting DialogResult on a modal form closes it; None below keeps it open.
          DialogResult = DialogResult.OK;
          return;
        }

        // Not done, keep the dialog open
        DialogResult = DialogResult.None;
      }
    }

    private void RenameAudioBookDialog_Activated(object sender, EventArgs e)
    {
      txtStringToRename.Focus();
    }
    #endregion

    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    private void InitializeComponent()
    {
      this.btnOk = new System.Windows.Forms.Button();
      this.btnCancel = new System.Windows.Forms.Button();
      this.lblCurrentNameCaption = new System.Windows.Forms.Label();
      this.lblNewNameCaption = new System.Windows.Forms.Label();
      this.txtStringToRename = new System.Windows.Forms.TextBox();
      this.textBoxNewNameHere = new Support.ReadOnlyLabel();
      this.lblInfo = new System.Windows.Forms.Label();
      this.cboBookLocationText = new Support.ReadOnlyLabel();
      this.lblFolderCaption = new System.Windows.Forms.Label();
      this.cboBookLocation = new Support.ReadOnlyLabel();
      this.lblRootCaption = new System.Windows.Forms.Label();
      this.SuspendLayout();
      // 
      // btnOk
      // 
      this.btnOk.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
      this.btnOk.Location = new System.Drawing.Point(207, 153);
      this.btnOk.Name = UiStrings.OkButtonName();
      this.btnOk.Size = new System.Drawing.Size(75, 23);
      this.btnOk.TabIndex = 9;
      this.btnOk.Text = UiStrings.OkButtonText();
      this.btnOk.UseVisualStyleBackColor = true;
      this.btnOk.Click += new System.EventHandler(this.BtnOk_Click);
      // 
      // btnCancel
      // 
      this.btnCancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
      this.btnCancel.CausesValidation = false;
      this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.btnCancel.Location = new System.Drawing.Point(288, 153);
      this.btnCancel.Name = UiStrings.CancelButtonName();
      this.btnCancel.Size = new System.Drawing.Size(75, 23);
      this.btnCancel.TabIndex = 10;
      this.btnCancel.Text = UiStrings.CancelButtonText();
      this.btnCancel.UseVisualStyleBackColor = true;
      // 
      // lblCurrentNameCaption
      // 
      this.lblCurrentNameCaption.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
      this.lblCurrentNameCaption.AutoSize = true;
      this.lblCurrentNameCaption.Location = new System.Drawing.Point(22, 51);
      this.lblCurrentNameCaption.Name = UiStrings.CurrentNameCaptionName();
      this.lblCurrentNameCaption.Size = new System.Drawing.Size(74, 13);
      this.lblCurrentNameCaption.TabIndex = 4;
      this.lblCurrentNameCaption.Text = UiStrings.CurrentNameCaptionText();
      // 
      // lblNewNameCaption
      // 
      this.lblNewNameCaption.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
      this.lblNewNameCaption.AutoSize = true;
      this.lblNewNameCaption.Location = new System.Drawing.Point(35, 74);
      this.lblNewNameCaption.Name = UiStrings.NewNameCaptionName();
      this.lblNewNameCaption.Size = new System.Drawing.Size(61, 13);
      this.lblNewNameCaption.TabIndex = 6;
      this.lblNewNameCaption.Text = UiStrings.NewNameCaptionText();
      // 
      // txtStringToRename
      // 
      this.txtStringToRename.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
      this.txtStringToRename.Location = new System.Drawing.Point(107, 70);
      this.txtStringToRename.Name = UiStrings.NewNameTextBoxName();
      this.txtStringToRename.Size = new System.Drawing.Size(256, 20);
      this.txtStringToRename.TabIndex = 7;
      // 
      // textBoxNewNameHere
      // 
      this.textBoxNewNameHere.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
      this.textBoxNewNameHere.Location = new System.Drawing.Point(107, 47);
      this.textBoxNewNameHere.Name = UiStrings.CurrentNameLabelName();
      this.textBoxNewNameHere.Size = new System.Drawing.Size(256, 21);
      this.textBoxNewNameHere.TabIndex = 5;
      this.textBoxNewNameHere.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
      // 
      // lblInfo
      // 
      this.lblInfo.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
      this.lblInfo.BackColor = System.Drawing.SystemColors.Info;
      this.lblInfo.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      this.lblInfo.Location = new System.Drawing.Point(14, 99);
      this.lblInfo.Name = UiStrings.InfoLabelName();
      this.lblInfo.Size = new System.Drawing.Size(349, 41);
      this.lblInfo.TabIndex = 8;
      this.lblInfo.Text = UiStrings.InfoLabelText();
      this.lblInfo.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
      // 
      // cboBookLocationText
      // 
      this.cboBookLocationText.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
      this.cboBookLocationText.Location = new System.Drawing.Point(107, 26);
      this.cboBookLocationText.Name = UiStrings.FolderLabelName();
      this.cboBookLocationText.Size = new System.Drawing.Size(256, 21);
      this.cboBookLocationText.TabIndex = 3;
      this.cboBookLocationText.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
      // 
      // lblFolderCaption
      // 
      this.lblFolderCaption.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
      this.lblFolderCaption.AutoSize = true;
      this.lblFolderCaption.Location = new System.Drawing.Point(34, 30);
      this.lblFolderCaption.Name = UiStrings.FolderCaptionName();
      this.lblFolderCaption.Size = new System.Drawing.Size(64, 13);
      this.lblFolderCaption.TabIndex = 2;
      this.lblFolderCaption.Text = UiStrings.FolderCaptionText();
      // 
      // cboBookLocation
      // 
      this.cboBookLocation.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
      this.cboBookLocation.Location = new System.Drawing.Point(107, 5);
      this.cboBookLocation.Name = UiStrings.RootLabelName();
      this.cboBookLocation.Size = new System.Drawing.Size(256, 21);
      this.cboBookLocation.TabIndex = 1;
      this.cboBookLocation.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
      // 
      // lblRootCaption
      // 
      this.lblRootCaption.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
      this.lblRootCaption.AutoSize = true;
      this.lblRootCaption.Location = new System.Drawing.Point(8, 9);
      this.lblRootCaption.Name = UiStrings.RootCaptionName();
      this.lblRootCaption.Size = new System.Drawing.Size(90, 13);
      this.lblRootCaption.TabIndex = 0;
      this.lblRootCaption.Text = UiStrings.RootCaptionText();
      // 
      // RenameBookDialog
      // 
      this.AcceptButton = this.btnOk;
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.CancelButton = this.btnCancel;
      this.ClientSize = new System.Drawing.Size(375, 186);
      this.Controls.Add(this.cboBookLocation);
      this.Controls.Add(this.lblRootCaption);
      this.Controls.Add(this.cboBookLocationText);
      this.Controls.Add(this.lblFolderCaption);
      this.Controls.Add(this.lblInfo);
      this.Controls.Add(this.textBoxNewNameHere);
      this.Controls.Add(this.txtStringToRename);
      this.Controls.Add(this.lblNewNameCaption);
      this.Controls.Add(this.lblCurrentNameCaption);
      this.Controls.Add(this.btnCancel);
      this.Controls.Add(this.btnOk);
      this.MaximizeBox = false;
      this.MaximumSize = new System.Drawing.Size(600, 225);
      this.MinimizeBox = false;
      this.MinimumSize = new System.Drawing.Size(314, 225);
      this.Name = UiStrings.RenameDialogName();
      this.ShowInTaskbar = false;
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
      this.Text = UiStrings.RenameDialogTitle();
      this.Activated += new System.EventHandler(this.RenameAudioBookDialog_Activated);
      this.Load += new System.EventHandler(this.RenameAudioBookDialog_Load);
      this.ResumeLayout(false);
      this.PerformLayout();
    }

    #endregion

    private System.ComponentModel.IContainer components = null;
    private System.Windows.Forms.Button btnOk;
    private System.Windows.Forms.Button btnCancel;
    private System.Windows.Forms.Label lblCurrentNameCaption;
    private System.Windows.Forms.Label lblNewNameCaption;
    private System.Windows.Forms.TextBox txtStringToRename;
    private ReadOnlyLabel textBoxNewNameHere;
    private System.Windows.Forms.Label lblInfo;
    private ReadOnlyLabel cboBookLocationText;
    private System.Windows.Forms.Label lblFolderCaption;
    private ReadOnlyLabel cboBookLocation;
    private System.Windows.Forms.Label lblRootCaption;
  }

  /// <summary>
  /// Subclassed NumericUpDown control - this custom control has a
  /// right-aligned value in GUI, and has been modified to force a number
  /// in range of Minimum/Maximum value stored in it when the control loses 
  /// focus, including when it is blank or unable to be converted to an int
  /// </summary>
  public class BetterNumericUpDown : NumericUpDown
  {
    public BetterNumericUpDown()
    {
      this.TextAlign = HorizontalAlignment.Right;
    }

    protected override void OnLeave(EventArgs e)
    {
      int n = 0;
      if (string.IsNullOrEmpty(this.Text) || (!int.TryParse(this.Text, out n)))
      {
        Text = string.Empty;
        // Value's setter rewrites the text only when the value changes. Stepping through Maximum
        // makes the cleared box show Minimum even if Value already equals it.
        Value = Maximum;
        Value = Minimum;
      }
      else if (n > Maximum)
      {
        Value = Maximum;
      }
      base.OnLeave(e);
    }
  }
}
