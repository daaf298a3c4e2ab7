/*
 * A media track with id, kind, enabled switch, ready state and native platform object.
 */
namespace Lantedor.Mobile.Core.WebRtc
{
    public interface IMediaStreamTrack
    {
        bool Enabled { get; set; }
        string Id { get; }
        string Kind { get; }
        ReadyState ReadyState { get; }
        object NativeMediaStreamTrack { get; }
    }
}
