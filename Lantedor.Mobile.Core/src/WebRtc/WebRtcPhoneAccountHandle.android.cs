/*
 * Builds the Android telecom phone account handle that pairs the app's service component with the
 * fixed WebRTC phone line id; each read creates a new handle.
 */
namespace Lantedor.Mobile.Core.WebRtc
{
    public static class WebRtcPhoneAccountHandle
    {
        public const string PHONE_LINE_ID = "LantedorMobileCoreWebRtcPhoneLine";
        private const string ComponentName = "com.lantedor.platformmobile";

        public static Android.Telecom.PhoneAccountHandle Handle => new Android.Telecom.PhoneAccountHandle(new Android.Content.ComponentName(ComponentName, "Lantedor.SecurityCenterMobile.Services.Telecom.WebRtcTelecomService"), PHONE_LINE_ID);
    }
}
