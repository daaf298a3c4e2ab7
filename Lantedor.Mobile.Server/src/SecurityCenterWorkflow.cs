using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Lantedor.Mobile.Common;
using Lantedor.Mobile.Common.Ccr;
using Lantedor.Mobile.Common.Configuration;
using Lantedor.Mobile.Common.Messages;
using Lantedor.Mobile.Common.Sessions;
using Lantedor.Sdk;
using SC = Lantedor.Sdk.Entities;

namespace Lantedor.Mobile.Server
{
    /// <summary>
    /// The bridge to Security Center through its SDK: logs on with the server's account, checks the mobile users'
    /// credentials and privileges, reads entities and alarms, runs camera, door and alarm actions, streams door
    /// events, and tells the device manager of raised alarms.
    /// </summary>
    public sealed class SecurityCenterWorkflow : WorkflowBase
    {
        private const int InvalidCredentialResource = 25;
        private const int NotFoundResource = 1700;
        private const int PrivilegeResource = 1701;
        private const int NotConnectedResource = 1702;
        private const int TooManyAttemptsResource = 1703;
        private const int ErrorResource = 1706;
        private const int AlarmTriggeredResource = 1720;
        private const int FirstDoorEventResource = 1730;

        private readonly List<KeyValuePair<Guid, MessagePort<DoorEventNotification>>> m_doorStreams = new List<KeyValuePair<Guid, MessagePort<DoorEventNotification>>>();
        private MobileServerConfiguration m_configuration;
        private string m_installationDirectory;
        private MessagePort<AlarmRaisedNotification> m_alarmRaisedPort;
        private MessagePort<UpdateHealthMonitor> m_healthPort;

        public SecurityCenterWorkflow()
            : base("SecurityCenter")
        {
        }

        /// <summary>The SDK engine the server is logged on with.</summary>
        public Engine Engine { get; private set; }

        public override void Initialize(IConfigurationManager config, IPortManager ports)
        {
            m_configuration = config.GetConfiguration<MobileServerConfiguration>();
            m_installationDirectory = config.InstallationDirectory;
            string dataFile = m_configuration.SecurityCenterDataFile;
            // An empty or missing data file name gives the engine null, not a path under the
            // installation folder.
            Engine = new Engine(string.IsNullOrEmpty(dataFile) ? null : Path.Combine(m_installationDirectory, dataFile));
        }

        public override void Activate(IPortManager ports)
        {
            m_alarmRaisedPort = ports.Get<AlarmRaisedNotification>();
            m_healthPort = ports.Get<UpdateHealthMonitor>();
            MessageQueue queue = ports.Queue;
            MessageDispatcher.ActivateHandlers(queue,
                Handle<GetAuthenticatedUserAction, SessionUser>(ports, OnAuthenticate),
                Handle<GetEntityAction, ISecurityCenterObject>(ports, OnGetEntity),
                Handle<GetEntityContentAction, object>(ports, OnGetEntityContent),
                Handle<GetChildrenEntitiesAction, IEnumerable<ISecurityCenterObject>>(ports, OnGetChildren),
                Handle<SearchEntitiesAction, IEnumerable<ISecurityCenterObject>>(ports, OnSearch),
                Handle<GetAttachedEntitiesForDoorAction, IEnumerable<DoorSide>>(ports, OnGetDoorSides),
                Handle<DoMultipleAlarmActions, ActionDone>(ports, OnAlarmActions),
                Handle<GetAlarmInstanceDetailsAction, AlarmInstance>(ports, OnGetAlarmInstance),
                Handle<GetUnacknowledgedAlarmInstances, IEnumerable<AlarmInstance>>(ports, OnGetUnacknowledged),
                Handle<CameraStartRecordingAction, ActionDone>(ports, OnStartRecording),
                Handle<AddCameraBookmarkAction, ActionDone>(ports, OnAddBookmark),
                Handle<DoorAction, ActionDone>(ports, OnDoorAction),
                Handle<StartDoorStreamingEventAction, ActionDone>(ports, OnStartDoorStreaming),
                Handle<StartUploadMobileVideoStreamAction, Guid>(ports, OnStartUpload, error => new MobileStreamingException(error.LanguageResourceInfo)),
                MessageHandler.Set(ports.Get<ValidatePrivilegeCommand>(), OnValidatePrivilege),
                MessageHandler.Set(ports.Get<ValidateActivityAndGetCultureCommand>(), command => command.PostResult(System.Globalization.CultureInfo.CurrentCulture)),
                MessageHandler.Set(ports.Get<ValidateEventAndGetCultureCommand>(), command => command.PostResult(System.Globalization.CultureInfo.CurrentCulture)),
                MessageHandler.Set(ports.Get<StopDoorStreamingEventNotification>(), OnStopDoorStreaming),
                MessageHandler.Set(ports.Get<UploadMobileVideoStreamNotification>(), OnUpload));
        }

