using System;
using System.Collections.Generic;
using System.Linq;
using Lantedor.Mobile.Common;
using Lantedor.Mobile.Common.Ccr;
using Lantedor.Mobile.Common.Configuration;
using Lantedor.Mobile.Common.Messages;
using Lantedor.Mobile.Common.Security;
using Lantedor.Mobile.Common.Sessions;
using Lantedor.Mobile.Diagnostics;
using Lantedor.Mobile.Net;

// The tests open their sessions behind the licence check (SessionStoreWorkflow.OpenLicensed).
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Lantedor.Server.Tests")]
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Lantedor.Server.Harness")]

namespace Lantedor.Mobile.Server
{
    /// <summary>
    /// The sessions of the mobile clients: opened at logon (or on the first request with Basic credentials), found
    /// by id, ended at logout, when the device is banned or deleted, or after the session timeout without requests.
    /// </summary>
    public sealed class SessionStoreWorkflow : WorkflowBase
    {
        private const int SessionNotFoundResource = 1707;
        /// <summary>
        /// Session ids are matched exactly, character by character.
        /// </summary>
        private readonly Dictionary<string, Session> m_sessions = new Dictionary<string, Session>(StringComparer.Ordinal);
        private readonly MessagePort<GetMobileSessionByIdAction> m_byIdPort = new MessagePort<GetMobileSessionByIdAction>();
        private readonly MessagePort<GetMobileSessionByUserAction> m_byUserPort = new MessagePort<GetMobileSessionByUserAction>();
        private readonly MessagePort<NewMobileSessionAction> m_newPort = new MessagePort<NewMobileSessionAction>();
        private readonly MessagePort<RemoveMobileSessionNotification> m_removePort = new MessagePort<RemoveMobileSessionNotification>();
        private readonly MessagePort<GetAllMobileSessionsAction> m_allPort = new MessagePort<GetAllMobileSessionsAction>();
        private readonly MessagePort<GetMobileSessionsSummaryAction> m_summaryPort = new MessagePort<GetMobileSessionsSummaryAction>();
        private readonly MessagePort<DeviceBannedNotification> m_bannedPort = new MessagePort<DeviceBannedNotification>();
        private readonly MessagePort<DeviceDeletedNotification> m_deletedPort = new MessagePort<DeviceDeletedNotification>();
        private readonly MessagePort<DateTime> m_cleanupPort = new MessagePort<DateTime>();
        private readonly MessagePort<GetMobileSessionInfoByIdAction> m_mobileInfoPort = new MessagePort<GetMobileSessionInfoByIdAction>();
        private readonly MessagePort<GetWebSessionInfoByIdAction> m_webInfoPort = new MessagePort<GetWebSessionInfoByIdAction>();
        private readonly MessagePort<KeepMobileSessionAliveNotification> m_keepMobilePort = new MessagePort<KeepMobileSessionAliveNotification>();
        private readonly MessagePort<KeepWebSessionAliveNotification> m_keepWebPort = new MessagePort<KeepWebSessionAliveNotification>();
        private MessagePort<GetAuthenticatedUserAction> m_authenticatePort;
        private MessagePort<GetAllDevicesAction> m_devicesPort;
        private MessagePort<GetLicenseInformationAction> m_licensePort;
        private MessageQueue m_queue;
        private TimeSpan m_timeout;

        public SessionStoreWorkflow()
            : base("SessionStore")
        {
        }

        public override void Initialize(IConfigurationManager config, IPortManager ports)
        {
            // Sliding expiry: a lookup by id or user, or a keep-alive, moves a session's expiry to
            // now plus this timeout.
            m_timeout = TimeSpan.FromMinutes(config.GetConfiguration<MobileServerConfiguration>().SessionTimeoutMinutes);
            ports.Add(m_byIdPort);
            ports.Add(m_byUserPort);
            ports.Add(m_newPort);
            ports.Add(m_removePort);
            ports.Add(m_allPort);
            ports.Add(m_summaryPort);
            ports.Add(m_bannedPort);
            ports.Add(m_deletedPort);
            ports.Add(m_mobileInfoPort);
            ports.Add(m_webInfoPort);
            ports.Add(m_keepMobilePort);
            ports.Add(m_keepWebPort);
        }

