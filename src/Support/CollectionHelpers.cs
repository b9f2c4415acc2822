using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace Support
{
	/// <summary>
	/// Small UI, shell and file helpers used across the program.
	/// </summary>
	internal static partial class CollectionHelpers
	{
		private const string UrlSection = "[InternetShortcut]";

		private const string UrlKey = "URL=";

		/// <summary>
		/// Per-dialog setup when a dialog starts: in high-contrast mode the dialog's font is made a
		/// quarter larger (the dialogs scale with their font).
		/// </summary>
		internal static void ApplyFormSettings(Form form)
		{
			if (SystemInformation.HighContrast)
			{
				form.Font = new Font(form.Font.FontFamily, form.Font.SizeInPoints * 1.25f, form.Font.Style);
			}
		}

		internal static void SetEnabled(bool enabled, params Control[] controls)
		{
			foreach (Control control in controls)
			{
				control.Enabled = enabled;
			}
		}

		/// <summary>
		/// Re-lays out a row of toolbar buttons after a font change: each button is sized to its
		/// image and text plus the designer's margin (a 16x16 image in a 28x25 button), and the
		/// buttons are placed left to right from the first one's position, padding pixels apart.
		/// </summary>
		internal static void UpdateButtonLayout(int padding, params Control[] controls)
		{
			if (controls.Length == 0)
			{
				return;
			}
			int left = controls[0].Left;
			foreach (Control control in controls)
			{
				Size content = Size.Empty;
				ButtonBase button = control as ButtonBase;
				if (button != null && button.Image != null)
				{
					content = button.Image.Size;
				}
				else if (button != null && button.ImageList != null && (button.ImageIndex >= 0 || !string.IsNullOrEmpty(button.ImageKey)))
				{
					content = button.ImageList.ImageSize;
				}
				if (!string.IsNullOrEmpty(control.Text))
				{
					Size text = TextRenderer.MeasureText(control.Text, control.Font);
					content = new Size(content.Width + text.Width, Math.Max(content.Height, text.Height));
				}
				control.SetBounds(left, control.Top, content.Width + 12, content.Height + 9);
				left += control.Width + padding;
			}
		}

		internal static IEnumerable<T> FromMany<T>(params IEnumerable<T>[] sources)
		{
			foreach (IEnumerable<T> source in sources)
			{
				foreach (T item in source)
				{
					yield return item;
				}
			}
		}

		/// <summary>The file version of this program's assembly.</summary>
		internal static Version GetFileVersion()
		{
			Assembly assembly = typeof(CollectionHelpers).Assembly;
			AssemblyFileVersionAttribute attribute = assembly.GetCustomAttribute<AssemblyFileVersionAttribute>();
			return attribute != null ? new Version(attribute.Version) : assembly.GetName().Version;
		}

		internal static string FormatCount(string format, int count)
		{
			return string.Format(CultureInfo.CurrentCulture, format, count);
		}

		/// <summary>
		/// Hands path to the desktop shell; false on failure. Windows: ShellExecute with the verb.
		/// Elsewhere xdg-open is run directly: Mono 6.6+ finds xdg-open for shell execute but then
		/// fails anyway (mono/mono#19836). Its exit code tells whether it could open the path; one
		/// still running after a few seconds counts as opening.
		/// </summary>
		internal static bool ShellOpen(string path, string verb)
		{
			try
			{
				if (Environment.OSVersion.Platform == PlatformID.Win32NT)
				{
					using (Process.Start(new ProcessStartInfo(path) { UseShellExecute = true, Verb = verb }))
					{
					}
					return true;
				}
				using (Process process = Process.Start(new ProcessStartInfo("xdg-open", "\"" + path + "\"") { UseShellExecute = false }))
				{
					return !process.WaitForExit(5000) || process.ExitCode == 0;
				}
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Opens a file with its program. Missing paths are refused here, as ShellExecute refuses
		/// them (the xdg-open stand-in accepts anything).
		/// </summary>
		internal static bool OpenFile(string path)
		{
			return File.Exists(path) && CollectionHelpers.ShellOpen(path, string.Empty);
		}

		/// <summary>Opens a file for editing (the shell's "edit" verb where there is one).</summary>
		internal static bool OpenFileInEditor(string path)
		{
			return File.Exists(path) && CollectionHelpers.ShellOpen(path, "edit");
		}

		internal static bool OpenFolder(string path)
		{
			return Directory.Exists(path) && CollectionHelpers.ShellOpen(path, string.Empty);
		}

		/// <summary>Opens the folder that holds the file.</summary>
		internal static bool ShowFileInFolder(string path)
		{
			return File.Exists(path) && CollectionHelpers.OpenFolder(Path.GetDirectoryName(path));
		}

		/// <summary>
		/// Deletes the file outright; recycle (to the recycle bin) is a Windows shell feature that
		/// is not available here, and every caller passes false. True when the file is gone.
		/// </summary>
		internal static bool DeleteFile(string path, bool recycle)
		{
			try
			{
				File.Delete(path);
				return !File.Exists(path);
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// The URL of an Internet-shortcut file ("[InternetShortcut]" then "URL=..."); empty when
		/// the file can't be read or has no URL line.
		/// </summary>
		internal static string ReadUrl(string path)
		{
			try
			{
				bool inSection = false;
				foreach (string line in File.ReadAllLines(path))
				{
					string text = line.Trim();
					if (text.StartsWith("["))
					{
						inSection = string.Equals(text, UrlSection, StringComparison.OrdinalIgnoreCase);
					}
					else if (inSection && text.StartsWith(UrlKey, StringComparison.OrdinalIgnoreCase))
					{
						return text.Substring(UrlKey.Length);
					}
				}
			}
			catch (Exception)
			{
			}
			return string.Empty;
		}

		/// <summary>Writes url as an Internet-shortcut file; false on failure.</summary>
		internal static bool WriteUrlFile(string url, string path)
		{
			try
			{
				Directory.CreateDirectory(Path.GetDirectoryName(path));
				File.WriteAllText(path, UrlSection + "\r\n" + UrlKey + url + "\r\n");
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Renames a book's path, which is a folder (the book's own folder) or a file.
		/// createFolder: create the new parent folder when missing; missingOk: a path that does not
		/// exist counts as renamed (a book need not have its own folder). True on success.
		/// </summary>
		internal static bool RenameLiveFile(string oldPath, string newPath, bool createFolder, bool missingOk)
		{
			if (Directory.Exists(oldPath))
			{
				try
				{
					if (createFolder)
					{
						Directory.CreateDirectory(Path.GetDirectoryName(newPath));
					}
					Directory.Move(oldPath, newPath);
					return true;
				}
				catch (Exception)
				{
					return false;
				}
			}
			return CollectionHelpers.RenameFile(oldPath, newPath, createFolder, missingOk);
		}

		/// <summary>
		/// Renames one file; the bools as for RenameLiveFile. True on success.
		/// </summary>
		internal static bool RenameFile(string oldPath, string newPath, bool createFolder, bool missingOk)
		{
			if (!File.Exists(oldPath))
			{
				return missingOk;
			}
			try
			{
				if (createFolder)
				{
					Directory.CreateDirectory(Path.GetDirectoryName(newPath));
				}
				File.Move(oldPath, newPath);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}
	}
}
