namespace Lantedor.Mobile.Core.WebRtc;

/// <summary>
/// Username and Credential default to null for a server that needs no authentication.
/// </summary>
public record RtcIceServer(string[] Urls, string? Username = null, string? Credential = null);

public record RtcConfiguration(RtcIceServer[] IceServers);

/// <summary>
/// IceRestart is off by default; when set, the offer asks for new ICE credentials.
/// </summary>
public record RtcOfferOptions(bool IceRestart = false);

public record RtcRtpCodecCapability(string MimeType, int ClockRate, int? Channels = null);

public record IceConnectionStateChangeEvent(IceConnectionState IceConnectionState);

public record IceGatheringStateChangeEvent(IceGatheringState IceGatheringState);

public record MediaStreamEvent(IMediaStream MediaStream);