        public override void Start()
        {
            // The handler is attached before logging on, so events from the start of the session
            // reach it. A failed logon does not throw: it is reported as Error health, and later
            // requests fail in Run as not connected.
            Engine.EventReceived += OnEventReceived;
            bool connected = Engine.LogOn(m_configuration.SecurityCenterServer, m_configuration.SecurityCenterUserName, m_configuration.SecurityCenterPassword);
            m_healthPort.Post(new UpdateHealthMonitor(new HealthData(HealthDataId.SecurityCenterConnection, connected ? HealthState.Ok : HealthState.Error)));
            Logger.TraceInformation(connected ? "Logged on to Security Center ({0})" : "Cannot log on to Security Center ({0})", Engine.DataFile);
        }

        public override void Stop()
        {
            Engine.EventReceived -= OnEventReceived;
            Engine.LogOff();
            Dispose();
        }

        #region Plumbing

        /// <summary>A handler answering the action with the result of <paramref name="handler"/>, or a failure for a <see cref="SecurityCenterException"/>.</summary>
        private MessageHandler Handle<TAction, TResult>(IPortManager ports, Func<TAction, TResult> handler)
            where TAction : ActionMessage<TResult, SecurityCenterException>
        {
            return MessageHandler.Set(ports.Get<TAction>(), action =>
            {
                // Timed-out actions get no reply at all.
                if (action.Timeout)
                {
                    return;
                }
                TResult result;
                try
                {
                    result = Run(() => handler(action));
                }
                catch (SecurityCenterException ex)
                {
                    action.PostFailure(ex);
                    return;
                }
                // The result is posted outside the try, so a failure while posting is not reported
                // as a failure of the request.
                action.PostResult(result);
            });
        }

        private MessageHandler Handle<TAction, TResult>(IPortManager ports, Func<TAction, TResult> handler, Func<SecurityCenterException, MobileStreamingException> error)
            where TAction : ActionMessage<TResult, MobileStreamingException>
        {
            return MessageHandler.Set(ports.Get<TAction>(), action =>
            {
                TResult result;
                try
                {
                    result = Run(() => handler(action));
                }
                catch (SecurityCenterException ex)
                {
                    // The Security Center error is mapped to the streaming exception that this
                    // action type carries.
                    action.PostFailure(error(ex));
                    return;
                }
                action.PostResult(result);
            });
        }

        /// <summary>
        /// The connection is checked before every call. A SecurityCenterException passes through
        /// unchanged; any other exception is logged and turned into UnknownError, with its message
        /// as the resource parameter. Every handler therefore gets only SecurityCenterException.
        /// </summary>
        private T Run<T>(Func<T> call)
        {
            if (!Engine.IsConnected)
            {
                throw Error(SecurityCenterExceptionCode.CommunicationError, NotConnectedResource);
            }
            try
            {
                return call();
            }
            catch (SecurityCenterException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Logger.TraceError(ex, "Security Center request failed");
                throw new SecurityCenterException(SecurityCenterExceptionCode.UnknownError, new LanguageResourceInfo(ErrorResource, ex.Message));
            }
        }

