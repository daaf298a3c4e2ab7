using System;
using System.Collections.Generic;
using System.Globalization;
using Lantedor.Mobile.Common.Languages;
using Lantedor.Mobile.Resources;

namespace Lantedor.Mobile.Common
{
    /// <summary>The kinds of Security Center entities the mobile server shows.</summary>
    public enum SecurityCenterObjectType
    {
        [Enumeration(ResourceId = LanguageResourceId.ENTITY_UNKNOWN)] Unknown,
        [Enumeration(ResourceId = LanguageResourceId.ENTITY_ROOT)] Root,
        [Enumeration(ResourceId = LanguageResourceId.ENTITY_AREA)] Area,
        [Enumeration(ResourceId = LanguageResourceId.ENTITY_CAMERA)] Camera,
        [Enumeration(ResourceId = LanguageResourceId.ENTITY_DOOR)] Door,
        [Enumeration(ResourceId = LanguageResourceId.ENTITY_ALARM)] Alarm,
        [Enumeration(ResourceId = LanguageResourceId.ENTITY_DOORGROUP)] DoorGroup
    }

    /// <summary>The video an alarm shows first.</summary>
    public enum SecurityCenterVideoMode
    {
        Live,
        Playback
    }

}

namespace Lantedor.Mobile
{
    /// <summary>The name of an enumeration value.</summary>
    public static class Enum<T> where T : struct
    {
        public static string GetName(T value)
        {
            // System.Enum.GetName returns null for a value with no member, so the number is used
            // instead; (SecurityCenterObjectType)42 gives "42".
            return System.Enum.GetName(typeof(T), value) ?? value.ToString();
        }
    }
}

namespace Lantedor.Mobile.Common.Messages
{
    /// <summary>An entity of Security Center as the mobile server sends it.</summary>
    public interface ISecurityCenterObject
    {
        Guid Guid { get; }
        string Name { get; }
        bool IsOnline { get; }
        bool IsSynchronised { get; }
        bool IsShared { get; }
        bool IsSharedOverride { get; }
        SecurityCenterObjectType SecurityCenterObjectType { get; }
    }

    [Serializable]
    public abstract class SecurityCenterObject : ISecurityCenterObject
    {
        protected SecurityCenterObject(Guid guid, string name, SecurityCenterObjectType type)
        {
            Guid = guid;
            Name = name;
            SecurityCenterObjectType = type;
            // Entities start online. IsSynchronised, IsShared and IsSharedOverride start false.
            IsOnline = true;
        }

        /// <summary>
        /// The Guid is fixed by the constructor and can't change after that.
        /// </summary>
        public Guid Guid { get; private set; }
        public string Name { get; set; }
        public bool IsOnline { get; set; }
        public bool IsSynchronised { get; set; }
        public bool IsShared { get; set; }
        public bool IsSharedOverride { get; set; }
        public SecurityCenterObjectType SecurityCenterObjectType { get; private set; }
    }

    /// <summary>The role that owns an area (directory or a federation).</summary>
    public enum RoleType
    {
        None,
        Directory,
        Federation
    }

    [Serializable]
    public class Area : SecurityCenterObject
    {
        public Area(Guid guid, string name) : base(guid, name, SecurityCenterObjectType.Area) { }

        public bool IsFederatedDirectory { get; set; }
        public RoleType RoleType { get; set; }
    }

