/*
 * Exposes a read-only Android WebRTC PeerConnectionFactory.
 */
using Lantedor.Mobile.Maui.WebRTC.Android;

namespace Lantedor.Mobile.Core.Services;

public interface IAndroidPeerConnectionFactoryProvider
{
    PeerConnectionFactory PeerConnectionFactory { get;  }
}
