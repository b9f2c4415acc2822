using System.Windows.Forms;

namespace Support
{
	/// <summary>
	/// Label that stands in for a read-only text field: sunken border, "&amp;" shown as is (file and
	/// folder names), long text cut with an ellipsis.
	/// </summary>
	internal class ReadOnlyLabel : Label
	{
		public ReadOnlyLabel()
		{
			BorderStyle = BorderStyle.Fixed3D;
			UseMnemonic = false;
			AutoEllipsis = true;
		}
	}
}
