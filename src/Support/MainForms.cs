using System.Windows.Forms;

namespace Support
{
	/// <summary>
	/// The main window (set by Program.Main) and the message boxes shown over it or a dialog.
	/// </summary>
	internal static class MainForms
	{
		internal static Form MainWindow;

		internal static class MessageDialogs
		{
			internal static void ShowMessage(IWin32Window owner, string text, MessageBoxIcon icon)
			{
				MessageBox.Show(owner, text, App2.UiStrings.ProgramName(), MessageBoxButtons.OK, icon);
			}

			internal static bool AskYesNo(IWin32Window owner, string text)
			{
				return MessageBox.Show(owner, text, App2.UiStrings.ProgramName(), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
			}
		}
	}
}
