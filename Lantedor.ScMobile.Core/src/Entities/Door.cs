/*
 * Data-contract model of a door, serialized as DoorModel. On top of the Entity base it holds lock,
 * open, maintenance and online flags, a status string and an optional override.
 */
using System;
using System.Runtime.Serialization;

namespace Lantedor.ScMobile.Core.Entities
{
    [DataContract(Name = "DoorModel", Namespace = "")]
    public class Door : Entity, IEntityCanFallOffline
    {
        #region Properties

        [DataMember(Name = "IsLocked")]
        public bool IsLocked { get; set; }

        [DataMember(Name = "IsOnline")]
        public bool IsOnline { get; set; }

        [DataMember(Name = "IsOpen")]
        public bool IsOpen { get; set; }

        [DataMember(Name = "MaintenanceMode")]
        public bool MaintenanceMode { get; set; }

        [DataMember(Name = "Override")]
        public DoorOverride Override { get; set; }

        [DataMember(Name = "Status")]
        public string Status { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Short form: all flags are false, status is empty and there is no override. The door
        /// therefore reads as unlocked, closed and offline until these are set.
        /// </summary>
        public Door(Guid guid, bool isSynchronized, bool isShared, bool isSharedOverride)
                    : base(guid, EntityType.Door, isSynchronized, isShared, isSharedOverride)
        {
            IsLocked = false;
            IsOpen = false;
            MaintenanceMode = false;
            Status = string.Empty;
        }

        /// <summary>
        /// The parameter named Override shadows the property, so the property is reached through
        /// this. Passing null stores a door with no override.
        /// </summary>
        public Door(Guid guid, String name, String status, bool isSynchronized, bool isShared, bool isSharedOverride, bool isLocked, bool isOpen, bool maintenanceMode, bool isOnline, DoorOverride Override)
         : base(guid, EntityType.Door, name, isSynchronized, isShared, isSharedOverride)
        {
            IsLocked = isLocked;
            IsOpen = isOpen;
            MaintenanceMode = maintenanceMode;
            IsOnline = isOnline;
            Status = status;
            this.Override = Override;
        }

        #endregion


    }
}
