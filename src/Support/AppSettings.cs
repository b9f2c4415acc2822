using System;
using System.Drawing;
using System.Globalization;

namespace Support
{
	/// <summary>
	/// Program settings, kept in the status file as one line of "key=value" pairs separated by ';'.
	/// </summary>
	internal class AppSettings
	{
		private const char PairSeparator = ';';

		internal bool AutoSearch = false;

		internal bool ConfirmOnExit = true;

		internal bool ShowSearchVariableDescription = true;

		internal bool ShowToolTips = true;

		internal int CurrentPort = 8080;

		/// <summary>Main window bounds; empty until the window has been closed once.</summary>
		internal WindowBounds Bounds = new WindowBounds();

		internal AppSettings()
		{
		}

		/// <summary>
		/// Starts from the defaults and applies every known pair; unknown keys are skipped, a bad
		/// value throws.
		/// </summary>
		internal AppSettings(string settings)
		{
			foreach (string pair in settings.Split(PairSeparator))
			{
				if (SettingsTextCodec.Split(pair, out string key, out string value))
				{
					switch (key)
					{
						case "AutoSearch":
							this.AutoSearch = bool.Parse(value);
							break;
						case "ConfirmOnExit":
							this.ConfirmOnExit = bool.Parse(value);
							break;
						case "ShowSearchVariableDescription":
							this.ShowSearchVariableDescription = bool.Parse(value);
							break;
						case "ShowToolTips":
							this.ShowToolTips = bool.Parse(value);
							break;
						case "CurrentPort":
							this.CurrentPort = int.Parse(value, CultureInfo.InvariantCulture);
							break;
						case "Bounds":
							this.Bounds = WindowBounds.Parse(value);
							break;
					}
				}
			}
		}

		/// <summary>One line with no line breaks, read back by the string constructor.</summary>
		internal string ToSettingsString()
		{
			return string.Join(PairSeparator.ToString(), new string[]
			{
				"AutoSearch=" + this.AutoSearch,
				"ConfirmOnExit=" + this.ConfirmOnExit,
				"ShowSearchVariableDescription=" + this.ShowSearchVariableDescription,
				"ShowToolTips=" + this.ShowToolTips,
				"CurrentPort=" + this.CurrentPort.ToString(CultureInfo.InvariantCulture),
				"Bounds=" + this.Bounds.ToString()
			});
		}
	}

	/// <summary>
	/// The main window's position and size, written as "x,y,width,height".
	/// </summary>
	internal class WindowBounds
	{
		internal Rectangle Rectangle;

		internal static WindowBounds Parse(string text)
		{
			string[] parts = text.Split(',');
			return new WindowBounds
			{
				Rectangle = new Rectangle(
					int.Parse(parts[0], CultureInfo.InvariantCulture),
					int.Parse(parts[1], CultureInfo.InvariantCulture),
					int.Parse(parts[2], CultureInfo.InvariantCulture),
					int.Parse(parts[3], CultureInfo.InvariantCulture))
			};
		}

		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}", this.Rectangle.X, this.Rectangle.Y, this.Rectangle.Width, this.Rectangle.Height);
		}
	}
}
