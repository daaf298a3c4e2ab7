/*
 * Immutable record of one Android WebRTC call's details. IsExtensionValid accepts zero and any
 * positive extension and rejects negative ones.
 */
#nullable enable

using System;

namespace Lantedor.Mobile.Core.WebRtc
{
    public record AndroidWebRtcCallDetails(Guid CallId, string ContactName, int Extension, bool IsVoIPPushNotificationCall, string DirectoryId, string VoipPayload, bool IsSpeakerphoneOn, bool IsCallAnswered)
    {
        public bool IsExtensionValid()
        {
            return Extension >= 0;
        }
    }
}
