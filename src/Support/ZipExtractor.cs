using System.IO;
using System.IO.Compression;

namespace Support
{
	/// <summary>
	/// Unpacks a zip archive into a folder (the runtime archive).
	/// </summary>
	internal class ZipExtractor
	{
		internal enum ExtractMode
		{
			Overwrite
		}

		private readonly string path;

		private readonly ExtractMode mode;

		internal ZipExtractor(string path, ExtractMode mode)
		{
			this.path = path;
			this.mode = mode;
		}

		/// <summary>
		/// Creates the folder and the archive's subfolders; existing files are replaced in
		/// Overwrite mode.
		/// </summary>
		internal void ExtractTo(string folder)
		{
			Directory.CreateDirectory(folder);
			using (ZipArchive archive = ZipFile.OpenRead(this.path))
			{
				foreach (ZipArchiveEntry entry in archive.Entries)
				{
					string target = Path.Combine(folder, entry.FullName);
					if (entry.Name.Length == 0)
					{
						// A folder entry.
						Directory.CreateDirectory(target);
						continue;
					}
					Directory.CreateDirectory(Path.GetDirectoryName(target));
					entry.ExtractToFile(target, this.mode == ExtractMode.Overwrite);
				}
			}
		}
	}
}
