using System;

namespace Lantedor.Mobile.Interop.Video.FLV
{
    /// <summary>
    /// See Flash Video Specification for more details 
    /// </summary>
    internal class FlvHeader
    {
        /// <summary>
        /// Flags available in header that gives an indication of which streams are present in the FLV file
        /// </summary>
        public const byte Flags = 0x1;                 // Signals existence of video tags
        /// <summary>
        /// The three ASCII bytes "FLV" start every file; WriteHeader writes exactly these 3 bytes.
        /// </summary>
        static public readonly byte[] Signature = { 0x46, 0x4C, 0x56 };   // FLV
        /// <summary>
        /// The header is 9 bytes long: 3 signature bytes, version, flags and this 4-byte offset.
        /// </summary>
        public const uint Offset = 0x09;
        /// <summary>
        /// The first PreviousTagSize after the header is always 0, because no tag comes before it.
        /// </summary>
        public const uint PreviousTagSize = 0x00000000;
        public const byte Version = 0x01;              // FLV version

        /// <summary>
        /// Width, height and frame rate go into onMetaData as AMF doubles. DecoderParams must hold
        /// the SPS and PPS, and the SPS needs at least 4 bytes.
        /// </summary>
        public FlvHeader(double width, double height, double frameRate, Tuple<byte[], byte[]> decoderParams)
        {
            Width = width;
            Height = height;
            FrameRate = frameRate;
            DecoderParams = decoderParams;
        }

        /// <summary>
        /// The decoder parameters
        /// </summary>
        public Tuple<byte[], byte[]> DecoderParams { get; private set; }

        /// <summary>
        /// Frame Rate of the Video stream
        /// </summary>
        public double FrameRate { get; private set; }

        /// <summary>
        /// Height of the Video stream
        /// </summary>
        public double Height { get; private set; }

        /// <summary>
        /// Width of the Video stream
        /// </summary>
        public double Width { get; private set; }
    }
}
