/*
 * Holds one encoded video frame: payload and timestamp go to VideoFrameContent with validation
 * always requested, so the timestamp must be UTC or DateTime.MinValue, while key-frame status,
 * decoder parameters and a settable hidden flag stay here.
 */
using System;

namespace Lantedor.Mobile.Interop.Video
{
    public class EncodedVideoFrameContent : VideoFrameContent
    {
        public EncodedVideoFrameContent(byte[] data, DateTime dateTime, bool isKeyFrame, Tuple<byte[], byte[]> decoderParams, bool isHidden)
            : base(data, dateTime, true)
        {
            IsKeyFrame = isKeyFrame;
            DecoderParams = decoderParams;
            IsHidden = isHidden;
        }

        public Tuple<byte[], byte[]> DecoderParams { get; private set; }
        public bool IsHidden { get; set; }
        public bool IsKeyFrame { get; private set; }
    }
}
