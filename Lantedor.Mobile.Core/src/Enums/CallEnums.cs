namespace Lantedor.Mobile.Core.Enums;

public enum IncomingCallResponseCode
{
    /// <summary>
    /// Accepted is the zero value, so an unset response code reads as Accepted.
    /// </summary>
    Accepted,
    DeniedByUser,
}

public enum OutgoingCallResponseCode
{
    Accepted,
    Failed,
}

public enum NativeCallAction
{
    HangUp,
}

public enum NativeCallState
{
    Setup,
}

public enum TextErrorType
{
    None,
    InvalidCharacter,
    InvalidFirstCharacter,
}
