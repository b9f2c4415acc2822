using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using App2;
using Support;

namespace AlteNix
{
  /// <summary>
  /// A title box docked on top and a multiline notes box filling the rest. The control's height
  /// follows the notes box's line count, and each change in that count is reported with the caret's
  /// screen position.
  /// </summary>
  public class NotesFieldValueControl : UserControl
  {
    // Message to send to a textbox to get the total # of lines of text in 
    // the textbox (wParam and lParam must be 0)
    private const int EM_GETLINECOUNT = 0x00BA;

    // Color-related constants
    // Colors used for the title text box when highlighted or not
    private static Color COLOR_normalTEXT = SystemColors.ControlText;
    private static Color COLOR_normalBACK = SystemColors.InactiveCaption;
    private static Color COLOR_highlightTEXT = Color.White;
    private static Color COLOR_highlightBACK = Color.Orchid;

    internal bool isDirty;

    // Keep track of how many lines of text are in the text box so we can
    // adjust the size of that textbox only when the number of lines changes
    private int numberOfLinesOfText = -1;

    // Keep track of the font type/size of the text so we can adjust the size
    // of the text box if the font changes
    private int fontHeight = -1;

    // Flag to indicate if the resizing code is run (because it
    // calls program code that can trigger the TextChanged & Resize events)
    private bool isBusy = false;

    /// <summary>
    /// Raised when CTRL + S is pressed in one of the text boxes
    /// </summary>
    internal event EventHandler SaveShortcutPressed;

    /// <summary>
    /// Raised when the number of lines of the notes changes, with the caret's
    /// screen position
    /// </summary>
    internal event EventHandler<CaretEventArgs> CaretPositionChanged;

    internal class CaretEventArgs : EventArgs
    {
      private Point caretPosition;
      private bool isFocused;

      internal CaretEventArgs(Point position, bool focused)
      {
        CaretPosition = position;
        IsFocused = focused;
      }
      internal Point CaretPosition { get => caretPosition; set => caretPosition = value; }
      internal bool IsFocused { get => isFocused; set => isFocused = value; }
    }

    public NotesFieldValueControl()
    {
      InitializeComponent();
    }

    /// <summary>
    /// Get/set the title text shown above the notes
    /// </summary>
    internal string Title
    {
      get { return lblNotesText.Text; }

      set
      {
        // The value must not be null, because the read-only check below calls Contains on it.
        lblNotesText.Text = value;

        // Both text boxes are read-only when the title holds one of the
        // read-only markers
        lblNotesText.ReadOnly =
          txtFieldNameText.ReadOnly =
          value.Contains(UiStrings.ReadOnlyMarker()) || value.Contains(UiStrings.AlternateReadOnlyMarker());
      }
    }

    /// <summary>
    /// Get/set the text of the notes part of this control 
    /// </summary>
    internal string Notes
    {
      get { return txtFieldNameText.Text; }
      set { txtFieldNameText.Text = value; }
    }

    /// <summary>
    /// Gets the concatenated string of the title & notes textbox texts
    /// </summary>
    /// <returns>Concatenated string of the two text boxes, or an empty string
    /// if the title text box is empty</returns>
    internal string Value
    {
      get
      {
        string result = string.Empty;
        string titleText = lblNotesText.Text.Trim();
        string valueText = txtFieldNameText.Text.Trim();

        if (!string.IsNullOrEmpty(titleText))
        {
          // e.g. title " Part 2 " and notes " intro " give "[Part 2] intro"; with an empty title
          // the result is empty even when there are notes.
          result = "[" + titleText + "] " + valueText;
        }
        return result;
      }
    }

    /// <summary>
    /// Gets/sets if the title text box uses its highlighted colors
    /// </summary>
    internal bool IsHighlighted
    {
      // This is read back from the background color, so anything else that sets
      // lblNotesText.BackColor changes the answer. The designer's InactiveCaption background reads
      // as not highlighted.
      get { return lblNotesText.BackColor == COLOR_highlightBACK; }
      set
      {
        SetTextboxColors(value);
      }
    }

