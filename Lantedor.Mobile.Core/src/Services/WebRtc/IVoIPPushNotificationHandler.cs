using System;
using System.Threading.Tasks;
using Lantedor.Mobile.Core.Data;
using Lantedor.Mobile.Core.WebRtc;
using Lantedor.Mobile.Core.Enums;

namespace Lantedor.Mobile.Core.Services.WebRtc
{
    /// <summary>
    /// Handles an incoming VoIP call. Requesting the call returns a response code, and the handler
    /// tracks whether the call was answered. It can also answer or decline the call, or terminate
    /// the application.
    /// </summary>
    public interface IVoIPPushNotificationHandler
    {
        Task<IncomingCallResponseCode> RequestIncomingCallAsync(Guid callId, WebRtcCallDetails callDetails, bool isCallAnswered);

        void Initialize(bool isCallAnswered);

        void TerminateApplication();

        bool IsCallAnswered { get; }
        void AnswerCall();
        void DeclineCall();
    }
}