        public override void Activate(IPortManager ports)
        {
            m_queue = ports.Queue;
            m_authenticatePort = ports.Get<GetAuthenticatedUserAction>();
            m_devicesPort = ports.Get<GetAllDevicesAction>();
            m_licensePort = ports.Get<GetLicenseInformationAction>();
            // m_sessions has no lock. It is read and changed only from these handlers, activated
            // together as exclusive on the main queue. The asynchronous steps below therefore post
            // back to these ports rather than touching the dictionary from their callbacks.
            MessageDispatcher.ActivateExclusiveHandlers(m_queue,
                MessageHandler.Set(m_byIdPort, OnGetById),
                MessageHandler.Set(m_byUserPort, OnGetByUser),
                MessageHandler.Set(m_newPort, action =>
                {
                    // The wrapper is posted back here once the device has been looked up. It is
                    // recognised so that it is opened directly instead of asking for the licence
                    // again.
                    if (action is KnownDeviceSession)
                    {
                        OnNewSessionOfKnownDevice((KnownDeviceSession)action);
                    }
                    else
                    {
                        OnNewSession(action);
                    }
                }),
                MessageHandler.Set(m_removePort, OnRemove),
                MessageHandler.Set(m_allPort, OnGetAll),
                MessageHandler.Set(m_summaryPort, OnGetSummary),
                MessageHandler.Set(m_bannedPort, banned => RemoveDeviceSessions(banned.DeviceId)),
                MessageHandler.Set(m_deletedPort, deleted => RemoveDeviceSessions(deleted.DeviceId)),
                MessageHandler.Set(m_cleanupPort, OnCleanup),
                MessageHandler.Set(m_mobileInfoPort, OnGetSessionInfo),
                MessageHandler.Set(m_webInfoPort, action => action.PostFailure(new MobileStoreException(new LanguageResourceInfo(SessionNotFoundResource)))),
                MessageHandler.Set(m_keepMobilePort, notification => Touch(notification.SessionId)),
                MessageHandler.Set(m_keepWebPort, notification => Touch(notification.SessionId)));
        }

        public override void Start()
        {
            // The first cleanup is one minute after Start. OnCleanup arms each next one itself.
            MessageDispatcher.ActivateTimer(m_queue, TimeSpan.FromMinutes(1), m_cleanupPort);
        }

        public override void Stop()
        {
            Dispose();
        }

        private void OnGetById(GetMobileSessionByIdAction action)
        {
            Session session;
            // A session past its expiry that cleanup has not yet removed counts as not found. A
            // found session has its expiry extended.
            if (action.SessionId != null && m_sessions.TryGetValue(action.SessionId, out session) && session.ExpiresUtc > DateTime.UtcNow)
            {
                session.ExpiresUtc = DateTime.UtcNow + m_timeout;
                action.PostResult(session);
                return;
            }
            action.PostFailure(new MobileStoreException(new LanguageResourceInfo(SessionNotFoundResource)));
        }

        /// <summary>What the video streams need of a mobile session (the web client has no sessions here).</summary>
        private void OnGetSessionInfo(GetMobileSessionInfoByIdAction action)
        {
            Session session;
            // Unlike OnGetById, this lookup does not extend the expiry.
            if (action.SessionId != null && m_sessions.TryGetValue(action.SessionId, out session) && session.ExpiresUtc > DateTime.UtcNow)
            {
                action.PostResult(new SessionInfo(session.User.Name, session.Id, session.User.Id, session.User.Permissions.SecurityLevel));
                return;
            }
            action.PostFailure(new MobileStoreException(new LanguageResourceInfo(SessionNotFoundResource)));
        }