    /// <summary>
    /// Sets the colors used for the text and background of the title text box
    /// </summary>
    /// <param name="highlighted">True to use the highlighted colors</param>
    private void SetTextboxColors(bool highlighted)
    {
      // Highlighted means white text on orchid; otherwise it is control-text color on the
      // inactive-caption color. IsHighlighted tests for the orchid.
      lblNotesText.ForeColor = highlighted ? COLOR_highlightTEXT : COLOR_normalTEXT;
      lblNotesText.BackColor = highlighted ? COLOR_highlightBACK : COLOR_normalBACK;
    }

    /// <summary>
    /// Checks to see if the # of lines of text has changed or the font has
    /// changed in size and resizes this control if so
    /// </summary>
    internal void ResizeToContent()
    {
      // This *must* be called when text in the textbox is changed
      if (!isBusy)
      {
        // Lock so that we don't register being busy changing the size of this
        // control as a 'text changed' event, which would result in an
        // infinite loop
        isBusy = true;

        // How many lines are in the notes textbox control now?
        int lineCount = txtFieldNameText.GetLineFromCharIndex(int.MaxValue) + 1;

        // How big is the font used for the text in this notes control?
        int newFontHeight = txtFieldNameText.Font.Height;

        // Detect if the number of lines in the textbox changed and
        // resize this textbox if so:
        if ((numberOfLinesOfText != lineCount) || (fontHeight != newFontHeight))
        {
          // # of pixels between the outer bounds of the text box and its
          // client area
          int extraY = txtFieldNameText.Height - txtFieldNameText.ClientSize.Height;

          // Height needed for the lines of text
          int newHeight = GetPixels(txtFieldNameText, lineCount);

          // Title height plus text height plus the notes box border plus 2 pixels, e.g. a 20 px
          // title, 44 px of text and 4 px of border give 70.
          Height = lblNotesText.Height + newHeight + extraY + 2;
        }

        if (fontHeight != newFontHeight)
        {
          fontHeight = newFontHeight;
        }
        // numberOfLinesOfText starts at -1, so the first call always raises CaretPositionChanged.
        // After that it fires only when the line count changes, not on every caret move.
        if (numberOfLinesOfText != lineCount)
        {
          numberOfLinesOfText = lineCount;
          // Let subscribers know where the caret is now
          Point caretLocation = FigureCaretLocationGlobal();
          NotifyCaretPositionChanged(caretLocation, txtFieldNameText.Focused);
        }

        // Done resizing, code can exit now
        isBusy = false;
      }
    }

    /// <summary>
    /// The first line takes the font family's em height and each further line its line spacing, all
    /// in design units. The sum is then scaled by the font's pixel line height per line spacing.
    /// </summary>
    private static int GetPixels(TextBox tbc, int numlines)
    {
      // Calculate the height of a textbox for a certain number of lines (not
      // including the top or bottom borders)
      Font f = tbc.Font;
      float emSize = f.FontFamily.GetEmHeight(f.Style);
      float spacing = f.FontFamily.GetLineSpacing(f.Style);
      float height = emSize;
      if (numlines > 1)
        height += (numlines - 1) * spacing;
      // e.g. em 2048, spacing 2355, 3 lines: 2048 + 2 × 2355 = 6758 units; at a 15 px font height
      // 6758 × 15 / 2355 ≈ 43.04, rounded up to 44.
      height = (float)Math.Ceiling(height * f.GetHeight() / spacing);
      return (int)height;
    }

