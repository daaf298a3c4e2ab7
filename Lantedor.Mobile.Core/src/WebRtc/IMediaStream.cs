/*
 * A media stream with an Id that holds tracks. Tracks can be added, removed or fetched by id, and
 * listed all together or as audio or video only.
 */
namespace Lantedor.Mobile.Core.WebRtc
{
    public interface IMediaStream
    {
        string Id { get; }
        void AddTrack(IMediaStreamTrack track);
        IMediaStreamTrack[] GetAudioTracks();
        IMediaStreamTrack GetTrackById(string id);
        IMediaStreamTrack[] GetTracks();
        IMediaStreamTrack[] GetVideoTracks();
        void RemoveTrack(IMediaStreamTrack track);
    }
}
