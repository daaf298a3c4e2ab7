/*
 * Extends an encoded frame with its NAL units kept as separate byte arrays, the same shape
 * FlvPacket holds; payload, timestamp, key-frame flag, decoder parameters and hidden flag pass
 * unchanged to the base constructor.
 */
using System;
using System.Collections.ObjectModel;

namespace Lantedor.Mobile.Interop.Video
{
    public class FlvEncodedVideoFrameContent : EncodedVideoFrameContent
    {
        public FlvEncodedVideoFrameContent(byte[] data, DateTime dateTime, bool isKeyFrame,
            Tuple<byte[], byte[]> decoderParams, ReadOnlyCollection<byte[]> nalUnits, bool isHidden) : base(data, dateTime, isKeyFrame, decoderParams, isHidden)
        {
            NalUnits = nalUnits;
        }

        public ReadOnlyCollection<byte[]> NalUnits { get; private set; }
    }
}