    /// <summary>
    /// Same design-unit height as GetPixels, converted with the font's point size and the screen's
    /// vertical DPI, e.g. 3.30 ems × 0.125 in (9 pt) × 96 dpi ≈ 39.6, so 40.
    /// </summary>
    private static int GetPixelsForScreenDpi(TextBox tbc, int numlines)
    {
      Font f = tbc.Font;
      float emSize = f.FontFamily.GetEmHeight(f.Style);
      float spacing = f.FontFamily.GetLineSpacing(f.Style);
      float height = emSize;
      if (numlines > 1)
      {
        height += (numlines - 1) * spacing;
      }

      // Change the 'em height' to pixels by using GDI resolution
      float dpiY;
      using (Graphics g = Graphics.FromHwndInternal(IntPtr.Zero))
      {
        dpiY = g.DpiY;
      }
      float rule1 = height / emSize;
      float rule2 = f.SizeInPoints / 72.0f;      // Font's size in inches
      float pixelHeight = (float)Math.Ceiling(rule1 * rule2 * dpiY);
      return (int)pixelHeight;
    }

    /// <summary>
    /// Screen point one font height below the caret's character, which is just under the caret's
    /// line.
    /// </summary>
    private Point FigureCaretLocationGlobal()
    {
      int pos = txtFieldNameText.SelectionStart + txtFieldNameText.SelectionLength;

      // Move the position back one when it would otherwise be past the end
      // of the text
      if ((txtFieldNameText.Text.Length > 0) &&
        (pos >= txtFieldNameText.Text.Length))
      {
        // A caret at the end of the text is measured at the last character instead; with empty
        // text position 0 is used as is.
        pos = txtFieldNameText.Text.Length - 1;
      }

      Point caretRelativePosition = txtFieldNameText.GetPositionFromCharIndex(pos);
      caretRelativePosition.Y += txtFieldNameText.Font.Height;
      return txtFieldNameText.PointToScreen(caretRelativePosition);
    }

    // int SendMessageA:  API declaration for function used to receive the
    // # of lines of text in a textbox
    [DllImport("user32", CharSet = CharSet.Ansi, SetLastError = true, ExactSpelling = true)]
    private static extern int SendMessageA(int hwnd, int wMsg, int wParam,
                                          int lParam);

    // User32 GetCaretPos:  API declaration for only the function needed to 
    // receive the text caret position
    [DllImport("user32.dll")]
    public static extern bool GetCaretPos(out Point lpPoint);

    /// <summary>
    /// Use when it may be necessary to resize the text boxes that
    /// the user can type text into
    /// 
    /// Called when a change is detected that may have changed the
    /// number of lines of text, like when these events fire - TextChanged,
    /// SizeChanged and FontChanged
    /// </summary>
    private void HandleResizeAsNeeded()
    {
      // BeginInvoke needs a window handle, so changes made before the handle exists are dropped.
      // Queuing also measures after the current TextChanged, SizeChanged or FontChanged event has
      // finished.
      if (txtFieldNameText.IsHandleCreated)
      {
        txtFieldNameText.BeginInvoke(new MethodInvoker(RunResize));
      }
    }

    private void txtValueText_TextChanged(object sender, EventArgs e)
    {
      HandleResizeAsNeeded();
    }

    private void txtValueText_SizeChanged(object sender, EventArgs e)
    {
      HandleResizeAsNeeded();
    }

    private void txtValueText_FontChanged(object sender, EventArgs e)
    {
      HandleResizeAsNeeded();
    }

    private void RunResize()
    {
      ResizeToContent();
    }

    internal void FocusNotes()
    {
      txtFieldNameText.Focus();

    }

    #region Respond to Key Presses

    private void txtNotesText_KeyDown(object sender, KeyEventArgs e)
    {
      if (e.Control && (e.KeyCode == Keys.S))
      {
        // CTRL + S, Save shortcut
        e.Handled = true;
        // The key is not passed on to the text box as a character.
        e.SuppressKeyPress = true;

        // Let subscribers know the shortcut was pressed
        NotifyTextboxShortcutPressed();
        return;
      }
    }

