/*
 * Moves WebRtc call details between the shared WebRtcCallDetails model, the Android-specific
 * AndroidWebRtcCallDetails record and an Android Bundle, and builds the caller label shown to the
 * user. ToBundle and ToAndroidWebRtcConnectionData form a round trip, so they must use the same
 * key strings and value types. GetDisplayName picks a localized label depending on which of the
 * contact name and extension are usable.
 */
using Lantedor.Mobile.Core.WebRtc;
using System;
using Bundle = Android.OS.Bundle;
using AResources = Lantedor.Resources.ResourcesProvider;

namespace Lantedor.Mobile.Core.Extensions
{
    /// <summary>
    /// Extensions methods for WebRtc Call 
    /// </summary>
    public static class AndroidWebRtcCallDetailsExtensions
    {
        /// <summary>
        /// Convert WebRtcCallDeails into ToAndroidWebRtcCallDetails for Android Pusher
        /// </summary>
        /// <param name="details"></param>
        /// <param name="isVoIPPushNotificationCall"></param>
        /// <param name="directoryId"></param>
        /// <param name="voipPayload"></param>
        /// <param name="isCallAnswered"></param>
        /// <returns></returns>
        public static AndroidWebRtcCallDetails ToAndroidWebRtcCallDetails(this WebRtcCallDetails details, bool isVoIPPushNotificationCall, string directoryId, string voipPayload, bool isCallAnswered) =>
            new(details.CallId, details.ContactName, details.Extension, isVoIPPushNotificationCall, directoryId, voipPayload, details.IsSpeakerphoneOn, isCallAnswered);

        /// <summary>
        /// Map CallDetails to the Android Bundle used by Android Pusher
        /// </summary>
        /// <param name="callDetail"></param>
        /// <returns></returns>
        public static Bundle ToBundle(this AndroidWebRtcCallDetails callDetail)
        {
            // Each key written here must match the key read back below; renaming or retyping one
            // side makes the read return its default instead of the value.
            Bundle bundle = new Bundle();
            // The Guid is stored as text because Bundle has no Guid slot, and it is parsed back on
            // the reading side.
            bundle.PutString("CallId", callDetail.CallId.ToString());
            bundle.PutString("ContactName", callDetail.ContactName);
            bundle.PutInt("Extension", callDetail.Extension);
            bundle.PutBoolean("IsVoIPPushNotificationCall", callDetail.IsVoIPPushNotificationCall);
            bundle.PutString("DirectoryId", callDetail.DirectoryId);
            bundle.PutString("VoipPayload", callDetail.VoipPayload);
            bundle.PutBoolean("IsSpeakerphoneOn", callDetail.IsSpeakerphoneOn);
            bundle.PutBoolean("IsCallAnswered", callDetail.IsCallAnswered);
            return bundle;
        }

        /// <summary>
        /// Parse Android Bundle from Android Pusher into ToAndroidWebRtcCallDetails
        /// </summary>
        /// <param name="bundle"></param>
        /// <returns></returns>
        public static AndroidWebRtcCallDetails ToAndroidWebRtcConnectionData(this Bundle bundle)
        {
            string contactName = bundle.GetString("ContactName");
            // A missing Extension key yields -1 rather than 0.
            int extension = bundle.GetInt("Extension", -1);
            // A missing or malformed CallId leaves callGuid as Guid.Empty, and the TryParse result
            // is discarded, so a bad id never throws here.
            _ = Guid.TryParse(bundle.GetString("CallId"), out Guid callGuid);
            // Android's GetBoolean returns false when the key is absent, so missing flags read as
            // false.
            bool isVoIPPushNotificationCall = bundle.GetBoolean("IsVoIPPushNotificationCall");
            string directoryId = bundle.GetString("DirectoryId");
            string voipPayload = bundle.GetString("VoipPayload");
            bool isSpeakerphoneOn = bundle.GetBoolean("IsSpeakerphoneOn");
            bool isCallAnswered = bundle.GetBoolean("IsCallAnswered");
            return new AndroidWebRtcCallDetails(callGuid, contactName, extension, isVoIPPushNotificationCall, directoryId, voipPayload, isSpeakerphoneOn, isCallAnswered);
        }

        /// <summary>
        /// Returns the DisplayName based on the Contact Name or Extension
        /// </summary>
        /// <param name="callDetail"></param>
        /// <returns></returns>
        public static string GetDisplayName(this AndroidWebRtcCallDetails callDetail)
        {
            string name = callDetail.ContactName;
            int extension = callDetail.Extension;

            // The cases are checked in order: no usable name or extension gives the unknown label;
            // no name formats the extension alone; an invalid extension formats the name alone;
            // otherwise both are used. A name of "   " counts as missing.
            if (string.IsNullOrWhiteSpace(name) && !callDetail.IsExtensionValid())
            {
                return AResources.GetString("STR_UNKNOWN");
            }
            else if (string.IsNullOrWhiteSpace(name))
            {
                return string.Format(AResources.GetString("STE_LABEL_FROM"), extension);
            }
            else if (!callDetail.IsExtensionValid())
            {
                return string.Format(AResources.GetString("STE_LABEL_FROM"), name);
            }

            // The name is passed as the first format argument and the extension as the second.
            return string.Format(AResources.GetString("STE_LABEL_FROM_CONTACT_EXTENSION"), name, extension);
        }
    }
}