        private static SecurityCenterException Error(SecurityCenterExceptionCode code, int resource)
        {
            return new SecurityCenterException(code, new LanguageResourceInfo(resource));
        }

        private T Find<T>(Guid guid) where T : SC.Entity
        {
            var entity = Engine.GetEntity(guid) as T;
            if (entity == null)
            {
                throw Error(SecurityCenterExceptionCode.EntityNotFound, NotFoundResource);
            }
            return entity;
        }

        private SC.User CheckPrivilege(Guid userId, SdkPrivilege privilege)
        {
            var user = Find<SC.User>(userId);
            if (!user.HasPrivilege(privilege))
            {
                throw Error(SecurityCenterExceptionCode.InsufficientPrivilege, PrivilegeResource);
            }
            return user;
        }

        #endregion

        #region Users and entities

        /// <summary>Answers null when the user has the privilege on the entity, else the error to send.</summary>
        private void OnValidatePrivilege(ValidatePrivilegeCommand command)
        {
            // This never throws. A missing user or entity counts as denied. The error carries the
            // resource id and parameters supplied by the command, and null means allowed.
            var user = Engine.GetEntity(command.UserId) as SC.User;
            bool allowed = user != null && Engine.GetEntity(command.EntityId) != null && user.HasPrivilege(command.Privilege);
            command.PostResult(allowed ? null : new SecurityCenterException(SecurityCenterExceptionCode.InsufficientPrivilege,
                new LanguageResourceInfo(command.LanguageResourceId, command.LanguageResourceParameters)));
        }

        private SessionUser OnAuthenticate(GetAuthenticatedUserAction action)
        {
            SC.User user = Engine.AuthenticateUser(action.Name, action.Password == null ? null : action.Password.ClearText);
            if (user == null)
            {
                // The lockout is checked only after a failed authentication, so a locked-out
                // account reports TooManyAttempts rather than bad credentials.
                throw Engine.IsLockedOut(action.Name) ? Error(SecurityCenterExceptionCode.TooManyAttempts, TooManyAttemptsResource)
                    : Error(SecurityCenterExceptionCode.AuthentificationFailed, InvalidCredentialResource);
            }
            return new SessionUser(user.Guid, user.Name, new UserPermissions(user.SecurityLevel));
        }

        private ISecurityCenterObject OnGetEntity(GetEntityAction action)
        {
            ISecurityCenterObject entity = Convert(Engine.GetEntity(action.EntityGuid));
            // A GUID that resolves to a different type than the one asked for is reported as not
            // found.
            if (entity == null || entity.SecurityCenterObjectType != action.EntityType)
            {
                throw Error(SecurityCenterExceptionCode.EntityNotFound, NotFoundResource);
            }
            return entity;
        }

        /// <summary>What the user may do with a camera, from the user's privileges and the camera's PTZ.</summary>
        private object OnGetEntityContent(GetEntityContentAction action)
        {
            var camera = Find<SC.Camera>(action.EntityGuid);
            var user = Find<SC.User>(action.UserId);
            // The PTZ-dependent capabilities are false on a non-PTZ camera whatever the user's
            // privileges.
            bool ptz = camera.IsPtz;
            return new CameraContent(
                user.HasPrivilege(SdkPrivilege.AddBookmark),
                ptz && user.HasPrivilege(SdkPrivilege.BasicPtzOperations),
                user.HasPrivilege(SdkPrivilege.RecordManually),
                ptz && user.HasPrivilege(SdkPrivilege.UsePtzPresets),
                ptz && user.HasPrivilege(SdkPrivilege.UsePtzSpecificCommands),
                user.HasPrivilege(SdkPrivilege.AllowPlaybackVideo),
                user.HasPrivilege(SdkPrivilege.AllowVideo),
                ptz && camera.PtzCapabilities.IsSupportedCommand(Lantedor.Sdk.PtzCommandType.Center));
        }