    /// <summary>
    /// Replaces square brackets typed into the title text box with a new line
    /// </summary>
    private void lblNotesText_KeyPress(object sender, KeyPressEventArgs e)
    {
      // Value wraps the title in [ ], so brackets typed into the title box become line breaks
      // instead.
      if ((e.KeyChar == '[') || (e.KeyChar == ']'))
      {
        e.KeyChar = '\n';
      }
    }
    #endregion

    #region Events to notify subscribers
    private void NotifyTextboxShortcutPressed()
    {
      // The sender is always null; subscribers must not rely on it.
      SaveShortcutPressed?.Invoke(null, new EventArgs());
    }

    private void NotifyCaretPositionChanged(Point p, bool focusIsInTextbox)
    {
      CaretPositionChanged?.Invoke(this, new CaretEventArgs(p, focusIsInTextbox));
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

    #region Component Designer generated code

    private void InitializeComponent()
    {
      this.panelNotesValueControl = new System.Windows.Forms.Panel();
      this.txtFieldNameText = new Support.NavigableTextBox();
      this.lblNotesText = new Support.NavigableTextBox();
      this.panelNotesValueControl.SuspendLayout();
      this.SuspendLayout();
      // 
      // panelNotesEditingArea
      // 
      this.panelNotesValueControl.Controls.Add(this.txtFieldNameText);
      this.panelNotesValueControl.Controls.Add(this.lblNotesText);
      this.panelNotesValueControl.Dock = System.Windows.Forms.DockStyle.Fill;
      this.panelNotesValueControl.Location = new System.Drawing.Point(0, 0);
      this.panelNotesValueControl.Name = "panelNotesEditingArea";
      this.panelNotesValueControl.Size = new System.Drawing.Size(282, 40);
      this.panelNotesValueControl.TabIndex = 2;
      // 
      // txtValueText
      // 
      this.txtFieldNameText.Dock = System.Windows.Forms.DockStyle.Fill;
      this.txtFieldNameText.Location = new System.Drawing.Point(0, 20);
      this.txtFieldNameText.Multiline = true;
      this.txtFieldNameText.Name = "txtValueText";
      this.txtFieldNameText.Size = new System.Drawing.Size(282, 20);
      this.txtFieldNameText.TabIndex = 1;
      this.txtFieldNameText.Text = "Type notes and non-audio text here.";
      this.txtFieldNameText.FontChanged += new System.EventHandler(this.txtValueText_FontChanged);
      this.txtFieldNameText.SizeChanged += new System.EventHandler(this.txtValueText_SizeChanged);
      this.txtFieldNameText.TextChanged += new System.EventHandler(this.txtValueText_TextChanged);
      this.txtFieldNameText.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtNotesText_KeyDown);
      // 
      // lblNotesText
      // 
      this.lblNotesText.BackColor = System.Drawing.SystemColors.InactiveCaption;
      this.lblNotesText.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      this.lblNotesText.Dock = System.Windows.Forms.DockStyle.Top;
      this.lblNotesText.Location = new System.Drawing.Point(0, 0);
      this.lblNotesText.Name = "lblNotesText";
      this.lblNotesText.Size = new System.Drawing.Size(282, 20);
      this.lblNotesText.TabIndex = 0;
      this.lblNotesText.TabStop = false;
      this.lblNotesText.Text = "Notes - Set from current audio";
      this.lblNotesText.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
      this.lblNotesText.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtNotesText_KeyDown);
      this.lblNotesText.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.lblNotesText_KeyPress);
      // 
      // ItemNotesControl
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;

      this.Controls.Add(this.panelNotesValueControl);
      this.Name = "ItemNotesControl";
      this.Size = new System.Drawing.Size(282, 40);

      this.panelNotesValueControl.ResumeLayout(false);
      this.panelNotesValueControl.PerformLayout();

      this.ResumeLayout(false);
    }
    #endregion

    private System.ComponentModel.IContainer components = null;

    private NavigableTextBox txtFieldNameText;
    private NavigableTextBox lblNotesText;

    private Panel panelNotesValueControl;
  }
}
