using System.IO;

namespace Support
{
	/// <summary>
	/// A text file rewritten as a whole, keeping its earlier versions as numbered backups:
	/// path.1 is the previous version, path.N the oldest kept.
	/// </summary>
	internal class RotatingLogFile
	{
		private readonly string path;

		private readonly int count;

		internal RotatingLogFile(string path, int count)
		{
			this.path = path;
			this.count = count;
		}

		private string GetBackupPath(int number)
		{
			return number == 0 ? this.path : this.path + "." + number;
		}

		/// <summary>
		/// Shifts the existing versions one number up (the oldest beyond count is dropped), then
		/// writes text as the current file.
		/// </summary>
		internal void WriteBackup(string text)
		{
			if (File.Exists(this.GetBackupPath(this.count)))
			{
				File.Delete(this.GetBackupPath(this.count));
			}
			for (int i = this.count - 1; i >= 0; i--)
			{
				if (File.Exists(this.GetBackupPath(i)))
				{
					File.Move(this.GetBackupPath(i), this.GetBackupPath(i + 1));
				}
			}
			File.WriteAllText(this.path, text);
		}

		/// <summary>
		/// Lines of the newest version that exists (the current file, else the newest backup);
		/// empty when there is none.
		/// </summary>
		internal string[] GetLatestBackupLines()
		{
			for (int i = 0; i <= this.count; i++)
			{
				if (File.Exists(this.GetBackupPath(i)))
				{
					return File.ReadAllLines(this.GetBackupPath(i));
				}
			}
			return new string[0];
		}
	}
}
