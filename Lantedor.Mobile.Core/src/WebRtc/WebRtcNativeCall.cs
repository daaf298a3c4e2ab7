/*
 * Holds a call ID, its call details and a mutable native state that starts at Setup.
 */
using Lantedor.Mobile.Core.Enums;

namespace Lantedor.Mobile.Core.WebRtc;

public class WebRtcNativeCall
{
    public Guid CallId { get; private set; }

    public NativeCallState State { get; set; }

    public WebRtcCallDetails WebRtcCallDetails { get; private set; }

    public WebRtcNativeCall(Guid callId, WebRtcCallDetails webRtcCallDetails)
    {
        State = NativeCallState.Setup;
        // Stored separately from webRtcCallDetails.CallId, and the two are not checked to match.
        CallId = callId;
        WebRtcCallDetails = webRtcCallDetails;
    }
}
