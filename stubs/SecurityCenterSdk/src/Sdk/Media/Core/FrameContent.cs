// Stand-in for the Security Center SDK (Lantedor.Sdk.Media.Core): the frames a video source filter
// hands out: a decoded picture (bitmap) or an encoded H.264 access unit.
using System;
using System.Drawing;

namespace Lantedor.Sdk.Media.Core
{
    /// <summary>A decoded frame; GetBitmap hands its picture over, Dispose frees it when not handed over.</summary>
    public sealed class DecodedFrameContent : IDisposable
    {
        private Bitmap m_bitmap;

        internal DecodedFrameContent(Bitmap bitmap)
        {
            m_bitmap = bitmap;
            DataSize = bitmap.Width * bitmap.Height * 3;
        }

        /// <summary>Bytes of the picture (24-bit RGB).</summary>
        public int DataSize { get; private set; }

        public bool IsDisposed { get; private set; }

        public RgbDecodedFrame GetBitmap()
        {
            if (IsDisposed || m_bitmap == null)
            {
                throw new ObjectDisposedException("DecodedFrameContent");
            }
            var frame = new RgbDecodedFrame(m_bitmap);
            m_bitmap = null;
            return frame;
        }

        public void Dispose()
        {
            if (m_bitmap != null)
            {
                m_bitmap.Dispose();
                m_bitmap = null;
            }
            IsDisposed = true;
        }
    }

    /// <summary>An encoded frame: one H.264 access unit in Annex B form (start codes).</summary>
    public sealed class EncodedFrameContent : IDisposable
    {
        internal EncodedFrameContent(byte[] data, byte[] decoderParameters)
        {
            Data = data;
            DataSize = data.Length;
            DecoderParameters = decoderParameters;
        }

        public byte[] Data { get; private set; }

        public int DataSize { get; private set; }

        /// <summary>The sequence and picture parameter sets, each after a start code.</summary>
        public byte[] DecoderParameters { get; private set; }

        public bool IsDisposed { get; private set; }

        public void Dispose()
        {
            IsDisposed = true;
        }
    }
}

namespace Lantedor.Sdk.Media
{
    /// <summary>A decoded picture; Dispose frees the bitmap.</summary>
    public sealed class RgbDecodedFrame : IDisposable
    {
        internal RgbDecodedFrame(Bitmap bitmap)
        {
            Bitmap = bitmap;
        }

        public Bitmap Bitmap { get; private set; }

        public void Dispose()
        {
            if (Bitmap != null)
            {
                Bitmap.Dispose();
                Bitmap = null;
            }
        }
    }
}
