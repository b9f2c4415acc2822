using System;
using System.Drawing;
using System.Windows.Forms;

namespace Support
{
	/// <summary>
	/// Text box that shows a grey hint (CueText) while it is empty and not focused. The hint is
	/// drawn after the box paints itself, since the native cue banner is Windows-only.
	/// </summary>
	internal class CueTextBox : TextBox
	{
		private const int WM_PAINT = 0x000F;

		private string cueText = string.Empty;

		internal string CueText
		{
			get { return cueText; }
			set
			{
				cueText = value ?? string.Empty;
				Invalidate();
			}
		}

		protected override void WndProc(ref Message m)
		{
			base.WndProc(ref m);
			if (m.Msg == WM_PAINT && TextLength == 0 && !Focused && cueText.Length > 0)
			{
				using (Graphics g = CreateGraphics())
				{
					TextRenderer.DrawText(g, cueText, Font, ClientRectangle, SystemColors.GrayText, BackColor,
						TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
				}
			}
		}

		protected override void OnTextChanged(EventArgs e)
		{
			base.OnTextChanged(e);
			Invalidate();
		}

		protected override void OnGotFocus(EventArgs e)
		{
			base.OnGotFocus(e);
			Invalidate();
		}

		protected override void OnLostFocus(EventArgs e)
		{
			base.OnLostFocus(e);
			Invalidate();
		}
	}
}
