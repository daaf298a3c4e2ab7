/*
 * Asynchronously creates a WebRTC peer connection configured by an RtcConfiguration value.
 */
using System.Threading.Tasks;
using Lantedor.Mobile.Core.WebRtc;

namespace Lantedor.Mobile.Core.Services.WebRtc
{
    public interface IWebRtcPeerConnectionFactoryService
    {
        Task<IWebRtcPeerConnection> CreatePeerConnectionAsync(RtcConfiguration rtcConfiguration);
    }
}
