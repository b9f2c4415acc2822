/*
 * Encrypts and decrypts byte arrays and strings with Rijndael in CBC mode, using a key built from
 * a password with PBKDF2. Encrypt and Decrypt both go through Transform, which gets a configured
 * cipher from CreateCipher and streams the data through it. EncryptString hashes the password with
 * SHA-256, puts a random prefix in front of the UTF-8 text, encrypts it and Base64-encodes the
 * result. DecryptString undoes these steps and drops a prefix of the same length, which both sides
 * work out from the hashed password.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Cryptography
{
	internal class CipherHelper
	{
		internal static byte[] Encrypt(byte[] data, byte[] password)
		{
			return CipherHelper.Transform(data, password, true);
		}

		internal static byte[] Decrypt(byte[] data, byte[] password)
		{
			return CipherHelper.Transform(data, password, false);
		}

		private static byte[] Transform(byte[] data, byte[] password, bool encrypt)
		{
			byte[] array = null;
			using (MemoryStream memoryStream = new MemoryStream())
			{
				using (RijndaelManaged rijndaelManaged = CipherHelper.CreateCipher(password))
				{
					using (CryptoStream cryptoStream = new CryptoStream(memoryStream, (encrypt ? rijndaelManaged.CreateEncryptor() : rijndaelManaged.CreateDecryptor()), CryptoStreamMode.Write))
					{
						cryptoStream.Write(data, 0, data.Length);
						// Closing flushes the final padded block into memoryStream, so ToArray
						// must come after it or the last block would be missing.
						cryptoStream.Close();
					}
					array = memoryStream.ToArray();
				}
			}
			return array;
		}

		private static RijndaelManaged CreateCipher(byte[] password)
		{
			RijndaelManaged rijndaelManaged = new RijndaelManaged();
			rijndaelManaged.KeySize = 256;
			rijndaelManaged.BlockSize = 128;
			Rfc2898DeriveBytes rfc2898DeriveBytes = new Rfc2898DeriveBytes(password, CipherHelper.Salt, 1000);
			// Key and IV come one after the other from the same PBKDF2 stream: 32 bytes for the
			// key, then the next 16 for the IV. A given password therefore always yields the same
			// key and IV.
			rijndaelManaged.Key = rfc2898DeriveBytes.GetBytes(rijndaelManaged.KeySize / 8);
			rijndaelManaged.IV = rfc2898DeriveBytes.GetBytes(rijndaelManaged.BlockSize / 8);
			rijndaelManaged.Mode = CipherMode.CBC;
			return rijndaelManaged;
		}

		internal static string EncryptString(string text, byte[] password)
		{
			byte[] bytes = Encoding.UTF8.GetBytes(text);
			password = SHA256.Create().ComputeHash(password);
			byte[] array = CipherHelper.GenerateRandomBytes(CipherHelper.GetPrefixLength(password));
			byte[] array2 = new byte[array.Length + bytes.Length];
			for (int i = 0; i < array.Length; i++)
			{
				array2[i] = array[i];
			}
			for (int j = 0; j < bytes.Length; j++)
			{
				array2[j + array.Length] = bytes[j];
			}
			return Convert.ToBase64String(CipherHelper.Encrypt(array2, password));
		}

		internal static string DecryptString(string text, byte[] password)
		{
			byte[] array = Convert.FromBase64String(text);
			password = SHA256.Create().ComputeHash(password);
			byte[] array2 = CipherHelper.Decrypt(array, password);
			int num = CipherHelper.GetPrefixLength(password);
			// If the decrypted data is shorter than the prefix, this size is negative and the
			// allocation throws.
			byte[] array3 = new byte[array2.Length - num];
			for (int i = num; i < array2.Length; i++)
			{
				array3[i - num] = array2[i];
			}
			return Encoding.UTF8.GetString(array3);
		}

		internal static int GetPrefixLength(byte[] key)
		{
			// Two derived bytes become decimal text and their digits are summed. For bytes 12 and
			// 205 the text is "12205", so the result is 1+2+2+0+5 = 10. The result is at most 38
			// (199 twice).
			byte[] bytes = new Rfc2898DeriveBytes(key, key, 1000).GetBytes(2);
			StringBuilder stringBuilder = new StringBuilder();
			for (int i = 0; i < bytes.Length; i++)
			{
				stringBuilder.Append(Convert.ToInt32(bytes[i]).ToString());
			}
			int num = 0;
			string text = stringBuilder.ToString();
			for (int j = 0; j < text.Length; j++)
			{
				char c = text[j];
				int num2 = Convert.ToInt32(c.ToString());
				num += num2;
			}
			return num;
		}

		internal static byte[] GenerateRandomBytes(int length)
		{
			byte[] array = new byte[length];
			// For length 0 this returns an empty array, so no prefix is added.
			new RNGCryptoServiceProvider().GetBytes(array);
			return array;
		}

		private static byte[] Salt = new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 };
	}
}
