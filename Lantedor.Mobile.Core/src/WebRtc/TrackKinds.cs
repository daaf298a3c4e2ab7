/*
 * String values for a track's Kind, one for video and one for audio.
 */
namespace Lantedor.Mobile.Core.WebRtc
{
    public static class TrackKinds
    {
        public const string Video = "video";
        public const string Audio = "audio";
    }
}
