using System.Drawing;
using System.Windows.Forms;

namespace Support
{
	/// <summary>
	/// Small "please wait" window shown over the owner while a long call runs on the UI thread;
	/// it shows itself when created and closes on Finish().
	/// </summary>
	internal class ProgressDialog : Form
	{
		internal ProgressDialog(Form owner)
		{
			Label label = new Label();
			ProgressBar bar = new ProgressBar();
			SuspendLayout();
			label.Text = "Please wait...";
			label.Location = new Point(12, 9);
			label.AutoSize = true;
			bar.Style = ProgressBarStyle.Marquee;
			bar.Location = new Point(12, 30);
			bar.Size = new Size(276, 18);
			bar.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
			Controls.Add(label);
			Controls.Add(bar);
			ClientSize = new Size(300, 60);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			ControlBox = false;
			ShowInTaskbar = false;
			Text = owner != null ? owner.Text : Application.ProductName;
			if (owner != null)
			{
				StartPosition = FormStartPosition.Manual;
				Location = new Point(owner.Left + (owner.Width - Width) / 2, owner.Top + (owner.Height - Height) / 2);
			}
			else
			{
				StartPosition = FormStartPosition.CenterScreen;
			}
			ResumeLayout(false);
			PerformLayout();

			Show(owner);
			Update();
			Cursor.Current = Cursors.WaitCursor;
		}

		/// <summary>
		/// Closes the window once the work is done.
		/// </summary>
		internal void Finish()
		{
			Cursor.Current = Cursors.Default;
			Close();
			Dispose();
		}
	}
}
