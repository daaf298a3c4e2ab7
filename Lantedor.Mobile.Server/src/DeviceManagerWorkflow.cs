using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Lantedor.Mobile.Common;
using Lantedor.Mobile.Common.Ccr;
using Lantedor.Mobile.Common.Configuration;
using Lantedor.Mobile.Common.Messages;
using Lantedor.Mobile.Net;
using Lantedor.Mobile.Net.Pap;
using Lantedor.Mobile.Security;

namespace Lantedor.Mobile.Server
{
    /// <summary>An alarm was raised in Security Center.</summary>
    public sealed class AlarmRaisedNotification
    {
        /// <summary>
        /// OnAlarmRaised reads Instance.Alarm, so the instance and its alarm must not be null.
        /// </summary>
        public AlarmRaisedNotification(AlarmInstance instance)
        {
            Instance = instance;
        }

        public AlarmInstance Instance { get; private set; }
    }

    /// <summary>
    /// The mobile devices that logged on: kept with their push token and notification choices, banned, unbanned
    /// and deleted by the administrator, and told of raised alarms by push (Android, Apple or BlackBerry).
    /// </summary>
    public sealed class DeviceManagerWorkflow : WorkflowBase
    {
        /// <summary>
        /// Used for Android and Apple pushes only; the BlackBerry payload names no sound.
        /// </summary>
        private const string AlarmSoundFile = "alarm.wav";
        /// <summary>
        /// Device ids are compared ordinally, so "ABC" and "abc" are two devices.
        /// </summary>
        private readonly Dictionary<string, DeviceInfo> m_devices = new Dictionary<string, DeviceInfo>(StringComparer.Ordinal);
        private readonly MessagePort<UpdateDevicesAction> m_updatePort = new MessagePort<UpdateDevicesAction>();
        private readonly MessagePort<GetDeviceIsAllowedCommand> m_allowedPort = new MessagePort<GetDeviceIsAllowedCommand>();
        private readonly MessagePort<BannedDeviceConnectionAttemptNotification> m_bannedAttemptPort = new MessagePort<BannedDeviceConnectionAttemptNotification>();
        private readonly MessagePort<GetAllDevicesAction> m_allPort = new MessagePort<GetAllDevicesAction>();
        private readonly MessagePort<GetDevicesAction> m_devicesPort = new MessagePort<GetDevicesAction>();
        private readonly MessagePort<GetBannedDevicesAction> m_bannedPort = new MessagePort<GetBannedDevicesAction>();
        private readonly MessagePort<DeleteDeviceAction> m_deletePort = new MessagePort<DeleteDeviceAction>();
        private readonly MessagePort<BanDeviceNotification> m_banPort = new MessagePort<BanDeviceNotification>();
        private readonly MessagePort<UnbanDeviceNotification> m_unbanPort = new MessagePort<UnbanDeviceNotification>();
        private readonly MessagePort<UpdatePushNotificationTypeForTokenMessage> m_pushTypePort = new MessagePort<UpdatePushNotificationTypeForTokenMessage>();
        private readonly MessagePort<UpdateLastNotificationForTokenMessage> m_lastNotificationPort = new MessagePort<UpdateLastNotificationForTokenMessage>();
        private readonly MessagePort<DisablePushForTokensNotification> m_disablePushPort = new MessagePort<DisablePushForTokensNotification>();
        private readonly MessagePort<GetBlackberryPushListeningPortCommand> m_blackberryPortPort = new MessagePort<GetBlackberryPushListeningPortCommand>();
        private readonly MessagePort<AlarmRaisedNotification> m_alarmPort = new MessagePort<AlarmRaisedNotification>();
        private MessagePort<DeviceBannedNotification> m_deviceBannedPort;
        private MessagePort<DeviceDeletedNotification> m_deviceDeletedPort;
        private MessagePort<SendAndroidPushMessage<AndroidAlarmNotificationMessage>> m_androidPushPort;
        private MessagePort<SendApplePushMessage<ApplePushMessage>> m_applePushPort;
        private MessageQueue m_timeConsumingQueue;
        private MobileServerConfiguration m_configuration;

        public DeviceManagerWorkflow()
            : base("DeviceManager")
        {
        }

        /// <summary>Number of refused connections of banned devices since the start.</summary>
        public int BannedConnectionAttempts { get; private set; }

        public override void Initialize(IConfigurationManager config, IPortManager ports)
        {
            m_configuration = config.GetConfiguration<MobileServerConfiguration>();
            // Ports this workflow serves are added here. Ports owned by others are fetched only in
            // Activate.
            ports.Add(m_updatePort);
            ports.Add(m_allowedPort);
            ports.Add(m_bannedAttemptPort);
            ports.Add(m_allPort);
            ports.Add(m_devicesPort);
            ports.Add(m_bannedPort);
            ports.Add(m_deletePort);
            ports.Add(m_banPort);
            ports.Add(m_unbanPort);
            ports.Add(m_pushTypePort);
            ports.Add(m_lastNotificationPort);
            ports.Add(m_disablePushPort);
            ports.Add(m_blackberryPortPort);
            ports.Add(m_alarmPort);
        }

