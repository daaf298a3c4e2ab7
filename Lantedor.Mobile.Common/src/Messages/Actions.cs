using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Lantedor.Mobile.Common.Ccr;

namespace Lantedor.Mobile.Common.Messages
{
    /// <summary>Reads one entity as the user may see it.</summary>
    [Serializable]
    public class GetEntityAction : ActionMessage<ISecurityCenterObject, SecurityCenterException>
    {
        /// <summary>
        /// Without an access level, Full is asked for.
        /// </summary>
        public GetEntityAction(Guid userId, Guid entityGuid, SecurityCenterObjectType entityType)
            : this(userId, entityGuid, entityType, AccessLevelType.Full)
        {
        }

        public GetEntityAction(Guid userId, Guid entityGuid, SecurityCenterObjectType entityType, AccessLevelType accessLevel)
        {
            UserId = userId;
            EntityGuid = entityGuid;
            EntityType = entityType;
            AccessLevel = accessLevel;
        }

        public Guid UserId { get; private set; }
        public Guid EntityGuid { get; private set; }
        public SecurityCenterObjectType EntityType { get; private set; }
        public AccessLevelType AccessLevel { get; private set; }
    }

    /// <summary>Reads what the user may do with an entity (a <see cref="CameraContent"/> for a camera).</summary>
    [Serializable]
    public class GetEntityContentAction : ActionMessage<object, SecurityCenterException>
    {
        public GetEntityContentAction(Guid userId, Guid entityGuid, SecurityCenterObjectType entityType)
        {
            UserId = userId;
            EntityGuid = entityGuid;
            EntityType = entityType;
        }

        public Guid UserId { get; private set; }
        public Guid EntityGuid { get; private set; }
        public SecurityCenterObjectType EntityType { get; private set; }
    }

    /// <summary>Lists the members of an area (or of the root) of the requested types.</summary>
    [Serializable]
    public class GetChildrenEntitiesAction : ActionMessage<IEnumerable<ISecurityCenterObject>, SecurityCenterException>
    {
        public GetChildrenEntitiesAction(Guid userId, Guid parentGuid, SecurityCenterObjectType parentType, IEnumerable<EntityTypeDefinition> typeDefinitions)
        {
            UserId = userId;
            ParentGuid = parentGuid;
            ParentType = parentType;
            // ToArray takes a copy now, so later changes to the source are not seen and a lazy
            // query runs only once, here. A null sequence throws ArgumentNullException.
            TypeDefinitions = typeDefinitions.ToArray();
        }

        public Guid UserId { get; private set; }
        public Guid ParentGuid { get; private set; }
        public SecurityCenterObjectType ParentType { get; private set; }
        public EntityTypeDefinition[] TypeDefinitions { get; private set; }
    }

    /// <summary>Finds the entities of the requested types whose name contains a text, under a parent.</summary>
    [Serializable]
    public class SearchEntitiesAction : ActionMessage<IEnumerable<ISecurityCenterObject>, SecurityCenterException>
    {
        public SearchEntitiesAction(Guid userId, string name, IEnumerable<EntityTypeDefinition> typeDefinitions, Guid parentGuid)
        {
            UserId = userId;
            Name = name;
            // Copied into an array now, as in GetChildrenEntitiesAction.
            TypeDefinitions = typeDefinitions.ToArray();
            ParentGuid = parentGuid;
        }

        public Guid UserId { get; private set; }
        public string Name { get; private set; }
        public EntityTypeDefinition[] TypeDefinitions { get; private set; }
        public Guid ParentGuid { get; private set; }
    }

    /// <summary>Lists a door's sides with the cameras attached to each.</summary>
    [Serializable]
    public class GetAttachedEntitiesForDoorAction : ActionMessage<IEnumerable<DoorSide>, SecurityCenterException>
    {
        /// <summary>
        /// Takes the session user itself rather than a user id, unlike the other entity actions.
        /// </summary>
        public GetAttachedEntitiesForDoorAction(Guid doorGuid, SessionUser user)
        {
            DoorGuid = doorGuid;
            User = user;
        }

        public Guid DoorGuid { get; private set; }
        public SessionUser User { get; private set; }
    }