        private SC.Entity Parent(Guid guid, SecurityCenterObjectType type)
        {
            // Root type or an empty GUID means the root area. Any other GUID must be an area or
            // the request fails as not found.
            return type == SecurityCenterObjectType.Root || guid == Guid.Empty ? Engine.RootArea : Find<SC.Area>(guid);
        }

        private IEnumerable<ISecurityCenterObject> OnGetChildren(GetChildrenEntitiesAction action)
        {
            SC.Entity parent = Parent(action.ParentGuid, action.ParentType);
            return Filter(parent.Children.Select(Engine.GetEntity), action.TypeDefinitions);
        }

        /// <summary>The entities under the parent, at any depth, whose name holds the text (without regard to case).</summary>
        private IEnumerable<ISecurityCenterObject> OnSearch(SearchEntitiesAction action)
        {
            SC.Entity parent = Parent(action.ParentGuid, SecurityCenterObjectType.Area);
            // A null search text becomes the empty string, which matches every entity.
            var found = Descendants(parent).Where(e => e.Name.IndexOf(action.Name ?? string.Empty, StringComparison.OrdinalIgnoreCase) >= 0);
            return Filter(found, action.TypeDefinitions);
        }

        /// <summary>
        /// This is a breadth-first walk: only areas are expanded, and the seen set returns each
        /// entity once and stops on cycles. The parent itself is not returned, and children that do
        /// not resolve are skipped.
        /// </summary>
        private IEnumerable<SC.Entity> Descendants(SC.Entity parent)
        {
            var seen = new HashSet<Guid> { parent.Guid };
            var pending = new Queue<SC.Entity>(new[] { parent });
            while (pending.Count > 0)
            {
                foreach (SC.Entity child in pending.Dequeue().Children.Select(Engine.GetEntity).Where(c => c != null && seen.Add(c.Guid)))
                {
                    yield return child;
                    if (child is SC.Area)
                    {
                        pending.Enqueue(child);
                    }
                }
            }
        }

        private IEnumerable<ISecurityCenterObject> Filter(IEnumerable<SC.Entity> entities, EntityTypeDefinition[] typeDefinitions)
        {
            var types = new HashSet<SecurityCenterObjectType>(typeDefinitions.Select(t => t.EntityType));
            // ToList makes the whole walk run inside Run, so its errors are wrapped there and not
            // deferred to the caller. Entities that do not convert (null) are dropped. An empty
            // type list means every type.
            return entities.Select(Convert).Where(e => e != null && (types.Count == 0 || types.Contains(e.SecurityCenterObjectType))).ToList();
        }

        private IEnumerable<DoorSide> OnGetDoorSides(GetAttachedEntitiesForDoorAction action)
        {
            var door = Find<SC.Door>(action.DoorGuid);
            // Only door-side children are returned. Entities under a side that do not convert are
            // dropped.
            return door.Children.Select(Engine.GetEntity).OfType<SC.DoorSide>()
                .Select(side => new DoorSide(side.Guid, side.Name, side.Children.Select(g => Convert(Engine.GetEntity(g))).Where(e => e != null)) { IsOnline = side.IsOnline })
                .ToList();
        }

        private ISecurityCenterObject Convert(SC.Entity entity)
        {
            var camera = entity as SC.Camera;
            if (camera != null)
            {
                return new Camera(camera.Guid, camera.Name)
                {
                    IsOnline = camera.IsOnline,
                    IsPtz = camera.IsPtz,
                    CanStreamH264 = true,
                    CustomFields = camera.CustomFields.Select(field => new CustomFieldValue(new CustomFieldDefinition(field.Key), CustomFieldValue(camera.Guid, field.Key, field.Value))).ToArray()
                };
            }
            var door = entity as SC.Door;
            if (door != null)
            {
                return ConvertDoor(door);
            }
            var area = entity as SC.Area;
            if (area != null)
            {
                return new Area(area.Guid, area.Name) { IsOnline = area.IsOnline, RoleType = RoleType.Directory };
            }
            var alarm = entity as SC.Alarm;
            if (alarm != null)
            {
                return ConvertAlarm(alarm);
            }
            return null;
        }

