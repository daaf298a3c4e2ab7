#nullable enable

namespace Lantedor.Mobile.Core.WebRtc
{
    /// <summary>
    /// These values are matched as plain strings and ints. Changing one breaks any sender or
    /// receiver that still uses the old value.
    /// </summary>
    public class WebRtcConstants
    {
        /// <summary>
        /// Each key equals its constant name through nameof, so the keys line up with the
        /// AndroidWebRtcCallDetails property names.
        /// </summary>
        public sealed class CallDetailPropertyKeys
        {
            /// <summary>
            /// Contact's name.
            /// Stored as <see cref="string"/>
            /// </summary>
            public const string ContactName = nameof(ContactName);
            /// <summary>
            /// Directory's extension.
            /// Stored as <see cref="int"/>
            /// </summary>
            public const string Extension = nameof(Extension);

            /// <summary>
            /// Unique identifier for the call session.
            /// Stored as <see cref="System.Guid"/>
            /// </summary>
            public const string CallId = nameof(CallId);

            /// <summary>
            /// Indicates if the call is an incoming VoIP notification call.
            /// Stored as <see cref="bool"/>
            /// </summary>
            public const string IsVoIPPushNotificationCall = nameof(IsVoIPPushNotificationCall);

            /// <summary>
            /// Directory's id.
            /// Stored as <see cref="string"/>
            /// </summary>
            public const string DirectoryId = nameof(DirectoryId);

            /// <summary>
            /// VoIP Payload .
            /// Stored as <see cref="string"/>
            /// </summary>
            public const string VoipPayload = nameof(VoipPayload);

            /// <summary>
            /// Defines if the preferred audio output for the call is loudspeaker or earpiece. 
            /// </summary>
            public const string IsSpeakerphoneOn = nameof(IsSpeakerphoneOn);

            /// <summary>
            /// Indicates if the call has been answered.
            /// </summary>
            public const string IsCallAnswered = nameof(IsCallAnswered);
        }

        public sealed class WebRtcTelecomConnectionPropertyKeys
        {
            /// <summary>
            /// WebRTC telecom notification ID
            /// Stored as an <see cref="int"/>
            /// </summary>
            public const string SelectedCallAction = nameof(SelectedCallAction);
        }

        public sealed class Notification
        {
            /// <summary>
            /// The ids are distinct so that incoming, ongoing and push call notifications can be
            /// shown or cancelled independently. Posting with an id already in use replaces that
            /// notification.
            /// </summary>
            public const int INCOMING_CALL_NOTIFICATIONID = 8414;
            public const int ONGOING_CALL_NOTIFICATIONID = 8415;
            public const int PUSH_CALL_NOTIFICATIONID = 8416;

            /// <summary>
            /// After Android creates a channel, its importance and sound stay fixed. Changing
            /// either for an existing install needs a new channel id.
            /// </summary>
            public const string INCOMING_CALL_CHANNELID = "INCOMING_CALL_CHANNELID";
            public const string ONGOING_CALL_CHANNELID = "ONGOING_CALL_CHANNELID";
        }

        public sealed class TelecomService
        {
            public const string ServiceName = "Lantedor.SecurityCenterMobile.Services.Telecom.WebRtcTelecomService";
            public const string ForegroundServiceName = "Lantedor.SecurityCenterMobile.Services.Telecom.ForegroundCallLauncherService";

            /// <summary>
            /// Call actions.
            /// <see cref="Lantedor.Mobile.Core.CallEvents.UpdateWebRtCPhoneServiceCallAction"/> message channel
            /// </summary>
            public const string ENDCALL_CALL_ACTION = "ENDCALL_CALL_ACTION";
            public const string ESTABLISHED_CALL_ACTION = "ESTABLISHED_CALL_ACTION";
            public const string INCOMINGCALLANSWERED_CALL_ACTION = "INCOMINGCALLANSWERED_CALL_ACTION";
            public const string INCOMINGCALLREJECTED_CALL_ACTION = "INCOMINGCALLREJECTED_CALL_ACTION ";
            public const string RETURNTO_CALL_ACTION = "RETURNTO_CALL_ACTION";
            public const string HOLD_CALL_ACTION = "HOLD_CALL_ACTION";
            public const string RINGING_CALL_ACTION = "RINGING_CALL_ACTION";
            public const string DIALING_CALL_ACTION = "DIALING_CALL_ACTION";
            public const string UPDATE_AUDIO_ROUTE_ACTION = "UPDATE_AUDIO_ROUTE_ACTION";

