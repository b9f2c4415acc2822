using System.Drawing;
using System.Windows.Forms;

namespace Support
{
	/// <summary>
	/// Dialog whose MinimumSize and MaximumSize limit the resizing (e.g. height fixed, width free).
	/// WinForms scales the form with its font but not those limits, so they are scaled here with
	/// it; otherwise a larger font would clip the dialog to its designer-time size.
	/// </summary>
	public class LimitSizingForm : Form
	{
		protected override void ScaleControl(SizeF factor, BoundsSpecified specified)
		{
			Size minimum = ScaleLimit(MinimumSize, factor);
			Size maximum = ScaleLimit(MaximumSize, factor);
			// Growing: raise the maximum first, so the new minimum fits under it; shrinking: the reverse.
			if (factor.Width >= 1f && factor.Height >= 1f)
			{
				MaximumSize = maximum;
				MinimumSize = minimum;
			}
			else
			{
				MinimumSize = minimum;
				MaximumSize = maximum;
			}
			base.ScaleControl(factor, specified);
		}

		private static Size ScaleLimit(Size size, SizeF factor)
		{
			// A zero component means "no limit" and stays zero.
			return new Size((int)System.Math.Round(size.Width * factor.Width), (int)System.Math.Round(size.Height * factor.Height));
		}
	}
}
