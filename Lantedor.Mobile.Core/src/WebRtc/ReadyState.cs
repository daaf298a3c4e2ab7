/*
 * Whether a media track is still live or has ended.
 */
namespace Lantedor.Mobile.Core.WebRtc
{
    public enum ReadyState
    {
        Live,
        Ended
    }
}
