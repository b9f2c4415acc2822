using System;
using System.IO;
using Cryptography;

namespace Support
{
	/// <summary>
	/// The licence credentials: the credentials file (AppPaths.CredentialsFilePath) holds them
	/// encrypted with CipherHelper under the key file. Nothing here creates either file.
	/// </summary>
	internal static class CredentialStore
	{
		internal static string GetKeyFilePath()
		{
			return Path.Combine(AppController.DataFolder, "Key.bin");
		}

		/// <summary>
		/// Null when the credentials file or the key file is missing; throws when the file does not
		/// decrypt with the key.
		/// </summary>
		internal static Credentials Load()
		{
			string keyPath = CredentialStore.GetKeyFilePath();
			if (!File.Exists(AppPaths.CredentialsFilePath) || !File.Exists(keyPath))
			{
				return null;
			}
			byte[] key = File.ReadAllBytes(keyPath);
			string text = CipherHelper.DecryptString(File.ReadAllText(AppPaths.CredentialsFilePath).Trim(), key);
			return new Credentials(text);
		}
	}

	/// <summary>
	/// Decrypted credentials: the licence holder's name on the first line, the licence key on the
	/// second.
	/// </summary>
	internal class Credentials
	{
		internal string UserName = string.Empty;

		internal string LicenceKey = string.Empty;

		internal Credentials(string text)
		{
			string[] lines = text.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
			this.UserName = lines[0];
			if (lines.Length > 1)
			{
				this.LicenceKey = lines[1];
			}
		}
	}
}