        private void Touch(string sessionId)
        {
            Session session;
            // No expiry check is made here: a session past its expiry that cleanup has not yet
            // removed is extended too.
            if (sessionId != null && m_sessions.TryGetValue(sessionId, out session))
            {
                session.ExpiresUtc = DateTime.UtcNow + m_timeout;
            }
        }

        /// <summary>Checks the credentials with Security Center, then gives the user's open session from that caller, or opens one.</summary>
        private void OnGetByUser(GetMobileSessionByUserAction action)
        {
            // Second pass: the wrapper posted back after authentication and the licence check
            // succeeded.
            var authenticated = action as AuthenticatedUserSession;
            if (authenticated != null)
            {
                // Only a session without device info, from the same endpoint caller and not
                // expired, is reused. Device sessions are never reused this way.
                Session session = m_sessions.Values.FirstOrDefault(s => s.User.Id == authenticated.User.Id && s.DeviceInfo == null
                    && s.EndpointCallerId == action.EndpointCallerId && s.ExpiresUtc > DateTime.UtcNow);
                if (session == null)
                {
                    session = Open(authenticated.User, action.EndpointCallerId, null);
                }
                session.ExpiresUtc = DateTime.UtcNow + m_timeout;
                // The answer goes to the caller's original action. The wrapper itself is never
                // answered.
                authenticated.Original.PostResult(session);
                return;
            }
            // First pass: authentication and then the licence are asked for asynchronously. The
            // result comes back to m_byUserPort as an AuthenticatedUserSession, so the dictionary
            // is touched only by the exclusive handler.
            var request = new GetAuthenticatedUserAction(action.UserName, action.Password, false, SecurityCenterApplicationType.Mobile);
            m_authenticatePort.Post(request);
            request.ActivateChoiceIgnoreTimeout(m_queue,
                user => AskLicense(action, () => m_byUserPort.Post(new AuthenticatedUserSession(action, user))),
                error => action.PostFailure(new MobileStoreException(error.LanguageResourceInfo)));
        }

        /// <summary>A session is opened only under a licence: refused, the action fails with the licence's message.</summary>
        private void AskLicense<T>(ActionMessage<T, MobileStoreException> action, Action licensed)
        {
            var license = new GetLicenseInformationAction();
            m_licensePort.Post(license);
            // The licence information itself is not used; any result counts as licensed. With the
            // LicenseWorkflow shown, this always takes the failure branch.
            license.ActivateChoiceIgnoreTimeout(m_queue, information => licensed(),
                error => action.PostFailure(new MobileStoreException(error.LanguageResourceInfo)));
        }

        private void OnNewSession(NewMobileSessionAction action)
        {
            AskLicense(action, () => OpenLicensed(action));
        }

        /// <summary>
        /// Opens the session of a licensed logon; a known device keeps the Security Center unit the administrator
        /// gave it. Internal: the tests (InternalsVisibleTo) begin here, behind the licence check.
        /// </summary>
        internal void OpenLicensed(NewMobileSessionAction action)
        {
            // Without device info there is nothing to look up, so the session is opened as sent.
            if (action.DeviceInfo == null)
            {
                m_newPort.Post(new KnownDeviceSession(action));
                return;
            }
            var devices = new GetAllDevicesAction();
            m_devicesPort.Post(devices);
            devices.ActivateSingleChoice(m_queue, answer =>
            {
                // Only the Security Center unit id is taken from the stored device; the rest of
                // the sent device info is kept. A null result, or a device not found, leaves the
                // sent unit id as it is.
                DeviceInfo known = devices.Result == null ? null : devices.Result.FirstOrDefault(d => d.Id == action.DeviceInfo.Id);
                if (known != null)
                {
                    action.DeviceInfo.SecurityCenterUnitId = known.SecurityCenterUnitId;
                }
                // Opened through m_newPort so that Open runs in the exclusive handler, like every
                // other change to m_sessions.
                m_newPort.Post(new KnownDeviceSession(action));
            });
        }

