using System;
using System.Globalization;
using Lantedor.Mobile.Common.Ccr;
using Lantedor.Sdk;

namespace Lantedor.Mobile.Common.Messages
{
    /// <summary>Finds the session info of a mobile session id (video streaming requests).</summary>
    [Serializable]
    public class GetMobileSessionInfoByIdAction : ActionMessage<SessionInfo, MobileStoreException>
    {
        public GetMobileSessionInfoByIdAction(string sessionId, string endpointCallerId)
        {
            SessionId = sessionId;
            EndpointCallerId = endpointCallerId;
        }

        public string SessionId { get; private set; }
        public string EndpointCallerId { get; private set; }
    }

    /// <summary>Finds the session info of a web client session id (web video streaming requests).</summary>
    [Serializable]
    public class GetWebSessionInfoByIdAction : ActionMessage<SessionInfo, MobileStoreException>
    {
        public GetWebSessionInfoByIdAction(string sessionId, string endpointCallerId)
        {
            SessionId = sessionId;
            EndpointCallerId = endpointCallerId;
        }

        public string SessionId { get; private set; }
        public string EndpointCallerId { get; private set; }
    }

    /// <summary>A mobile session still streams video: it must not expire.</summary>
    [Serializable]
    public class KeepMobileSessionAliveNotification
    {
        public KeepMobileSessionAliveNotification(string sessionId)
        {
            SessionId = sessionId;
        }

        public string SessionId { get; private set; }
    }

    /// <summary>A web client session still streams video: it must not expire.</summary>
    [Serializable]
    public class KeepWebSessionAliveNotification
    {
        public KeepWebSessionAliveNotification(string sessionId)
        {
            SessionId = sessionId;
        }

        public string SessionId { get; private set; }
    }

    /// <summary>
    /// Checks that a user holds a privilege on an entity. The result is null when the privilege is
    /// granted, else the exception to report (its message from <see cref="LanguageResourceId"/>).
    /// </summary>
    [Serializable]
    public class ValidatePrivilegeCommand : CommandMessage<SecurityCenterException>
    {
        public ValidatePrivilegeCommand(Guid userId, Guid entityId, SdkPrivilege privilege, int languageResourceId)
            : this(userId, entityId, privilege, languageResourceId, null)
        {
        }

        public ValidatePrivilegeCommand(Guid userId, Guid entityId, SdkPrivilege privilege, int languageResourceId, object[] languageResourceParameters)
        {
            UserId = userId;
            EntityId = entityId;
            Privilege = privilege;
            LanguageResourceId = languageResourceId;
            LanguageResourceParameters = languageResourceParameters ?? new object[0];
        }

        public Guid UserId { get; private set; }
        public Guid EntityId { get; private set; }
        public SdkPrivilege Privilege { get; private set; }
        public int LanguageResourceId { get; private set; }
        public object[] LanguageResourceParameters { get; private set; }
    }

    /// <summary>Activities written to the activity trail.</summary>
    public enum ActivityType
    {
        LiveVideo,
        Playback,
        PtzUsed,
        ExportVideo,
        CameraConnection,
        AudioConnection
    }

    /// <summary>Security Center events that may go to the activity trail.</summary>
    public enum SecurityCenterEventType
    {
        PtzActivated,
        PtzStopped,
        PtzZoomStarted,
        PtzZoomStopped
    }

    /// <summary>
    /// Asks whether an activity is written to the activity trail. The result is the culture to
    /// write its description in, or null when the activity is not audited.
    /// </summary>
    [Serializable]
    public class ValidateActivityAndGetCultureCommand : CommandMessage<CultureInfo>
    {
        public ValidateActivityAndGetCultureCommand(ActivityType activityType)
        {
            ActivityType = activityType;
        }

        public ActivityType ActivityType { get; private set; }
    }

    /// <summary>Same as <see cref="ValidateActivityAndGetCultureCommand"/> for a Security Center event.</summary>
    [Serializable]
    public class ValidateEventAndGetCultureCommand : CommandMessage<CultureInfo>
    {
        public ValidateEventAndGetCultureCommand(SecurityCenterEventType eventType)
        {
            EventType = eventType;
        }

        public SecurityCenterEventType EventType { get; private set; }
    }

    /// <summary>One line of the activity trail: what happened, its description and the entity.</summary>
    [Serializable]
    public abstract class ActivityTrailInfo
    {
        protected ActivityTrailInfo(ActivityType activityType, string description, Guid entityId)
        {
            ActivityType = activityType;
            Description = description;
            EntityId = entityId;
            Timestamp = DateTime.UtcNow;
        }

        protected ActivityTrailInfo(SecurityCenterEventType eventType, string description, Guid entityId)
        {
            EventType = eventType;
            Description = description;
            EntityId = entityId;
            Timestamp = DateTime.UtcNow;
        }

        /// <summary>The activity, or null for a Security Center event.</summary>
        public ActivityType? ActivityType { get; private set; }
        /// <summary>The Security Center event, or null for an activity.</summary>
        public SecurityCenterEventType? EventType { get; private set; }
        public string Description { get; private set; }
        public Guid EntityId { get; private set; }
        public DateTime Timestamp { get; set; }
    }

    /// <summary>An activity of a mobile device user.</summary>
    [Serializable]
    public class MobileDeviceActivityTrailInfo : ActivityTrailInfo
    {
        public MobileDeviceActivityTrailInfo(ActivityType activityType, string description, Guid entityId) : base(activityType, description, entityId) { }
        public MobileDeviceActivityTrailInfo(SecurityCenterEventType eventType, string description, Guid entityId) : base(eventType, description, entityId) { }
    }

    /// <summary>An activity of a web client user.</summary>
    [Serializable]
    public class WebClientActivityTrailInfo : ActivityTrailInfo
    {
        public WebClientActivityTrailInfo(ActivityType activityType, string description, Guid entityId) : base(activityType, description, entityId) { }
        public WebClientActivityTrailInfo(SecurityCenterEventType eventType, string description, Guid entityId) : base(eventType, description, entityId) { }
    }

    /// <summary>An event raised without a user (e.g. a PTZ stopping by itself).</summary>
    [Serializable]
    public class OwnerlessActivityTrailInfo : ActivityTrailInfo
    {
        public OwnerlessActivityTrailInfo(SecurityCenterEventType eventType, string description, Guid entityId) : base(eventType, description, entityId) { }
    }

    /// <summary>Writes an activity of a session (empty for none) to the activity trail.</summary>
    [Serializable]
    public class ActivityTrailNotification
    {
        public ActivityTrailNotification(string sessionId, ActivityTrailInfo info)
        {
            SessionId = sessionId;
            Info = info;
        }

        public string SessionId { get; private set; }
        public ActivityTrailInfo Info { get; private set; }
    }
}