        /// <summary>A field named Thumbnail holds a base64 JPEG: it becomes an image.</summary>
        private static object CustomFieldValue(Guid owner, string name, string value)
        {
            if (name != "Thumbnail" || string.IsNullOrEmpty(value))
            {
                return value;
            }
            // The field name must match Thumbnail exactly, including case. Text that is not valid
            // base64 throws and ends up as UnknownError. The stream is left open because an image
            // from Image.FromStream needs its stream for its whole lifetime.
            return new ImageWithGuid(owner, System.Drawing.Image.FromStream(new MemoryStream(System.Convert.FromBase64String(value))));
        }

        private static Door ConvertDoor(SC.Door door)
        {
            var result = new Door(door.Guid, door.Name)
            {
                IsOnline = door.IsOnline,
                IsLocked = door.IsLocked,
                IsOpen = door.IsOpen,
                UnlockedForMaintenance = door.UnlockedForMaintenance
            };
            SC.DoorScheduleOverride scheduleOverride = door.ScheduleOverride;
            if (scheduleOverride != null)
            {
                result.AutoUnlockOverride = new DoorScheduleOverride
                {
                    IsUnlocking = scheduleOverride.IsUnlocking,
                    StartTime = scheduleOverride.StartTime,
                    EndTime = scheduleOverride.EndTime
                };
            }
            return result;
        }

        private static Alarm ConvertAlarm(SC.Alarm alarm)
        {
            return new Alarm(alarm.Guid, alarm.Name)
            {
                IsOnline = alarm.IsOnline,
                DefaultVideoMode = alarm.PreTriggerTime > TimeSpan.Zero ? SecurityCenterVideoMode.Playback : SecurityCenterVideoMode.Live,
                PlaybackPreTriggerTime = (int)alarm.PreTriggerTime.TotalSeconds
            };
        }

        #endregion

        #region Alarms

        private AlarmInstance Convert(SC.AlarmInstance instance)
        {
            // An instance whose alarm no longer resolves becomes null, and every caller drops it.
            var alarm = Engine.GetEntity(instance.Alarm) as SC.Alarm;
            if (alarm == null)
            {
                return null;
            }
            return new AlarmInstance(ConvertAlarm(alarm), instance.InstanceId)
            {
                AckedTime = instance.AckedTime ?? DateTime.MinValue,
                TriggerTime = instance.TriggerTime,
                TriggerEntity = Convert(Engine.GetEntity(instance.TriggerEntity)),
                AttachedEntities = instance.AttachedEntities.Select(g => Convert(Engine.GetEntity(g))).Where(e => e != null).ToList(),
                TriggerEvent = new LanguageResourceInfo(AlarmTriggeredResource)
            };
        }

        private ActionDone OnAlarmActions(DoMultipleAlarmActions action)
        {
            // Each acknowledgement checks its own user. The first failure stops the loop, and the
            // instances before it stay acknowledged.
            foreach (DoAlarmAction alarmAction in action.Actions)
            {
                CheckPrivilege(alarmAction.UserId, SdkPrivilege.AcknowledgeAlarms);
                if (!Engine.AlarmManager.AcknowledgeAlarm(alarmAction.AlarmGuid, alarmAction.InstanceId, alarmAction.UserId))
                {
                    throw Error(SecurityCenterExceptionCode.EntityNotFound, NotFoundResource);
                }
            }
            return ActionDone.Instance;
        }

