using System.Drawing;
using System.Windows.Forms;

namespace Support
{
	/// <summary>
	/// A small borderless window with the program name and a status line, shown during the start
	/// (when AutoSearch is on) and closed by the main window once it is loaded.
	/// </summary>
	internal static class SplashScreen
	{
		/// <summary>The data folder of this run (set by AppController.Startup).</summary>
		internal static string DataPath;

		private static Form form;

		private static Label statusLabel;

		/// <summary>
		/// Shows the window centred in bounds (the main window's last bounds), or on the primary
		/// screen when bounds is empty.
		/// </summary>
		internal static void ShowSplashScreen(Rectangle bounds)
		{
			if (bounds.Width <= 0 || bounds.Height <= 0)
			{
				bounds = Screen.PrimaryScreen.WorkingArea;
			}
			Size size = new Size(360, 110);
			SplashScreen.form = new Form
			{
				FormBorderStyle = FormBorderStyle.None,
				StartPosition = FormStartPosition.Manual,
				ShowInTaskbar = false,
				TopMost = true,
				BackColor = SystemColors.Window,
				Bounds = new Rectangle(bounds.X + (bounds.Width - size.Width) / 2, bounds.Y + (bounds.Height - size.Height) / 2, size.Width, size.Height)
			};
			Label titleLabel = new Label
			{
				Text = App2.UiStrings.ProgramName(),
				Font = new Font(SplashScreen.form.Font.FontFamily, 16f, FontStyle.Bold),
				TextAlign = ContentAlignment.MiddleCenter,
				Dock = DockStyle.Fill
			};
			SplashScreen.statusLabel = new Label
			{
				TextAlign = ContentAlignment.MiddleCenter,
				Dock = DockStyle.Bottom,
				Height = 30
			};
			SplashScreen.form.Controls.Add(titleLabel);
			SplashScreen.form.Controls.Add(SplashScreen.statusLabel);
			SplashScreen.form.Show();
			SplashScreen.form.Refresh();
		}

		/// <summary>Shows text as the status line; does nothing when the window is not shown.</summary>
		internal static void SetStatus(string text)
		{
			if (SplashScreen.form != null)
			{
				SplashScreen.statusLabel.Text = text;
				SplashScreen.form.Refresh();
			}
		}

		internal static void CloseSplashScreen()
		{
			if (SplashScreen.form != null)
			{
				SplashScreen.form.Close();
				SplashScreen.form.Dispose();
				SplashScreen.form = null;
				SplashScreen.statusLabel = null;
			}
		}
	}
}