    /// <summary>One action on an alarm instance.</summary>
    [Serializable]
    public class DoAlarmAction
    {
        /// <summary>
        /// Not an ActionMessage itself; it is one item of DoMultipleAlarmActions.
        /// </summary>
        public DoAlarmAction(Guid userId, Guid alarmGuid, int instanceId, AlarmActionType actionType)
        {
            UserId = userId;
            AlarmGuid = alarmGuid;
            InstanceId = instanceId;
            ActionType = actionType;
        }

        public Guid UserId { get; private set; }
        public Guid AlarmGuid { get; private set; }
        public int InstanceId { get; private set; }
        public AlarmActionType ActionType { get; private set; }
    }

    [Serializable]
    public class DoMultipleAlarmActions : ActionMessage<ActionDone, SecurityCenterException>
    {
        public DoMultipleAlarmActions(IEnumerable<DoAlarmAction> actions)
        {
            // Copied now. A null sequence throws ArgumentNullException.
            Actions = actions.ToArray();
        }

        /// <summary>
        /// An array argument binds to this overload and is kept as given, not copied, so later
        /// writes to that array show here.
        /// </summary>
        public DoMultipleAlarmActions(params DoAlarmAction[] actions)
        {
            Actions = actions;
        }

        public DoAlarmAction[] Actions { get; private set; }
    }

    [Serializable]
    public class GetAlarmInstanceDetailsAction : ActionMessage<AlarmInstance, SecurityCenterException>
    {
        public GetAlarmInstanceDetailsAction(Guid userId, int instanceId)
        {
            UserId = userId;
            InstanceId = instanceId;
        }

        public Guid UserId { get; private set; }
        public int InstanceId { get; private set; }
    }

    [Serializable]
    public class GetUnacknowledgedAlarmInstances : ActionMessage<IEnumerable<AlarmInstance>, SecurityCenterException>
    {
        public GetUnacknowledgedAlarmInstances(Guid userId)
        {
            UserId = userId;
        }

        public Guid UserId { get; private set; }
    }

    [Serializable]
    public class CameraStartRecordingAction : ActionMessage<ActionDone, SecurityCenterException>
    {
        public CameraStartRecordingAction(Guid userId, Guid cameraGuid, bool onlyIfNotRecording)
        {
            UserId = userId;
            CameraGuid = cameraGuid;
            OnlyIfNotRecording = onlyIfNotRecording;
        }

        public Guid UserId { get; private set; }
        public Guid CameraGuid { get; private set; }
        /// <summary>False to force a new recording even when the camera records already.</summary>
        public bool OnlyIfNotRecording { get; private set; }
    }

    [Serializable]
    public class AddCameraBookmarkAction : ActionMessage<ActionDone, SecurityCenterException>
    {
        /// <summary>
        /// The timestamp is stored as given; its Kind is neither checked nor converted.
        /// </summary>
        public AddCameraBookmarkAction(Guid userId, Guid cameraGuid, DateTime timestampUtc, string message)
        {
            UserId = userId;
            CameraGuid = cameraGuid;
            TimestampUtc = timestampUtc;
            Message = message;
        }

        public Guid UserId { get; private set; }
        public Guid CameraGuid { get; private set; }
        public DateTime TimestampUtc { get; private set; }
        public string Message { get; private set; }
    }

    /// <summary>An action on a door done for a user.</summary>
    [Serializable]
    public abstract class DoorAction : ActionMessage<ActionDone, SecurityCenterException>
    {
        protected DoorAction(Guid userId, Guid doorGuid)
        {
            UserId = userId;
            DoorGuid = doorGuid;
        }

        public Guid UserId { get; private set; }
        public Guid DoorGuid { get; private set; }
    }

    [Serializable]
    public class DoorUnlockAction : DoorAction
    {
        public DoorUnlockAction(Guid userId, Guid doorGuid) : base(userId, doorGuid) { }
    }

    [Serializable]
    public class DoorMaintenanceModeAction : DoorAction
    {
        public DoorMaintenanceModeAction(Guid userId, Guid doorGuid, bool activate) : base(userId, doorGuid)
        {
            Activate = activate;
        }

        public bool Activate { get; private set; }
    }