            // Native user actions
            public const string PUSHCALL_ANSWERED_FROM_PAGE_CALL_ACTION = "PUSHCALL_ANSWERED_CALL_ACTION";
            public const string PUSHCALL_DECLINED_CALL_ACTION = "PUSHCALL_DECLINED_CALL_ACTION";

            public const string CALL_ACTION_CAUSE = "Lantedor.Mobile.Core.WebRtc.WebRtcConstants.CALL_ACTION_CAUSE";

            public const string REQUEST_CACHED_PUSHCALL_CALL_ACTION = "REQUEST_CACHED_PUSHCALL_CALL_ACTION";
            public sealed class InfoCode
            {
                /// <summary>
                /// UNKNOWN is zero, the default value of an int.
                /// </summary>
                public const int UNKNOWN = 0;
                public const int INVALID_CALLDATA = 1;
                public const int SYSTEM_DENY = 2;
            }
        }

        public sealed class NativeCallService
        {
            /// <summary>
            /// Call actions.
            /// </summary>
            public const string OUTGOINGCONNECTIONFAILED_CALL_ACTION = "OUTGOINGCONNECTIONFAILED_CALL_ACTION";
            public const string OUTGOINGCONNECTIONCREATED_CALL_ACTION = "OUTGOINGCONNECTIONCREATED_CALL_ACTION";
            public const string INCOMINGCONNECTIONFAILED_CALL_ACTION = "INCOMINGCONNECTIONFAILED_CALL_ACTION";
            public const string INCOMINGCONNECTIONCREATED_CALL_ACTION = "INCOMINGCONNECTIONCREATED_CALL_ACTION";
            public const string ANSWERCALL_ACTION = "COM.LANTEDOR.PLATFORMMOBILE.ACTION.ANSWERCALL";
            /// <summary>
            /// HOLD, RINGING and DIALING share their string values with the TelecomService
            /// constants. A receiver handling both sets cannot tell them apart by string alone.
            /// </summary>
            public const string HOLD_CALL_ACTION = "HOLD_CALL_ACTION";
            public const string UNHOLD_CALL_ACTION = "UNHOLD_CALL_ACTION";
            public const string RINGING_CALL_ACTION = "RINGING_CALL_ACTION";
            public const string DIALING_CALL_ACTION = "DIALING_CALL_ACTION";
            public const string REFRESH_SPEAKERSTATE_ACTION = "REFRESH_SPEAKERSTATE_ACTION";

            // Updates to the native call service
            public const string REPORT_PUSHCALL_DECLINED_COMPLETED = "REPORT_PUSHCALL_DECLINED_COMPLETED";
            public const string REPORT_CACHED_PUSHCALL_ACTION = "REPORT_CACHED_PUSHCALL_ACTION";

            // Notify WebRTC Telecom Service
            public const string CALL_HUNG_UP_ACTION = "CALL_HUNG_UP_ACTION";
            public const string SHOW_FULL_PAGE_INCOMING_CALL = "SHOW_FULL_PAGE_INCOMING_CALL";
        }

        public sealed class ExtraKeys
        {
            public const string TELECOMSERVICE_INFO = "TELECOMSERVICE_INFO";
        }

        public sealed class PushCallActionTypes
        {
            /// <summary>
            /// NoAction is zero, so a default-initialized int means no action.
            /// </summary>
            public const int NoAction = 0;
            public const int Answer = 1;
            public const int Decline = 2;
        }
    }
}