        public override void Activate(IPortManager ports)
        {
            m_deviceBannedPort = ports.Get<DeviceBannedNotification>();
            m_deviceDeletedPort = ports.Get<DeviceDeletedNotification>();
            m_androidPushPort = ports.Get<SendAndroidPushMessage<AndroidAlarmNotificationMessage>>();
            m_applePushPort = ports.Get<SendApplePushMessage<ApplePushMessage>>();
            m_timeConsumingQueue = ports.TimeConsumingQueue;
            // The handlers are activated as exclusive, and m_devices is a plain Dictionary with no
            // lock. Every read and write of it must stay inside these handlers.
            MessageDispatcher.ActivateExclusiveHandlers(ports.Queue,
                MessageHandler.Set(m_updatePort, OnUpdateDevices),
                MessageHandler.Set(m_allowedPort, command => command.PostResult(!IsBanned(command.DeviceId))),
                MessageHandler.Set(m_bannedAttemptPort, OnBannedAttempt),
                MessageHandler.Set(m_allPort, action => action.PostResult(Copies(d => true))),
                MessageHandler.Set(m_devicesPort, action => action.PostResult(Copies(d => !d.IsBanned))),
                MessageHandler.Set(m_bannedPort, action => action.PostResult(Copies(d => d.IsBanned))),
                MessageHandler.Set(m_deletePort, OnDelete),
                MessageHandler.Set(m_banPort, notification => SetBanned(notification.DeviceId, true)),
                MessageHandler.Set(m_unbanPort, notification => SetBanned(notification.DeviceId, false)),
                MessageHandler.Set(m_pushTypePort, OnUpdatePushType),
                MessageHandler.Set(m_lastNotificationPort, OnLastNotification),
                MessageHandler.Set(m_disablePushPort, OnDisablePush),
                MessageHandler.Set(m_blackberryPortPort, command => command.PostResult(m_configuration.BlackberryPushListeningPort)),
                MessageHandler.Set(m_alarmPort, OnAlarmRaised));
        }

        public override void Start()
        {
        }

        public override void Stop()
        {
            Dispose();
        }

        private bool IsBanned(string deviceId)
        {
            DeviceInfo device;
            // A null id returns false before the lookup, which would otherwise throw on a null
            // key.
            return deviceId != null && m_devices.TryGetValue(deviceId, out device) && device.IsBanned;
        }

        private DeviceInfo[] Copies(Func<DeviceInfo, bool> filter)
        {
            return m_devices.Values.Where(filter).Select(d => new DeviceInfo(d)).ToArray();
        }

        /// <summary>Keeps the device as it logged on last; a banned device stays banned.</summary>
        private void OnUpdateDevices(UpdateDevicesAction action)
        {
            // Ids must not be null. If an id appears twice in one list, the later entry wins,
            // merged with the state the earlier one left. The result is always true.
            foreach (DeviceInfo device in action.DeviceInfoList)
            {
                DeviceInfo known;
                var kept = new DeviceInfo(device);
                if (m_devices.TryGetValue(device.Id, out known))
                {
                    // The ban and the last notification time survive a new logon; the token and
                    // push types come from the new data.
                    kept.IsBanned = known.IsBanned;
                    kept.LastNotification = known.LastNotification;
                    if (!action.UpdateSecurityCenterUnitId)
                    {
                        kept.SecurityCenterUnitId = known.SecurityCenterUnitId;
                    }
                }
                m_devices[device.Id] = kept;
            }
            action.PostResult(true);
        }

        private void OnBannedAttempt(BannedDeviceConnectionAttemptNotification notification)
        {
            // This count only lives in memory and is reset to zero on each start.
            BannedConnectionAttempts++;
            Logger.TraceWarning("Connection refused to the banned device {0}", notification.DeviceId);
        }

        private void OnDelete(DeleteDeviceAction action)
        {
            bool removed = m_devices.Remove(action.DeviceId);
            if (removed)
            {
                // The deletion notice goes out only when a device was actually removed. An unknown
                // id answers false.
                m_deviceDeletedPort.Post(new DeviceDeletedNotification(action.DeviceId));
            }
            action.PostResult(removed);
        }

        private void SetBanned(string deviceId, bool banned)
        {
            DeviceInfo device;
            // An unknown id, or a ban state that does not change, does nothing. A second ban
            // therefore posts no second notice, and an unban never posts one.
            if (!m_devices.TryGetValue(deviceId, out device) || device.IsBanned == banned)
            {
                return;
            }
            device.IsBanned = banned;
            if (banned)
            {
                m_deviceBannedPort.Post(new DeviceBannedNotification(deviceId));
            }
        }

