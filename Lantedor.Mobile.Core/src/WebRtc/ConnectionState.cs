namespace Lantedor.Mobile.Core.WebRtc
{
    /// <summary>
    /// Describes the connection state of the WebRTC peer connection.
    /// </summary>
    public enum ConnectionState
    {
        /// <summary>
        /// Same members, in the same order, as WebRTC RTCPeerConnectionState.
        /// </summary>
        New,
        Connecting,
        Connected,
        Disconnected,
        Failed,
        Closed
    }
}
