/*
 * A DTLS transport over an ICE transport, exposing its state and remote certificates, with error
 * and state-change events.
 */
using System;

namespace Lantedor.Mobile.Core.WebRtc
{
    public interface IRtcDtlsTransport
    {
        RtcIceTransport IceTransport { get; }
        DtlsTransportState State { get; }
        Certificate[] GetRemoteCertificates();

        event EventHandler<RtcErrorEvent> OnError;

        event EventHandler<RtcDtlsStateChangeEvent> OnStateChange;
    }
}
