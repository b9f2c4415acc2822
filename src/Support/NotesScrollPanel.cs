using System.Drawing;
using System.Windows.Forms;

namespace Support
{
	/// <summary>
	/// Scrolling panel of the note fields. A field getting the focus does not make the panel jump
	/// to it unless KeyBoardScrolling is set (the notes panel sets it while bringing a field or
	/// the caret into view).
	/// </summary>
	internal class NotesScrollPanel : Panel
	{
		internal bool KeyBoardScrolling { get; set; }

		protected override Point ScrollToControl(Control activeControl)
		{
			return KeyBoardScrolling ? base.ScrollToControl(activeControl) : AutoScrollPosition;
		}
	}
}