        private AlarmInstance OnGetAlarmInstance(GetAlarmInstanceDetailsAction action)
        {
            SC.AlarmInstance instance = Engine.AlarmManager.GetAlarmInstance(action.InstanceId);
            AlarmInstance result = instance == null ? null : Convert(instance);
            if (result == null)
            {
                throw Error(SecurityCenterExceptionCode.EntityNotFound, NotFoundResource);
            }
            return result;
        }

        private IEnumerable<AlarmInstance> OnGetUnacknowledged(GetUnacknowledgedAlarmInstances action)
        {
            return Engine.AlarmManager.GetActiveAlarms().Select(Convert).Where(i => i != null).ToList();
        }

        #endregion

        #region Cameras and doors

        private ActionDone OnStartRecording(CameraStartRecordingAction action)
        {
            CheckPrivilege(action.UserId, SdkPrivilege.RecordManually);
            var camera = Find<SC.Camera>(action.CameraGuid);
            // Recording starts unless the action asks for "only if not recording" and the camera
            // already records.
            if (!(action.OnlyIfNotRecording && camera.IsRecording))
            {
                camera.StartRecording(action.UserId);
            }
            return ActionDone.Instance;
        }

        private ActionDone OnAddBookmark(AddCameraBookmarkAction action)
        {
            CheckPrivilege(action.UserId, SdkPrivilege.AddBookmark);
            Find<SC.Camera>(action.CameraGuid).AddBookmark(action.TimestampUtc, action.Message ?? string.Empty, action.UserId);
            return ActionDone.Instance;
        }

        private ActionDone OnDoorAction(DoorAction action)
        {
            // The door is looked up before the privilege check, so an unknown door reports not
            // found even to a user without the privilege.
            var door = Find<SC.Door>(action.DoorGuid);
            if (action is DoorUnlockAction)
            {
                CheckPrivilege(action.UserId, SdkPrivilege.UnlockDoor);
                door.Unlock(action.UserId);
            }
            else if (action is DoorMaintenanceModeAction)
            {
                CheckPrivilege(action.UserId, SdkPrivilege.SetDoorMaintenanceMode);
                door.SetMaintenanceMode(((DoorMaintenanceModeAction)action).Activate, action.UserId);
            }
            else if (action is DoorOverrideLockingScheduleAction)
            {
                CheckPrivilege(action.UserId, SdkPrivilege.OverrideDoorUnlockSchedule);
                var overrideAction = (DoorOverrideLockingScheduleAction)action;
                DateTime start = overrideAction.StartTime ?? DateTime.UtcNow;
                // The start defaults to now (UTC). The end defaults to start plus duration, or to
                // start when there is no duration. With no start and a 30 min duration, the
                // override runs from now to 30 min from now.
                DateTime end = overrideAction.EndTime ?? start + (overrideAction.Duration ?? TimeSpan.Zero);
                // Locked set to true asks for an override that does not unlock the door.
                door.OverrideUnlockSchedule(!overrideAction.Locked, start, end, action.UserId);
            }
            else if (action is DoorCancelOverrideAction)
            {
                CheckPrivilege(action.UserId, SdkPrivilege.OverrideDoorUnlockSchedule);
                door.CancelUnlockScheduleOverride(action.UserId);
            }
            return ActionDone.Instance;
        }

        /// <summary>Sends the door's state at once, then each of its events, to the stream's port.</summary>
        private ActionDone OnStartDoorStreaming(StartDoorStreamingEventAction action)
        {
            var door = Find<SC.Door>(action.DoorGuid);
            // The list is changed here and in OnStopDoorStreaming and read from the SDK event
            // handler, so every access takes this lock. The same door and port pair can be added
            // more than once, and each entry then gets its own copy of every event.
            lock (m_doorStreams)
            {
                m_doorStreams.Add(new KeyValuePair<Guid, MessagePort<DoorEventNotification>>(door.Guid, action.EventPort));
            }
            // The door's current state is sent at once, before any event.
            action.EventPort.Post(new DoorEventNotification { Door = ConvertDoor(door), Timestamp = DateTime.UtcNow, Streaming = true });
            return ActionDone.Instance;
        }

