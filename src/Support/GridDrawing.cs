using System.Windows.Forms;

namespace Support
{
	/// <summary>
	/// Suspends a control's redraw during bulk updates. On Windows this is usually WM_SETREDRAW, but
	/// that message exists only for native Win32 windows; Mono's WinForms draws its controls itself
	/// and ignores it, so layout is suspended instead and the control is repainted once on resume.
	/// </summary>
	internal static class GridDrawing
	{
		internal static void SuspendDrawing(Control c)
		{
			c.SuspendLayout();
		}

		internal static void ResumeDrawing(Control c)
		{
			c.ResumeLayout(true);
			c.Invalidate(true);
		}
	}
}
