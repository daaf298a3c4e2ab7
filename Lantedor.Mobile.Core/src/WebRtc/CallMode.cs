/*
 * Whether a call carries audio only or both audio and video.
 */
namespace Lantedor.Mobile.Core.WebRtc
{
    public enum CallMode
    {
        AudioOnly,
        AudioVideo,
    }
}