        private void OnNewSessionOfKnownDevice(KnownDeviceSession known)
        {
            known.Original.PostResult(Open(known.User, known.EndpointCallerId, known.DeviceInfo));
        }

        private Session Open(SessionUser user, string endpointCallerId, DeviceInfo deviceInfo)
        {
            // The id is a new GUID in "N" format, which is 32 hex digits without hyphens.
            // Dictionary.Add throws on a duplicate key; a fresh GUID keeps ids distinct.
            var session = new Session(Guid.NewGuid().ToString("N"), user, endpointCallerId, deviceInfo, DateTime.UtcNow + m_timeout);
            m_sessions.Add(session.Id, session);
            Logger.TraceInformation("Session {0} opened for {1} from {2}", session.Id, user.Name, endpointCallerId);
            return session;
        }

        private void OnRemove(RemoveMobileSessionNotification notification)
        {
            // An unknown or already removed id is ignored.
            if (m_sessions.Remove(notification.SessionId))
            {
                Logger.TraceInformation("Session {0} closed", notification.SessionId);
            }
        }

        private void OnGetAll(GetAllMobileSessionsAction action)
        {
            // A copied array, so the receiver holds no live view of the dictionary.
            action.PostResult(m_sessions.Values.ToArray());
        }

        private void OnGetSummary(GetMobileSessionsSummaryAction action)
        {
            // The count includes sessions past their expiry that cleanup has not yet removed.
            action.PostResult(new MobileSessionsSummary(m_sessions.Count));
        }

        private void RemoveDeviceSessions(string deviceId)
        {
            // Copied with ToList first, because removing from a Dictionary while enumerating its
            // Values throws InvalidOperationException.
            foreach (Session session in m_sessions.Values.Where(s => s.DeviceInfo != null && s.DeviceInfo.Id == deviceId).ToList())
            {
                m_sessions.Remove(session.Id);
            }
        }

        private void OnCleanup(DateTime now)
        {
            // Checked against the current clock, not the timer's time argument. The list is copied
            // first for the same reason as in RemoveDeviceSessions.
            foreach (Session session in m_sessions.Values.Where(s => s.ExpiresUtc <= DateTime.UtcNow).ToList())
            {
                m_sessions.Remove(session.Id);
            }
            // Not re-armed once disposed, so the one-minute chain ends after Stop.
            if (!Disposed)
            {
                MessageDispatcher.ActivateTimer(m_queue, TimeSpan.FromMinutes(1), m_cleanupPort);
            }
        }

        /// <summary>A new session whose device was looked up: back on the exclusive port to open it.</summary>
        private sealed class KnownDeviceSession : NewMobileSessionAction
        {
            /// <summary>
            /// Copies the user, caller and device info. The device info may by now carry the unit
            /// id taken from the stored device.
            /// </summary>
            public KnownDeviceSession(NewMobileSessionAction original)
                : base(original.User, original.EndpointCallerId, original.DeviceInfo)
            {
                Original = original;
            }

            public NewMobileSessionAction Original { get; private set; }
        }

        /// <summary>The user of a Basic request, authenticated: back on the exclusive port to find or open the session.</summary>
        private sealed class AuthenticatedUserSession : GetMobileSessionByUserAction
        {
            /// <summary>
            /// Carries the credentials over so that the wrapper is a GetMobileSessionByUserAction
            /// and can be posted back to m_byUserPort.
            /// </summary>
            public AuthenticatedUserSession(GetMobileSessionByUserAction original, SessionUser user)
                : base(original.UserName, original.Password, original.EndpointCallerId)
            {
                Original = original;
                User = user;
            }

            public GetMobileSessionByUserAction Original { get; private set; }
            public SessionUser User { get; private set; }
        }
    }
}
