/*
 * Names FLV video codec identifiers by explicit number, starting at 2 rather than 0.
 */
namespace Lantedor.Mobile.Interop.Video.FLV
{
    public enum FlvCodecId
    {
        H263 = 2,
        Screen = 3,
        Vp6 = 4,
        Vp6A = 5,
        Screen2 = 6,
        H264 = 7,
        RealH263 = 8,
        Mpeg4 = 9
    }
}
