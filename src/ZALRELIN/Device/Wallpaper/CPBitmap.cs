using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using ZALRELIN.Common;

namespace ZALRELIN.Device
{
	/// <summary>
	/// The phone's wallpaper picture format (.cpbitmap): the pixels, 4 bytes each in B, G, R, A
	/// order, row after row, each row padded to a whole number of 8 pixels; then a trailer of five
	/// little-endian 32-bit words, the first two the width and the height. The reader takes the row
	/// length from the file's length, so any padding reads.
	/// </summary>
	public static class CPBitmap
	{
		const int TrailerLength = 20;
		const int RowAlignment = 8;

		/// <summary>
		/// The picture of a .cpbitmap file; InvalidDataException when the file holds none.
		/// </summary>
		public static Bitmap FromFile(string fileName)
		{
			byte[] data = File.ReadAllBytes(fileName);
			if (data.Length < TrailerLength)
				throw new InvalidDataException("not a cpbitmap: " + fileName);
			int width = BitConverter.ToInt32(data, data.Length - TrailerLength);
			int height = BitConverter.ToInt32(data, data.Length - TrailerLength + 4);
			if (width <= 0 || height <= 0 || (data.Length - TrailerLength) / height < width * 4)
				throw new InvalidDataException("not a cpbitmap: " + fileName);
			int stride = (data.Length - TrailerLength) / height;

			Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb);
			BitmapData bits = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
			try
			{
				for (int y = 0; y < height; y++)
					Marshal.Copy(data, y * stride, new IntPtr(bits.Scan0.ToInt64() + (long)y * bits.Stride), width * 4);
			}
			finally
			{
				bitmap.UnlockBits(bits);
			}
			return bitmap;
		}

		/// <summary>
		/// Writes the image as a .cpbitmap file. The layout is the same for every iOS version the
		/// back end writes.
		/// </summary>
		public static void SaveToFile(Image image, string fileName, Version version)
		{
			Bitmap bitmap = image as Bitmap ?? new Bitmap(image);
			try
			{
				int width = bitmap.Width;
				int height = bitmap.Height;
				int stride = (width + RowAlignment - 1) / RowAlignment * RowAlignment * 4;
				byte[] data = new byte[stride * height + TrailerLength];
				BitmapData bits = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
				try
				{
					for (int y = 0; y < height; y++)
						Marshal.Copy(new IntPtr(bits.Scan0.ToInt64() + (long)y * bits.Stride), data, y * stride, width * 4);
				}
				finally
				{
					bitmap.UnlockBits(bits);
				}
				// The trailer: width and height; the three words after them are written as zero.
				BitConverter.GetBytes(width).CopyTo(data, stride * height);
				BitConverter.GetBytes(height).CopyTo(data, stride * height + 4);
				File.WriteAllBytes(fileName, data);
			}
			finally
			{
				if (bitmap != image)
					bitmap.Dispose();
			}
		}

		/// <summary>
		/// Writes the picture of a .cpbitmap file to destFileName in the given format. False when
		/// there is no such file or it holds no picture; the reason is logged.
		/// </summary>
		public static bool ConvertTo(string srcFileName, string destFileName, ImageFormat format)
		{
			if (string.IsNullOrEmpty(srcFileName) || !File.Exists(srcFileName))
				return false;
			try
			{
				using (Bitmap bitmap = FromFile(srcFileName))
				{
					bitmap.Save(destFileName, format);
				}
				return true;
			}
			catch (Exception ex)
			{
				Loger.Error("Convert " + srcFileName + " error:", ex.Message);
				return false;
			}
		}
	}
}
