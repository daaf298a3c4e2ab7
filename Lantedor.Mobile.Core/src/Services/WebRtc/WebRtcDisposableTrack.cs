/*
 * Pairs a media stream track with a callback supplied by the caller, which runs on each Dispose
 * call.
 */
using System;
using Lantedor.Mobile.Core.WebRtc;

namespace Lantedor.Mobile.Core.Services.WebRtc;

public class WebRtcDisposableTrack : IWebRtcDisposableTrack
{
    public IMediaStreamTrack MediaStreamTrack { get; }

    private readonly Action _onDispose;

    public void Dispose()
    {
        _onDispose();
    }

    public WebRtcDisposableTrack(IMediaStreamTrack track, Action onDispose)
    {
        MediaStreamTrack = track;
        _onDispose = onDispose;
    }
}