    /// <summary>The definition of a custom field of an entity.</summary>
    [Serializable]
    public class CustomFieldDefinition
    {
        public CustomFieldDefinition(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    /// <summary>A custom field of an entity and its value.</summary>
    [Serializable]
    public class CustomFieldValue
    {
        public CustomFieldValue(CustomFieldDefinition customField, object value)
        {
            CustomField = customField;
            Value = value;
        }

        public CustomFieldDefinition CustomField { get; private set; }
        public object Value { get; private set; }
    }

    /// <summary>An image custom field value.</summary>
    [Serializable]
    public class ImageWithGuid
    {
        public ImageWithGuid(Guid guid, System.Drawing.Image image)
        {
            Guid = guid;
            Image = image;
        }

        public Guid Guid { get; private set; }
        public System.Drawing.Image Image { get; private set; }
    }

    [Serializable]
    public class Camera : SecurityCenterObject
    {
        public Camera(Guid guid, string name) : base(guid, name, SecurityCenterObjectType.Camera)
        {
            // Starts as an empty array rather than null, so a camera without custom fields can be
            // enumerated directly. The setter can still put null here.
            CustomFields = new CustomFieldValue[0];
        }

        public bool CanStreamH264 { get; set; }
        public bool IsPtz { get; set; }
        public bool IsGhostCamera { get; set; }
        public CustomFieldValue[] CustomFields { get; set; }
    }

    /// <summary>A temporary change of a door's unlock schedule.</summary>
    [Serializable]
    public class DoorScheduleOverride
    {
        public bool IsUnlocking { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
    }

    [Serializable]
    public class Door : SecurityCenterObject
    {
        public Door(Guid guid, string name) : base(guid, name, SecurityCenterObjectType.Door) { }

        public bool IsLocked { get; set; }
        public bool IsOpen { get; set; }
        public bool UnlockedForMaintenance { get; set; }
        public DoorScheduleOverride AutoUnlockOverride { get; set; }
    }

    /// <summary>A side of a door with the cameras attached to it.</summary>
    [Serializable]
    public class DoorSide : SecurityCenterObject
    {
        /// <summary>
        /// No member of SecurityCenterObjectType stands for a door side, so it is typed Unknown.
        /// </summary>
        public DoorSide(Guid guid, string name, IEnumerable<ISecurityCenterObject> children) : base(guid, name, SecurityCenterObjectType.Unknown)
        {
            // The children are copied into a new list, so later changes to the caller's sequence
            // don't show here. Null gives an empty list.
            Children = new List<ISecurityCenterObject>(children ?? new ISecurityCenterObject[0]);
        }

        public IEnumerable<ISecurityCenterObject> Children { get; private set; }
    }

    [Serializable]
    public class Alarm : SecurityCenterObject
    {
        public Alarm(Guid guid, string name) : base(guid, name, SecurityCenterObjectType.Alarm) { }

        /// <summary>
        /// The default is Live, the enum's zero value, until this is set.
        /// </summary>
        public SecurityCenterVideoMode DefaultVideoMode { get; set; }

        /// <summary>Seconds of video before the trigger shown in playback mode.</summary>
        public int PlaybackPreTriggerTime { get; set; }
    }

    /// <summary>One raising of an alarm.</summary>
    [Serializable]
    public class AlarmInstance
    {
        public AlarmInstance(Alarm alarm, int instanceId)
        {
            Alarm = alarm;
            InstanceId = instanceId;
        }

        public Alarm Alarm { get; private set; }
        public int InstanceId { get; private set; }
        /// <summary>When the alarm was acknowledged; DateTime.MinValue while it is not.</summary>
        public DateTime AckedTime { get; set; }
        public ISecurityCenterObject TriggerEntity { get; set; }
        public DateTime TriggerTime { get; set; }
        public IEnumerable<ISecurityCenterObject> AttachedEntities { get; set; }
        /// <summary>The language resource of the event that triggered the alarm.</summary>
        public LanguageResourceInfo TriggerEvent { get; set; }

        public string EventType(CultureInfo culture)
        {
            // With no trigger event the result is an empty string, not the "#id" text that
            // StringManager gives for a missing resource.
            return TriggerEvent == null ? string.Empty : StringManager.GetString(culture, TriggerEvent.LanguageResourceCode, TriggerEvent.Parameters);
        }
    }

    /// <summary>What the user may do with a camera.</summary>
    [Serializable]
    public class CameraContent
    {
        public CameraContent(bool canAddBookmark, bool canExecuteBasicPtzOperations, bool canRecordManually, bool canUsePresets,
            bool canUseSpecificCommands, bool canViewPlayback, bool hasAllowVideoPrivilege, bool supportCenterOnClick)
        {
            CanAddBookmark = canAddBookmark;
            CanExecuteBasicPtzOperations = canExecuteBasicPtzOperations;
            CanRecordManually = canRecordManually;
            CanUsePresets = canUsePresets;
            CanUseSpecificCommands = canUseSpecificCommands;
            CanViewPlayback = canViewPlayback;
            HasAllowVideoPrivilege = hasAllowVideoPrivilege;
            SupportCenterOnClick = supportCenterOnClick;
        }

        public bool CanAddBookmark { get; private set; }
        public bool CanExecuteBasicPtzOperations { get; private set; }
        public bool CanRecordManually { get; private set; }
        public bool CanUsePresets { get; private set; }
        public bool CanUseSpecificCommands { get; private set; }
        public bool CanViewPlayback { get; private set; }
        public bool HasAllowVideoPrivilege { get; private set; }
        public bool SupportCenterOnClick { get; private set; }
    }

    /// <summary>Something that happened on a door, for the door event stream.</summary>
    [Serializable]
    public class DoorEventNotification
    {
        public Door Door { get; set; }
        /// <summary>The event's name; null when only the door's state is sent.</summary>
        public LanguageResourceInfo Name { get; set; }
        public LanguageResourceInfo Details { get; set; }
        public DateTime Timestamp { get; set; }
        public Guid DoorSide { get; set; }
        public byte[] Image { get; set; }
        /// <summary>False when the stream must end (door removed, session closed).</summary>
        public bool Streaming { get; set; }
    }

    /// <summary>
    /// The values are bits and can be combined; Online | Offline is 3.
    /// </summary>
    [Flags]
    public enum EntityFilters
    {
        None = 0,
        Online = 1,
        Offline = 2,
        Template = 4
    }

    [Flags]
    public enum CameraFilters
    {
        None = 0,
        /// <summary>
        /// Template has the same value, 4, as EntityFilters.Template.
        /// </summary>
        Template = 4
    }

    /// <summary>A type of entity asked for, with its filters.</summary>
    [Serializable]
    public class EntityTypeDefinition
    {
        public EntityTypeDefinition(SecurityCenterObjectType entityType, byte[] data)
        {
            EntityType = entityType;
            Data = data;
        }

        public SecurityCenterObjectType EntityType { get; private set; }
        public byte[] Data { get; private set; }
        public EntityFilters Filters { get; set; }

        /// <summary>
        /// Only EntityType counts for equality; Data and Filters are ignored. A HashSet therefore
        /// keeps one definition per entity type, the first one added.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as EntityTypeDefinition;
            return other != null && other.EntityType == EntityType;
        }

        public override int GetHashCode()
        {
            // This must hash the same field that Equals compares, or equal definitions could land
            // in different buckets.
            return EntityType.GetHashCode();
        }
    }

    /// <summary>How far the user's access reaches when an entity is read.</summary>
    public enum AccessLevelType
    {
        Full,
        LimitedToMaps
    }

    public enum AlarmActionType
    {
        Acknowledge,
        AlternateAcknowledge,
        ForwardAlarm
    }

    public enum VideoControlType
    {
        Play,
        Pause,
        Seek,
        JumpBack,
        JumpForward,
        LiveView,
        /// <summary>
        /// The aliases share the value of their target. A switch can't have both GoTo and Seek as
        /// case labels, and GetName may return either name for that value.
        /// </summary>
        GoTo = Seek,
        SpecificTime = Seek,
        Backward = JumpBack,
        Forward = JumpForward,
        SwitchToLive = LiveView
    }
}
