/*
 * Holds the input for one FLV video tag: FlvStream.WritePacket writes each NAL unit behind a
 * 4-byte length, picks the frame type from IsKeyFrame and splits Timestamp across the tag's
 * timestamp bytes.
 */
using System.Collections.ObjectModel;

namespace Lantedor.Mobile.Interop.Video.FLV
{
    internal class FlvPacket
    {
        public FlvPacket(ReadOnlyCollection<byte[]> nalUnits, bool isKeyFrame, uint timestamp)
        {
            NalUnits = nalUnits;
            IsKeyFrame = isKeyFrame;
            Timestamp = timestamp;
        }

        public bool IsKeyFrame { get; private set; }
        public ReadOnlyCollection<byte[]> NalUnits { get; private set; }
        public uint Timestamp { get; private set; }
    }
}
