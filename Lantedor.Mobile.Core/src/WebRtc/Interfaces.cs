namespace Lantedor.Mobile.Core.WebRtc;

#region Event EventArgs

public record RtcError(
    string ErrorDetail,
    ulong ReceivedAlert,
    long SctpCauseCode,
    long SdpLineNumber,
    ulong SentAlert
);

public record RtcErrorEvent(RtcError Error);

public record RtcDtlsStateChangeEvent(
    DtlsTransportState State
);
#endregion

#region Certificates

/// <summary>
/// With no members, record equality treats any two Certificate instances as equal.
/// </summary>
public record Certificate
{
    // Certificates are native to WebRtc, so we don't want to expose them as MAUI code.
    // The certificate work is done natively instead of reproducing it in .NET
}

#endregion

#region RtcPeerConnection

public record RtcSctpTransport(
    int MaxChannels,
    int MaxMessageSize,
    RtcSctpTransportState State,
    IRtcDtlsTransport Transport
);
#endregion

#region RtcPeerConnection
public record ConnectionStateChangeEvent(ConnectionState ConnectionState);

#endregion

#region RtcDataChannel
/// <summary>
/// Typed as object so this assembly can carry the platform channel without referencing native
/// bindings.
/// </summary>
public record RtcDataChannel(object NativeRtcDataChannel);
public record RtcDataChannelEvent(RtcDataChannel Channel);
#endregion

#region RtcIceCandidate

/// <summary>
/// SdpMLineIndex is the zero-based index of the candidate's media section in the session
/// description.
/// </summary>
public record RtcIceCandidate(string Candidate, string SdpMid, int SdpMLineIndex);
public record RtcIceCandidateEvent(RtcIceCandidate Candidate);

#endregion
