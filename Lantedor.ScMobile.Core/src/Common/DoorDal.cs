using System;
using System.Runtime.Serialization;
using Lantedor.ScMobile.Core.Entities;

namespace Lantedor.ScMobile.Core.Common
{
    /// <summary>
    /// The door DAL
    /// </summary>
    [DataContract(Name="DoorModel", Namespace="")]
    public class DoorDal : EntityDal
    {
        #region public member
        /// <summary>
        /// Get/Set the IsLocked state
        /// </summary>
        [DataMember(Name = "IsLocked")]
        public bool IsLocked { get; set; }

        /// <summary>
        /// Get/Set the IsOnline state
        /// </summary>
        [DataMember(Name = "IsOnline")]
        public bool IsOnline { get; set; }

        /// <summary>
        /// Get/Set the IsOpen state
        /// </summary>
        [DataMember(Name = "IsOpen")]
        public bool IsOpen { get; set; }

        /// <summary>
        /// Get/Set the MaintenanceMode state
        /// </summary>
        [DataMember(Name = "MaintenanceMode")]
        public bool MaintenanceMode { get; set; }

        /// <summary>
        /// Get/Set the Override value
        /// </summary>
        [DataMember(Name = "Override")]
        public DoorOverride Override { get; set; }
        /// <summary>
        /// Get/Set the door status
        /// </summary>
        [DataMember(Name = "Status")]
        public string Status { get; set; }
        #endregion

        #region constructor

        /// <summary>
        /// Build an empty door
        /// </summary>
        public DoorDal(Guid guid, bool isSynchronized, bool isShared, bool isSharedOverride)
            : base(guid, EntityTypeDal.Door, isSynchronized, isShared, isSharedOverride)
        {
            // With this constructor IsOnline stays false, Override stays at its type default and
            // Name is null. Deserialized doors skip this constructor entirely.
            IsLocked = false;
            IsOpen = false;
            MaintenanceMode = false;
            Status = string.Empty;
        }

        /// <summary>
        /// Build door with the given parameters
        /// </summary>
        public DoorDal(Guid guid, string name, string status, bool isSynchronized, bool isShared, bool isSharedOverride, bool isLocked, bool isOpen, bool maintenanceMode, bool isOnline, DoorOverride Override)
            : base(guid, EntityTypeDal.Door, name, isSynchronized, isShared, isSharedOverride)
        {
            IsLocked = isLocked;
            IsOpen = isOpen;
            MaintenanceMode = maintenanceMode;
            IsOnline = isOnline;
            Status = status;
            // The parameter named Override hides the property, so "this." is required; without it
            // the parameter is assigned to itself and the property is never set.
            this.Override = Override;
        }
        #endregion
    }
}
