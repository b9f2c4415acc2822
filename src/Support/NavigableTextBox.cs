using System;
using System.Windows.Forms;
using App2;

namespace Support
{
  /// <summary>
  /// Textbox that hands mouse wheel messages to its parent when it has no
  /// scroll bars, and sends a key sequence when the up key is pressed on the
  /// first line or the down key on the last line
  /// </summary>
  internal class NavigableTextBox : TextBox
  {
    protected override void WndProc(ref Message m)
    {
      if ((m.Msg == 0x20A) || (m.Msg == 0x20E))
      {
        // WM_MOUSEWHEEL=0x20A,WM_MOUSEHWHEEL=0x20E: deliver them to the parent
        // when this textbox can't scroll
        if ((ScrollBars == ScrollBars.None) && (Parent != null))
        {
          m.HWnd = Parent.Handle;
          Parent.WindowTarget.OnMessage(ref m);
        }
        else
        {
          base.WndProc(ref m);
        }
      }
      else 
      {
        base.WndProc(ref m);
      }
    }

    protected override void OnEnter(EventArgs e)
    {
      // Always start out with no highlighted text and the caret at the
      // beginning of the text
      SelectionStart =
        SelectionLength = 0;
      base.OnEnter(e);
    }

    protected override bool ProcessCmdKey(ref Message m, Keys keyData)
    {
      if ((keyData == Keys.Down) || (keyData == Keys.Up))
      {
        bool isUpKey = (keyData == Keys.Up);
        // Up tests the line that holds the selection's start; Down tests the line that holds its
        // end.
        int caretPos = isUpKey?SelectionStart:
                                       SelectionStart + SelectionLength;
        int lineIdx = GetLineFromCharIndex(caretPos);
        // The position after the last character lies on the last line, also when the text
        // ends with a line break.
        int lastLineIdx = GetLineFromCharIndex(Text.Length);
        // keyData matches only plain Up or Down, so Shift or Ctrl combinations never send the
        // sequence. The key still reaches the base handler after SendKeys queues the sequence.
        if (isUpKey && (lineIdx == 0))
        {
          // Up key on the first line
          SendKeys.Send(UiStrings.FirstLineUpKeys());
        }
        else if (!isUpKey && (lineIdx == lastLineIdx))
        {
          // Down key on the last line
          SendKeys.Send(UiStrings.LastLineDownKeys());
        }
      }

      // Pass these keys to the parent function
      return base.ProcessCmdKey(ref m, keyData);
    }
  }
}