        private void OnStopDoorStreaming(StopDoorStreamingEventNotification notification)
        {
            lock (m_doorStreams)
            {
                // This removes every entry for this door and port, so duplicate registrations all
                // stop together.
                m_doorStreams.RemoveAll(stream => stream.Key == notification.DoorGuid && stream.Value == notification.EventPort);
            }
        }

        private void OnEventReceived(object sender, EventReceivedEventArgs e)
        {
            var alarmEvent = e.Event as Lantedor.Sdk.Events.AlarmEvent;
            // Alarm events other than AlarmTriggered are ignored, and alarm events never reach the
            // door streams.
            if (alarmEvent != null && e.EventType == EventType.AlarmTriggered)
            {
                AlarmInstance instance = Convert(alarmEvent.Instance);
                if (instance != null)
                {
                    m_alarmRaisedPort.Post(new AlarmRaisedNotification(instance));
                }
                return;
            }
            var doorEvent = e.Event as Lantedor.Sdk.Events.DoorEvent;
            if (doorEvent == null)
            {
                return;
            }
            // Events from doors that no longer resolve are dropped.
            var door = Engine.GetEntity(doorEvent.SourceEntity) as SC.Door;
            if (door == null)
            {
                return;
            }
            List<MessagePort<DoorEventNotification>> ports;
            // The matching ports are copied under the lock and posted to outside it, so streams
            // added or removed meanwhile cannot disturb the loop.
            lock (m_doorStreams)
            {
                ports = m_doorStreams.Where(stream => stream.Key == door.Guid).Select(stream => stream.Value).ToList();
            }
            foreach (MessagePort<DoorEventNotification> port in ports)
            {
                port.Post(new DoorEventNotification
                {
                    Door = ConvertDoor(door),
                    Name = new LanguageResourceInfo(FirstDoorEventResource + (int)doorEvent.Type - (int)EventType.DoorManuallyUnlocked),
                    Timestamp = doorEvent.Timestamp,
                    DoorSide = doorEvent.DoorSide,
                    Streaming = true
                });
            }
        }

        #endregion

        #region Video upload

        /// <summary>A device may upload video once it has a Security Center unit to receive it.</summary>
        private Guid OnStartUpload(StartUploadMobileVideoStreamAction action)
        {
            // A session without device information, or with an empty unit id, cannot upload and is
            // answered as not found.
            Guid unit = action.Session.DeviceInfo == null ? Guid.Empty : action.Session.DeviceInfo.SecurityCenterUnitId;
            if (unit == Guid.Empty)
            {
                throw Error(SecurityCenterExceptionCode.EntityNotFound, NotFoundResource);
            }
            return unit;
        }

        /// <summary>Hands the uploaded video to its unit: the unit's folder under Uploads in the installation folder.</summary>
        private void OnUpload(UploadMobileVideoStreamNotification notification)
        {
            // Format N writes the unit id as 32 hex digits without hyphens. CreateDirectory does
            // nothing if the folder already exists.
            string folder = Path.Combine(Path.Combine(m_installationDirectory, "Uploads"), notification.UnitId.ToString("N"));
            Directory.CreateDirectory(folder);
            // File names are UTC timestamps to the millisecond, so within a unit's folder they
            // sort in arrival order.
            string file = Path.Combine(folder, DateTime.UtcNow.ToString("yyyyMMddHHmmssfff", System.Globalization.CultureInfo.InvariantCulture) + ".bin");
            using (Stream output = File.Create(file))
            {
                notification.Request.InputStream.CopyTo(output);
            }
            Logger.TraceInformation("Video upload of {0} bytes for unit {1}", new FileInfo(file).Length, notification.UnitId);
        }

        #endregion
    }
}
