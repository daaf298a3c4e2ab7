/*
 * Internal elementary stream codec list with implicit values from 0 upward; InvalidCodec is last,
 * at 10.
 */
namespace Lantedor.Mobile.Interop.Video.HLS.MPEG2
{
    enum Codec
    {
        H264,
        MPGA,
        MPGV,
        MP4A,
        MP4V,
        SUBT,
        TELETEXT,
        DIRAC,
        DVBS,
        ID3,
        InvalidCodec,
    }
}
