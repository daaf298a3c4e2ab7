// Stand-in for the Security Center SDK (Lantedor.Sdk): the enumerations shared by the engine, its
// entities and the media classes.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lantedor.Sdk
{
    public enum EntityType
    {
        Area,
        Camera,
        Door,
        DoorSide,
        Alarm,
        User,
        Role
    }

    /// <summary>
    /// A privilege a user holds, identified by a Guid (the callers convert it to and from Guid). The data
    /// file lists a user's privileges by name in its privileges attribute ("All" gives every one).
    /// </summary>
    public sealed class SdkPrivilege
    {
        private static readonly List<SdkPrivilege> s_all = new List<SdkPrivilege>();

        public static readonly SdkPrivilege AllowVideo = new SdkPrivilege("AllowVideo", "c71ff2b6-9aff-4c9f-b1b0-2aaed1313ffa");
        public static readonly SdkPrivilege AllowPlaybackVideo = new SdkPrivilege("AllowPlaybackVideo", "4a24e42c-cca6-489a-9511-01ce0ea51d64");
        public static readonly SdkPrivilege ExportVideo = new SdkPrivilege("ExportVideo", "eb07c5bb-178c-4b6e-ae82-400ca5ad523a");
        public static readonly SdkPrivilege BasicPtzOperations = new SdkPrivilege("BasicPtzOperations", "66018ad6-6f93-43e3-867a-5f6f18d6161e");
        public static readonly SdkPrivilege UsePtzPresets = new SdkPrivilege("UsePtzPresets", "93708c0c-24fd-44b5-a820-1424fea490e8");
        public static readonly SdkPrivilege UsePtzPatterns = new SdkPrivilege("UsePtzPatterns", "e4a4f216-f500-4a6d-8a10-88b7a5955e53");
        public static readonly SdkPrivilege UsePtzSpecificCommands = new SdkPrivilege("UsePtzSpecificCommands", "ef134961-496c-4a95-ba27-eaf8ae1339ee");
        public static readonly SdkPrivilege AddBookmark = new SdkPrivilege("AddBookmark", "30dce6a1-0e51-495e-ab61-ebce175447ed");
        public static readonly SdkPrivilege RecordManually = new SdkPrivilege("RecordManually", "4f6c59e9-fd9b-47f1-988a-8df699cdcafa");
        public static readonly SdkPrivilege UnlockDoor = new SdkPrivilege("UnlockDoor", "6ae0cb7f-333a-46b8-98b8-690758e1d176");
        public static readonly SdkPrivilege SetDoorMaintenanceMode = new SdkPrivilege("SetDoorMaintenanceMode", "23e1e122-bad0-4005-9c3f-4255290541a3");
        public static readonly SdkPrivilege OverrideDoorUnlockSchedule = new SdkPrivilege("OverrideDoorUnlockSchedule", "217eba6e-2464-4f99-8647-174f287dbf9b");
        public static readonly SdkPrivilege AcknowledgeAlarms = new SdkPrivilege("AcknowledgeAlarms", "6dc2222c-2c26-467a-99bd-059d6a67a993");

        private SdkPrivilege(string name, string guid)
        {
            Name = name;
            Guid = new Guid(guid);
            s_all.Add(this);
        }

        public string Name { get; private set; }

        public Guid Guid { get; private set; }

        public static IList<SdkPrivilege> All
        {
            get { return s_all.AsReadOnly(); }
        }

        public static explicit operator Guid(SdkPrivilege privilege)
        {
            return privilege.Guid;
        }

        /// <summary>The privilege with this Guid.</summary>
        public static implicit operator SdkPrivilege(Guid guid)
        {
            var privilege = s_all.FirstOrDefault(p => p.Guid == guid);
            if (privilege == null)
            {
                throw new ArgumentException("No privilege " + guid, "guid");
            }
            return privilege;
        }

        /// <summary>The privilege with this name.</summary>
        public static SdkPrivilege Parse(string name)
        {
            var privilege = s_all.FirstOrDefault(p => p.Name == name);
            if (privilege == null)
            {
                throw new ArgumentException("No privilege " + name, "name");
            }
            return privilege;
        }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>PTZ commands a camera runs; arguments are given with each command (see PtzCoordinatesManager.ControlPtz).</summary>
    public enum PtzCommandType
    {
        StartPanTilt,
        StopPanTilt,
        StartZoom,
        StopZoom,
        SelectPreset,
        PtzActivateTourByIndex,
        AutoZoom,
        Center,
        GoHome,
        Flip,
        ControlPtzCoordinates,
        SetPtzCoordinates,
        AbsolutePositioning,
        ImageRelativePositioning
    }

    /// <summary>Types of the events the engine raises (Engine.EventReceived).</summary>
    public enum EventType
    {
        PtzActivated,
        PtzStopped,
        PtzZoomByUserStarted,
        PtzZoomByUserStopped,
        DoorManuallyUnlocked,
        DoorRelocked,
        DoorMaintenanceModeOn,
        DoorMaintenanceModeOff,
        DoorUnlockScheduleOverridden,
        DoorUnlockScheduleOverrideCancelled,
        AlarmTriggered,
        AlarmAcknowledged,
        CameraRecordingStarted,
        CameraRecordingStopped,
        BookmarkAdded
    }
}
