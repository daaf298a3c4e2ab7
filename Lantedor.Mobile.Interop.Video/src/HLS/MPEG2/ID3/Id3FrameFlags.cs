/*
 * Bit flags for ID3 frames held in a ushort: the high byte carries the preservation and read-only
 * bits, the low byte the format bits, and values combine with bitwise OR.
 */
using System;

namespace Lantedor.Mobile.Interop.Video.HLS.MPEG2.ID3
{
    [Flags]
    public enum Id3FrameFlags : ushort
    {
        None                    = 0,
        TagAlterPreservation    = 0x4000,
        FileAlterPreservation   = 0x2000,
        ReadOnly                = 0x1000,

        GroupingIdentity        = 0x0040,
        Compression             = 0x0008,
        Encryption              = 0x0004,
        Unsynchronisation       = 0x0002,
        DataLengthIndicator     = 0x0001,
    }

}
