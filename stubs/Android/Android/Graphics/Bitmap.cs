// Stand-in for android.graphics.Bitmap / BitmapFactory (Mono.Android binding): images are decoded to RGBA pixels
// (StbImageSharp) and encoded again as JPEG or PNG (StbImageWriteSharp). Nothing is drawn on screen.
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
