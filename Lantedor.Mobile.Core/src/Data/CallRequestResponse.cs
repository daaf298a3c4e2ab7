namespace Lantedor.Mobile.Core.Data;

/// <summary>
/// The answer of the native call service to a call request: a code and a message for the user.
/// </summary>
public sealed record CallRequestResponse<TCode>(TCode Code, string Message);

/// <summary>
/// What the native call service reports about an active VoIP call.
/// </summary>
public sealed record VoipCallInfo(string CallerName, bool HasVideo);