        private IEnumerable<DeviceInfo> WithToken(string token)
        {
            // Tokens are compared ordinally, and every device with that token is changed. A null
            // token matches all devices without one.
            return m_devices.Values.Where(d => d.Token == token);
        }

        private void OnUpdatePushType(UpdatePushNotificationTypeForTokenMessage message)
        {
            foreach (DeviceInfo device in WithToken(message.DeviceToken))
            {
                device.PushNotificationTypes = message.PushNotificationTypes;
            }
        }

        private void OnLastNotification(UpdateLastNotificationForTokenMessage message)
        {
            foreach (DeviceInfo device in WithToken(message.DeviceToken))
            {
                device.LastNotification = message.When;
            }
        }

        private void OnDisablePush(DisablePushForTokensNotification notification)
        {
            foreach (LantedorFeedbackTuple tuple in notification.TupleList)
            {
                foreach (DeviceInfo device in WithToken(tuple.DeviceToken))
                {
                    // Setting None also drops the MissedAlarms flag, so these devices get no
                    // further alarm pushes.
                    device.PushNotificationTypes = PushNotificationTypes.None;
                }
            }
        }

        /// <summary>Tells every device that asked for missed alarm notifications, by its platform's push.</summary>
        private void OnAlarmRaised(AlarmRaisedNotification notification)
        {
            AlarmInstance instance = notification.Instance;
            foreach (DeviceInfo device in m_devices.Values.Where(d => !d.IsBanned && !string.IsNullOrEmpty(d.Token)
                && d.PushNotificationTypes.HasFlag(PushNotificationTypes.MissedAlarms)).ToList())
            {
                // Device types not listed here get no push.
                switch (device.DeviceType)
                {
                    case MobileDeviceType.Android:
                        m_androidPushPort.Post(new SendAndroidPushMessage<AndroidAlarmNotificationMessage>(device.Token, new AndroidAlarmNotificationMessage
                        {
                            AlarmGuid = instance.Alarm.Guid,
                            InstanceId = instance.InstanceId,
                            AlarmName = AndroidAlarmNotificationMessage.TruncateAlarmName(instance.Alarm.Name),
                            Badge = 1,
                            SoundFile = AlarmSoundFile,
                            CollapseKey = instance.Alarm.Guid.ToString("N")
                        }));
                        break;
                    case MobileDeviceType.iOS:
                    // Both iOS and Apple use the Apple push.
                    case MobileDeviceType.Apple:
                        var wrapper = new ApplePushMessageWrapper<ApplePushMessage>(new ApplePushMessage { Alert = instance.Alarm.Name, Sound = AlarmSoundFile });
                        wrapper.CustomValues["alarm"] = instance.Alarm.Guid.ToString("N");
                        wrapper.CustomValues["instanceId"] = instance.InstanceId.ToString(CultureInfo.InvariantCulture);
                        m_applePushPort.Post(new SendApplePushMessage<ApplePushMessage>(device.Token, wrapper, 1));
                        break;
                    case MobileDeviceType.BlackBerry:
                        // The timer runs later on another queue, outside the exclusive handlers.
                        // The lambda therefore captures these strings rather than reading the
                        // device.
                        string token = device.Token;
                        // The name is escaped so quotes, "<" or "&" cannot break the attribute.
                        // For example, A&B becomes A&amp;B.
                        string text = string.Format(CultureInfo.InvariantCulture, "<alarm guid=\"{0:N}\" instanceId=\"{1}\" name=\"{2}\" />",
                            instance.Alarm.Guid, instance.InstanceId, System.Security.SecurityElement.Escape(instance.Alarm.Name));
                        // The send is a blocking call, so it runs on the time-consuming queue and
                        // does not hold up the device handlers.
                        MessageDispatcher.ActivateActionTimer(m_timeConsumingQueue, TimeSpan.Zero, () => SendBlackberryPush(token, text));
                        break;
                }
            }
        }

        private void SendBlackberryPush(string pin, string text)
        {
            // The address is checked at each send. Without one, every BlackBerry push is dropped
            // with a warning.
            if (string.IsNullOrEmpty(m_configuration.BlackberryPushAddress))
            {
                Logger.TraceWarning("No BlackBerry push address: push to {0} dropped", pin);
                return;
            }
            try
            {
                int port = m_configuration.BlackberryPushListeningPort;
                var message = new PapPushMessage(new BlackberryPapAddress(pin, port))
                {
                    PushId = Guid.NewGuid(),
                    Port = port,
                    ContentType = "text/plain",
                    MessageString = text
                };
                // A new server is created and disposed for every push.
                using (var server = new PapPushServer(m_configuration.BlackberryPushAddress))
                {
                    server.SendMessage(message);
                }
            }
            catch (Exception ex)
            {
                // A failed push is only logged. It is not retried, and no caller learns of it.
                Logger.TraceError(ex, "BlackBerry push to {0} failed", pin);
            }
        }
    }
}
