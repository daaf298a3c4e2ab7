using Lantedor.Mobile.Core.Data;
using Lantedor.Mobile.Core.Enums;

namespace Lantedor.Mobile.Core.Extensions;

/// <summary>
/// Extensions for <see cref="OutgoingCallResponseCode"/> and <see cref="IncomingCallResponseCode"/>.
/// </summary>
public static class CallResponseCodeExtension
{

    /// <summary>
    /// Creates a <see cref="CallRequestResponse{TCode}" /> from the code.
    /// </summary>
    /// <param name="code">The code.</param>
    /// <param name="message">The message.</param>
    /// <returns>An instance of <see cref="CallRequestResponse{TCode}" />.</returns>
    public static CallRequestResponse<OutgoingCallResponseCode> CreateResponse(this OutgoingCallResponseCode code, string message)
    {
        // There are separate overloads per code enum, and the receiver's type picks the generic
        // argument of the response.
        return new CallRequestResponse<OutgoingCallResponseCode>(code, message);
    }

    /// <summary>
    /// Creates a <see cref="CallRequestResponse{TCode}" /> from the code with no message.
    /// </summary>
    /// <param name="code">The code.</param>
    /// <returns>An instance of <see cref="CallRequestResponse{TCode}" />.</returns>
    public static CallRequestResponse<OutgoingCallResponseCode> EmptyResponse(this OutgoingCallResponseCode code)
    {
        // The message is string.Empty, never null, so consumers can use it without a null check.
        return code.CreateResponse(string.Empty);
    }



    /// <summary>
    /// Creates a <see cref="CallRequestResponse{TCode}" /> from the code.
    /// </summary>
    /// <param name="code">The code.</param>
    /// <param name="message">The message.</param>
    /// <returns>An instance of <see cref="CallRequestResponse{TCode}" />.</returns>
    public static CallRequestResponse<IncomingCallResponseCode> CreateResponse(this IncomingCallResponseCode code, string message)
    {
        // Mirrors the outgoing overload for IncomingCallResponseCode.
        return new CallRequestResponse<IncomingCallResponseCode>(code, message);
    }

    /// <summary>
    /// Creates a <see cref="CallRequestResponse{TCode}" /> from the code with no message.
    /// </summary>
    /// <param name="code">The code.</param>
    /// <returns>An instance of <see cref="CallRequestResponse{TCode}" />.</returns>
    public static CallRequestResponse<IncomingCallResponseCode> EmptyResponse(this IncomingCallResponseCode code)
    {
        // The message is string.Empty, never null.
        return code.CreateResponse(string.Empty);
    }
}
