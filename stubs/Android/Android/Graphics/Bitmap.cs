// Stand-in for android.graphics.Bitmap / BitmapFactory (Mono.Android binding): images are decoded to RGBA pixels
// (StbImageSharp) and encoded again as JPEG or PNG (StbImageWriteSharp). Nothing is drawn on screen.
using System;
using System.IO;
using StbImageSharp;
using StbImageWriteSharp;

namespace Android.Graphics
{
	public sealed class Bitmap : Java.Lang.Object
	{
		readonly byte[] m_rgba;

		internal Bitmap(int width, int height, byte[] rgba)
		{
			Width = width;
			Height = height;
			m_rgba = rgba;
		}

		public int Width { get; }
		public int Height { get; }
		public bool IsRecycled { get; private set; }
		/// <summary>
		/// Always true here; Android marks decoded bitmaps immutable unless InMutable is set.
		/// </summary>
		public bool IsMutable => true;
		public int ByteCount => m_rgba.Length;

		/// <summary>Frees the pixels (a recycled bitmap must not be drawn any more).</summary>
		public void Recycle() => IsRecycled = true;

		/// <summary>
		/// Config is ignored: always four bytes per pixel, so ByteCount differs from Android for
		/// Rgb565 and Alpha8.
		/// </summary>
		public static Bitmap CreateBitmap(int width, int height, Config config) => new Bitmap(width, height, new byte[width * height * 4]);

		public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height)
		{
			var pixels = new byte[width * height * 4];
			for (int row = 0; row < height; row++)
				System.Array.Copy(source.m_rgba, ((y + row) * source.Width + x) * 4, pixels, row * width * 4, width * 4);
			return new Bitmap(width, height, pixels);
		}

		public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter)
		{
			var pixels = new byte[dstWidth * dstHeight * 4];
			for (int y = 0; y < dstHeight; y++)
				for (int x = 0; x < dstWidth; x++)
					System.Array.Copy(src.m_rgba, ((y * src.Height / dstHeight) * src.Width + x * src.Width / dstWidth) * 4, pixels, (y * dstWidth + x) * 4, 4);
			return new Bitmap(dstWidth, dstHeight, pixels);
		}

		public int GetPixel(int x, int y)
		{
			int i = (y * Width + x) * 4;
			return m_rgba[i + 3] << 24 | m_rgba[i] << 16 | m_rgba[i + 1] << 8 | m_rgba[i + 2];
		}

		public void EraseColor(int color)
		{
			for (int i = 0; i < m_rgba.Length; i += 4)
			{
				m_rgba[i] = (byte)(color >> 16); m_rgba[i + 1] = (byte)(color >> 8); m_rgba[i + 2] = (byte)color; m_rgba[i + 3] = (byte)(color >> 24);
			}
		}

		public sealed class Config : Java.Lang.Object
		{
			Config() { }
			public static Config Argb8888 { get; } = new Config();
			public static Config Rgb565 { get; } = new Config();
			public static Config Alpha8 { get; } = new Config();
		}

		public bool Compress(CompressFormat format, int quality, Stream stream)
		{
			var writer = new ImageWriter();
			if (format == CompressFormat.Png)
				writer.WritePng(m_rgba, Width, Height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream);
			else
				writer.WriteJpg(m_rgba, Width, Height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream, quality);
			return true;
		}

		public sealed class CompressFormat : Java.Lang.Object
		{
			CompressFormat() { }
			public static CompressFormat Jpeg { get; } = new CompressFormat();
			public static CompressFormat Png { get; } = new CompressFormat();
		}
	}

	public static class BitmapFactory
	{
		/// <summary>Null when the data is not a decodable image.</summary>
		public sealed class Options : Java.Lang.Object
		{
			public int InSampleSize { get; set; } = 1;
			public bool InJustDecodeBounds { get; set; }
			public bool InMutable { get; set; }
			public bool InPurgeable { get; set; }
			public bool InInputShareable { get; set; }
			public Bitmap InBitmap { get; set; }
			public Bitmap.Config InPreferredConfig { get; set; }
			public int OutWidth { get; set; }
			public int OutHeight { get; set; }
			public string OutMimeType { get; set; }
		}

		/// <summary>Decodes with the options: bounds only, or subsampled by InSampleSize.</summary>
		public static Bitmap DecodeByteArray(byte[] data, int offset, int length, Options opts)
		{
			var bitmap = DecodeByteArray(data, offset, length);
			if (bitmap == null || opts == null)
				return bitmap;
			opts.OutWidth = bitmap.Width;
			opts.OutHeight = bitmap.Height;
			// Always JPEG here, even for PNG data, unlike Android, which reports the real type.
			opts.OutMimeType = "image/jpeg";
			if (opts.InJustDecodeBounds)
				return null;
			return opts.InSampleSize > 1 ? Bitmap.CreateScaledBitmap(bitmap, System.Math.Max(1, bitmap.Width / opts.InSampleSize), System.Math.Max(1, bitmap.Height / opts.InSampleSize), false) : bitmap;
		}

		public static Bitmap DecodeByteArray(byte[] data, int offset, int length)
		{
			try
			{
				var image = ImageResult.FromMemory(offset == 0 && length == data.Length ? data : data[offset..(offset + length)], StbImageSharp.ColorComponents.RedGreenBlueAlpha);
				return new Bitmap(image.Width, image.Height, image.Data);
			}
			catch (System.Exception)
			{
				return null;
			}
		}
	}
}