    /// <summary>Locks or unlocks a door for a while, against its schedule: from start to end, or for a duration from now.</summary>
    [Serializable]
    public class DoorOverrideLockingScheduleAction : DoorAction
    {
        /// <summary>
        /// This form leaves Duration null.
        /// </summary>
        public DoorOverrideLockingScheduleAction(Guid userId, Guid doorGuid, bool locked, DateTime startTime, DateTime endTime) : base(userId, doorGuid)
        {
            Locked = locked;
            StartTime = startTime;
            EndTime = endTime;
        }

        /// <summary>
        /// This form leaves StartTime and EndTime null, so HasValue tells the two forms apart.
        /// </summary>
        public DoorOverrideLockingScheduleAction(Guid userId, Guid doorGuid, bool locked, TimeSpan duration) : base(userId, doorGuid)
        {
            Locked = locked;
            Duration = duration;
        }

        public bool Locked { get; private set; }
        public DateTime? StartTime { get; private set; }
        public DateTime? EndTime { get; private set; }
        public TimeSpan? Duration { get; private set; }
    }

    [Serializable]
    public class DoorCancelOverrideAction : DoorAction
    {
        public DoorCancelOverrideAction(Guid userId, Guid doorGuid) : base(userId, doorGuid) { }
    }

    /// <summary>Starts sending a door's events to a port (the door event stream).</summary>
    public class StartDoorStreamingEventAction : ActionMessage<ActionDone, SecurityCenterException>
    {
        public StartDoorStreamingEventAction(Guid doorGuid, Session session, MessagePort<DoorEventNotification> eventPort)
        {
            DoorGuid = doorGuid;
            Session = session;
            EventPort = eventPort;
        }

        public Guid DoorGuid { get; private set; }
        public Session Session { get; private set; }
        public MessagePort<DoorEventNotification> EventPort { get; private set; }
    }

    public class StopDoorStreamingEventNotification
    {
        /// <summary>
        /// Not [Serializable], because it holds the port object itself.
        /// </summary>
        public StopDoorStreamingEventNotification(Guid doorGuid, MessagePort<DoorEventNotification> eventPort)
        {
            DoorGuid = doorGuid;
            EventPort = eventPort;
        }

        public Guid DoorGuid { get; private set; }
        public MessagePort<DoorEventNotification> EventPort { get; private set; }
    }

    /// <summary>Picks the streaming port a new video stream goes to; the result is the port.</summary>
    [Serializable]
    public class LoadBalanceMobileStreamAction : ActionMessage<int, MobileStoreException>
    {
    }

    /// <summary>A playback control of a client's video stream.</summary>
    [Serializable]
    public class PlaybackActionNotification
    {
        /// <summary>
        /// Parameter is not set here; set it after construction for a seek.
        /// </summary>
        public PlaybackActionNotification(SessionInfo session, Guid instanceId, VideoControlType controlType)
        {
            SessionInfo = session;
            InstanceId = instanceId;
            VideoControlType = controlType;
        }

        public SessionInfo SessionInfo { get; private set; }
        public Guid InstanceId { get; private set; }
        public VideoControlType VideoControlType { get; private set; }
        /// <summary>The time to seek to (UTC) for a seek.</summary>
        public object Parameter { get; set; }

        public override string ToString()
        {
            // A null Parameter prints as empty.
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "PlaybackActionNotification {0} {1} {2}", InstanceId, VideoControlType, Parameter);
        }
    }

    /// <summary>Asks whether the device may upload video (it needs a Security Center unit).</summary>
    public class StartUploadMobileVideoStreamAction : ActionMessage<Guid, MobileStreamingException>
    {
        /// <summary>
        /// Not [Serializable], because it carries the live session.
        /// </summary>
        public StartUploadMobileVideoStreamAction(Session session)
        {
            Session = session;
        }

        public Session Session { get; private set; }
    }

    /// <summary>A video upload from a device, to hand to its Security Center unit.</summary>
    public class UploadMobileVideoStreamNotification
    {
        /// <summary>
        /// Holds the live HttpListenerRequest, so its body can be read only while that connection
        /// is open, and the notification is not [Serializable].
        /// </summary>
        public UploadMobileVideoStreamNotification(Guid unitId, HttpListenerRequest request)
        {
            UnitId = unitId;
            Request = request;
        }

        public Guid UnitId { get; private set; }
        public HttpListenerRequest Request { get; private set; }
    }
}
