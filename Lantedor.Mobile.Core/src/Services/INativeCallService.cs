using Lantedor.Mobile.Core.Data;
using Lantedor.Mobile.Core.Enums;
using Lantedor.Mobile.Core.WebRtc;
using System;
using System.Threading.Tasks;

namespace Lantedor.Mobile.Core.Services
{
    /// <summary>
    /// Provides an abstraction layer for native interactions with the OS, such as displaying notifications of a pending call and managing those call notifications.
    /// </summary>
    public interface INativeCallService : IDisposable
    {
        /// <summary>
        /// Requests a new VoIP outgoing call with the specified call ID.
        /// </summary>
        /// <param name="callId"></param>
        /// <returns></returns>
        Task<CallRequestResponse<OutgoingCallResponseCode>> RequestOutgoingCallAsync(Guid callId, WebRtcCallDetails callDetails);

        /// <summary>
        /// Request a new VoIP incoming call with the specified call ID.
        /// </summary>
        /// <param name="callId"></param>
        /// <returns></returns>
        Task<CallRequestResponse<IncomingCallResponseCode>> RequestIncomingCallAsync(Guid callId, WebRtcCallDetails callDetails);

        /// <summary>
        /// Reports to the operating system quietly that a VoIP incoming call with the specified call ID will be launched.
        /// </summary>
        /// <param name="callId"></param>
        /// <returns></returns>
        Task<bool> ReserveIncomingCallIdentity(Guid callId, WebRtcCallDetails callDetails);

        /// <summary>
        /// Reports to the operating system that a VoIP incoming call with the specified call ID is currently ringing.
        /// </summary>
        /// <param name="callId"></param>
        void ReportCallRinging(Guid callId);

        /// <summary>
        /// Reports to the operating system that a VoIP outgoing call with the specified call ID is dialing.
        /// </summary>
        /// <param name="callId"></param>
        void ReportCallDialing(Guid callId);

        /// <summary>
        /// Reports to the operating system that a VoIP call with the specified call ID is now active.
        /// </summary>
        /// <param name="callId"></param>
        void ReportCallActive(Guid callId, VoipCallInfo? callinfo);

        /// <summary>
        /// Reports to the operating system that a VoIP call with the specified call ID is on hold.
        /// </summary>
        /// <param name="callId"></param>
        void ReportCallHeld(Guid callId);

        /// <summary>
        /// Reports to the operating system that a VoIP call with the specified call ID has ended.
        /// </summary>
        /// <param name="callId"></param>
        void ReportCallEnded(Guid callId);

        /// <summary>
        /// Raised when there is a call action has been performed.
        /// </summary>
        event Action<Guid, NativeCallAction>? CallActionReceived;
    }
}
