using System;
using System.Collections.Generic;
using System.Globalization;
using Lantedor.Mobile.Common.Security;

namespace Lantedor.Mobile.Common.Messages
{
    /// <summary>The privileges of a user that the mobile server checks.</summary>
    [Serializable]
    public class UserPermissions
    {
        public UserPermissions(byte securityLevel)
        {
            SecurityLevel = securityLevel;
        }

        /// <summary>1 is the highest level.</summary>
        public byte SecurityLevel { get; private set; }
    }

    /// <summary>A Security Center user authenticated by the mobile server.</summary>
    [Serializable]
    public class SessionUser
    {
        public SessionUser(Guid id, string name, UserPermissions permissions)
        {
            Id = id;
            Name = name;
            Permissions = permissions;
        }

        public Guid Id { get; private set; }
        public string Name { get; private set; }
        public UserPermissions Permissions { get; private set; }
    }

    /// <summary>A logged-on mobile client.</summary>
    [Serializable]
    public class Session
    {
        public Session(string id, SessionUser user, string endpointCallerId, DeviceInfo deviceInfo, DateTime expiresUtc)
        {
            Id = id;
            User = user;
            EndpointCallerId = endpointCallerId;
            DeviceInfo = deviceInfo;
            ExpiresUtc = expiresUtc;
        }

        public string Id { get; private set; }
        public SessionUser User { get; private set; }
        public string EndpointCallerId { get; private set; }
        /// <summary>
        /// DeviceInfo and ExpiresUtc can be set, so an existing session can be updated or extended.
        /// Id, User and EndpointCallerId stay as created.
        /// </summary>
        public DeviceInfo DeviceInfo { get; set; }
        /// <summary>
        /// The expiry is in UTC; compare it with DateTime.UtcNow, not local time.
        /// </summary>
        public DateTime ExpiresUtc { get; set; }
    }

    /// <summary>What a streaming or web request needs to know of a session.</summary>
    [Serializable]
    public class SessionInfo
    {
        public SessionInfo(string userName, string id, Guid userId, byte securityLevel)
        {
            UserName = userName;
            Id = id;
            UserId = userId;
            SecurityLevel = securityLevel;
        }

        public string UserName { get; private set; }
        public string Id { get; private set; }
        public Guid UserId { get; private set; }
        public byte SecurityLevel { get; private set; }
    }

    /// <summary>Finds the session of a SessionId header.</summary>
    [Serializable]
    public class GetMobileSessionByIdAction : ActionMessage<Session, MobileStoreException>
    {
        public GetMobileSessionByIdAction(string sessionId, string endpointCallerId)
        {
            SessionId = sessionId;
            EndpointCallerId = endpointCallerId;
        }

        public string SessionId { get; private set; }
        public string EndpointCallerId { get; private set; }
    }

    /// <summary>Finds (or opens, after checking the password) the session of a user sending Basic credentials.</summary>
    [Serializable]
    public class GetMobileSessionByUserAction : ActionMessage<Session, MobileStoreException>
    {
        public GetMobileSessionByUserAction(string userName, PasswordString password, string endpointCallerId)
        {
            UserName = userName;
            Password = password;
            EndpointCallerId = endpointCallerId;
        }

        public string UserName { get; private set; }
        public PasswordString Password { get; private set; }
        public string EndpointCallerId { get; private set; }

        protected override string ToLogString()
        {
            // The log text leaves the password out.
            return string.Format(CultureInfo.InvariantCulture, "GetMobileSessionByUserAction UserName={0} EndpointCallerId={1}", UserName, EndpointCallerId);
        }
    }

    /// <summary>Ends a session (logout).</summary>
    [Serializable]
    public class RemoveMobileSessionNotification
    {
        public RemoveMobileSessionNotification(string sessionId, string endpointCallerId)
        {
            SessionId = sessionId;
            EndpointCallerId = endpointCallerId;
        }

        public string SessionId { get; private set; }
        public string EndpointCallerId { get; private set; }
    }

    [Serializable]
    public class GetAllMobileSessionsAction : ActionMessage<IEnumerable<Session>, MobileStoreException>
    {
    }

    [Serializable]
    public class MobileSessionsSummary
    {
        public MobileSessionsSummary(int count)
        {
            Count = count;
        }

        public int Count { get; private set; }
    }

    [Serializable]
    public class GetMobileSessionsSummaryAction : ActionMessage<MobileSessionsSummary, MobileStoreException>
    {
    }

    /// <summary>Keeps a streaming session from timing out (the client is still there).</summary>
    [Serializable]
    public class ResetStreamTimeoutNotification
    {
        public ResetStreamTimeoutNotification(string sessionId, Guid instanceId)
        {
            SessionId = sessionId;
            InstanceId = instanceId;
        }

        public string SessionId { get; private set; }
        public Guid InstanceId { get; private set; }
    }
}

namespace Lantedor.Mobile.Common.Sessions
{
    using Lantedor.Mobile.Common.Messages;

    /// <summary>Opens a session for an authenticated user (counted against the licence).</summary>
    [Serializable]
    public class NewMobileSessionAction : ActionMessage<Session, MobileStoreException>
    {
        public NewMobileSessionAction(SessionUser user, string endpointCallerId, DeviceInfo deviceInfo)
        {
            User = user;
            EndpointCallerId = endpointCallerId;
            DeviceInfo = deviceInfo;
        }

        public SessionUser User { get; private set; }
        public string EndpointCallerId { get; private set; }
        public DeviceInfo DeviceInfo { get; private set; }
    }

    /// <summary>Checks a user's name and password against Security Center.</summary>
    [Serializable]
    public class GetAuthenticatedUserAction : ActionMessage<SessionUser, SecurityCenterException>
    {
        public GetAuthenticatedUserAction(string name, PasswordString password, bool alarmNotificationsRequired, SecurityCenterApplicationType applicationType)
        {
            Name = name;
            Password = password;
            AlarmNotificationsRequired = alarmNotificationsRequired;
            ApplicationType = applicationType;
        }

        public string Name { get; private set; }
        public PasswordString Password { get; private set; }
        public bool AlarmNotificationsRequired { get; private set; }
        public SecurityCenterApplicationType ApplicationType { get; private set; }

        protected override string ToLogString()
        {
            // Only the name is logged, never the password.
            return "GetAuthenticatedUserAction Name=" + Name;
        }
    }
}

namespace Lantedor.Mobile.Common.Security
{
    /// <summary>The kind of client logging on to Security Center.</summary>
    public enum SecurityCenterApplicationType
    {
        Mobile,
        WebClient
    }
}
