/*
 * Extends the native call contract for Android. Call details from a push notification are
 * provided, answered or declined by call id. Speaker state can be requested and is reported back
 * through an event. Answer and decline are also available from the locked screen.
 */
using Android.Media;
using Lantedor.Mobile.Core.Enums;
using Lantedor.Mobile.Core.Services;
using Lantedor.Mobile.Core.WebRtc;
using System;
using System.Threading.Tasks;

namespace Lantedor.Mobile.Core.Platforms.Android.Services
{
    public interface IAndroidNativeCallService : INativeCallService
    {
        void ProvideIncomingVoIPPushNotificationDetails(Guid callId, WebRtcCallDetails webRtcCallDetails);

        void ReportPushNotificationCallAnswered(Guid callId);

        Task ReportPushNotificationCallDeclinedAsync(Guid callId);

        void RequestSpeakerUpdate(bool IsSpeakerphoneOn);

        Task<IncomingCallResponseCode> RequestPushCallActionUpdateAsync();

        WebRtcCallDetails GetCallDetails();

        void AnswerFromLockedScreen();

        void DeclineFromLockedScreen();


	event Action<bool>? SpeakerphoneStateChanged;
    }
}
