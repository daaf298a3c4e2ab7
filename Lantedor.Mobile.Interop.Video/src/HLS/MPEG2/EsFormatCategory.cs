/*
 * Internal elementary stream category; Unknown is member zero, so it is the default value.
 */
namespace Lantedor.Mobile.Interop.Video.HLS.MPEG2
{
    enum EsFormatCategory
    {
        Unknown,
        Video,
        Audio,
        Spu,
        Nav,
    }
}
