/*
 * Lifecycle states of a DTLS transport, read through IRtcDtlsTransport.State.
 */
namespace Lantedor.Mobile.Core.WebRtc
{
    public enum DtlsTransportState
    {
        New,
        Connecting,
        Connected,
        Closed,
        Failed,
    }
}
