/*
 * Wraps a native media stream behind IMediaStream. Adding and removing tracks unwrap the caller's
 * track to its native object and branch on whether it is an audio or a video track. The track
 * getters build fresh MediaStreamTrackImpl wrappers on every call instead of caching them, and
 * GetTracks and GetTrackById are built on those getters.
 */
using System.Linq;
using Lantedor.Mobile.Maui.WebRTC;
using B = Lantedor.Mobile.Maui.WebRTC.Android;
using A = Lantedor.Mobile.Maui.WebRTC.Android;


namespace Lantedor.Mobile.Core.WebRtc;

public record MediaStreamImpl(B.MediaStream Stream) : IMediaStream
{
    public string Id => Stream.Id;

    public void AddTrack(IMediaStreamTrack track)
    {
        // Only native audio or video tracks are accepted; any other native object, including null,
        // ends in the ArgumentException below.
        switch (track.NativeMediaStreamTrack)
        {
            case A.AudioTrack audioTrack:
                Stream.AddTrack(audioTrack);
                break;
            case A.VideoTrack videoTrack:
                Stream.AddTrack(videoTrack);
                break;
            default:
                throw new ArgumentException("Invalid MediaStreamTrack", nameof(track));
        }
    }

    public IMediaStreamTrack[] GetAudioTracks()
    {
        // Each call wraps the stream's current audio tracks anew, so later changes to the stream
        // show up on the next call.
        return Stream.AudioTracks.Cast<A.AudioTrack>().Select(track => new MediaStreamTrackImpl(track)).ToArray();
    }

    public IMediaStreamTrack GetTrackById(string id)
    {
        // Audio tracks are searched before video tracks, and null is returned when no id matches.
        return GetTracks().FirstOrDefault(track => track.Id == id);
    }

    public IMediaStreamTrack[] GetTracks()
    {
        return GetAudioTracks().Concat(GetVideoTracks()).ToArray();
    }

    public IMediaStreamTrack[] GetVideoTracks()
    {
        return Stream.VideoTracks.Cast<A.VideoTrack>().Select(track => new MediaStreamTrackImpl(track)).ToArray();
    }

    public void RemoveTrack(IMediaStreamTrack track)
    {
        // Uses the same audio/video dispatch as AddTrack, so the same inputs are rejected.
        switch (track.NativeMediaStreamTrack)
        {
            case A.AudioTrack audioTrack:
                Stream.RemoveTrack(audioTrack);
                break;
            case A.VideoTrack videoTrack:
                Stream.RemoveTrack(videoTrack);
                break;
            default:
                throw new ArgumentException("Invalid MediaStreamTrack", nameof(track));
        }
    }
}
