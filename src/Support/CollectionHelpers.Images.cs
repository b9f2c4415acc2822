using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

namespace Support
{
	internal static partial class CollectionHelpers
	{
		/// <summary>
		/// Swaps the two files' contents by renaming through a temporary name.
		/// </summary>
		internal static bool Swap_Files(string a, string b)
		{
			try
			{
				string temp = a + ".swap";
				File.Move(a, temp);
				File.Move(b, a);
				File.Move(temp, b);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Trims the borders that have the colour of the top-left pixel and saves the image in
		/// its own format; true also when there is nothing to trim.
		/// </summary>
		internal static bool Redo_Crop(string path)
		{
			try
			{
				Bitmap cropped = null;
				ImageFormat format;
				using (var stream = new MemoryStream(File.ReadAllBytes(path)))
				using (var source = new Bitmap(stream))
				{
					format = source.RawFormat;
					int width = source.Width, height = source.Height;
					int[] pixels = new int[width * height];
					BitmapData data = source.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
					for (int y = 0; y < height; y++)
						Marshal.Copy(data.Scan0 + y * data.Stride, pixels, y * width, width);
					source.UnlockBits(data);

					int border = pixels[0];
					int left = width, top = height, right = -1, bottom = -1;
					for (int y = 0; y < height; y++)
					{
						for (int x = 0; x < width; x++)
						{
							if (pixels[y * width + x] != border)
							{
								left = Math.Min(left, x);
								right = Math.Max(right, x);
								top = Math.Min(top, y);
								bottom = Math.Max(bottom, y);
							}
						}
					}

					if (right >= 0 && (right - left + 1 < width || bottom - top + 1 < height))
						cropped = source.Clone(new Rectangle(left, top, right - left + 1, bottom - top + 1), source.PixelFormat);
				}

				if (cropped != null)
				{
					using (cropped)
						cropped.Save(path, format);
				}
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Removes the orientation tag of the image file (TagLib), leaving the pixels as they are.
		/// </summary>
		internal static bool Clear_Rotate(string path)
		{
			try
			{
				using (TagLib.File file = TagLib.File.Create(path))
				{
					var image = file as TagLib.Image.File;
					if (image == null)
						return false;
					if (image.ImageTag.Orientation != TagLib.Image.ImageOrientation.None)
					{
						image.ImageTag.Orientation = TagLib.Image.ImageOrientation.None;
						image.Save();
					}
				}
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}
	}
}
