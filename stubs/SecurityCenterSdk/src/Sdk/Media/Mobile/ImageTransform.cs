// Stand-in for the Security Center SDK (Lantedor.Sdk.Media.Mobile.ImageTransform): resizes a picture
// for a mobile viewer and compresses it with the given encoder (JPEG).
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;

namespace Lantedor.Sdk.Media.Mobile
{
    public class ImageTransform
    {
        private readonly ImageCodecInfo m_encoder;
        private readonly EncoderParameters m_parameters;
        private readonly Size m_defaultSize;

        /// <param name="encoder">Encoder to compress with.</param>
        /// <param name="parameters">Its parameters (quality).</param>
        /// <param name="defaultSize">Size used when the caller gives none.</param>
        public ImageTransform(ImageCodecInfo encoder, EncoderParameters parameters, Size defaultSize)
        {
            m_encoder = encoder;
            m_parameters = parameters;
            m_defaultSize = defaultSize;
        }

        /// <summary>The picture fitted into the default size (aspect ratio kept), compressed.</summary>
        public MemoryStream ResizeAndCompress(Image image)
        {
            return ResizeAndCompress(m_defaultSize, image, true);
        }

        /// <summary>The picture fitted into the default size (aspect ratio kept or not), compressed.</summary>
        public MemoryStream ResizeAndCompress(Image image, bool maintainAspectRatio)
        {
            return ResizeAndCompress(m_defaultSize, image, maintainAspectRatio);
        }

        /// <summary>The picture fitted into <paramref name="size"/> (the default size when empty), compressed.</summary>
        public MemoryStream ResizeAndCompress(Size size, Image image, bool maintainAspectRatio)
        {
            if (image == null)
            {
                throw new ArgumentNullException("image");
            }
            if (size.IsEmpty || size.Width <= 0 || size.Height <= 0)
            {
                size = m_defaultSize;
            }
            int width = size.Width, height = size.Height;
            if (maintainAspectRatio)
            {
                double scale = Math.Min((double)size.Width / image.Width, (double)size.Height / image.Height);
                width = Math.Max(1, (int)Math.Round(image.Width * scale));
                height = Math.Max(1, (int)Math.Round(image.Height * scale));
            }
            var stream = new MemoryStream();
            using (var resized = new Bitmap(width, height, PixelFormat.Format24bppRgb))
            {
                using (var graphics = Graphics.FromImage(resized))
                {
                    graphics.InterpolationMode = InterpolationMode.Bilinear;
                    graphics.DrawImage(image, 0, 0, width, height);
                }
                if (m_encoder != null)
                {
                    resized.Save(stream, m_encoder, m_parameters);
                }
                else
                {
                    resized.Save(stream, ImageFormat.Jpeg);
                }
            }
            stream.Position = 0;
            return stream;
        }
    }
}
