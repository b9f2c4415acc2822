using System.Windows.Forms;

namespace Support
{
	/// <summary>
	/// Base of the book detail panels (notes, link, images): holds the node shown, the library it
	/// comes from and the message helpers the panels share.
	/// </summary>
	public class BookDetailsControlBase : UserControl
	{
		private BookNode bookContext;

		/// <summary>
		/// Library whose files the panel shows and edits.
		/// </summary>
		internal Library PrimaryBookStorage { get; set; }

		/// <summary>
		/// Stores the node to show; panels override it to reload and call the base to store.
		/// </summary>
		internal virtual void SetBookContext(BookNode node)
		{
			bookContext = node;
		}

		/// <summary>
		/// Node shown, null when none.
		/// </summary>
		internal BookNode GetBookContext()
		{
			return bookContext;
		}

		/// <summary>
		/// Tool tip component of the panel; the base panel has none.
		/// </summary>
		internal virtual ToolTip GetToolTip()
		{
			return null;
		}

		/// <summary>
		/// Shows a message; userAction is true when it answers an explicit user action (warning),
		/// false for load and save failures (error).
		/// </summary>
		internal void DisplayMessage(string text, bool userAction)
		{
			MainForms.MessageDialogs.ShowMessage(FindForm(), text, userAction ? MessageBoxIcon.Warning : MessageBoxIcon.Error);
		}

		internal bool DisplayYesNoQuestion(string text)
		{
			return MainForms.MessageDialogs.AskYesNo(FindForm(), text);
		}

		internal bool DisplayOkCancelQuestion(string text)
		{
			return MessageBox.Show(FindForm(), text, Application.ProductName, MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.OK;
		}

		/// <summary>
		/// Absolute path of a book file in the library.
		/// </summary>
		internal string GetAbsoluteFilePath(BookFile file)
		{
			return PrimaryBookStorage.GetAbsoluteFilePath(file);
		}
	}
}
