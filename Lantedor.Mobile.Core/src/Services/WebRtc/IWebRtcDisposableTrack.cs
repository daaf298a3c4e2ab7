/*
 * A media stream track whose underlying resources are released through Dispose.
 */
using System;
using Lantedor.Mobile.Core.WebRtc;

namespace Lantedor.Mobile.Core.Services.WebRtc
{
    public interface IWebRtcDisposableTrack : IDisposable
    {
        IMediaStreamTrack MediaStreamTrack { get; }
    }
}
