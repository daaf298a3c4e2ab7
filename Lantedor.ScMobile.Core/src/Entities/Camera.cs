/*
 * Data-contract model of a camera, serialized as CameraModel, with ghost, online and PTZ flags and
 * status and streaming-type strings on top of the Entity base. The constructors differ in how much
 * they set. The short ones fix ghost to false and status to empty. Only the full one fills name,
 * online state and streaming types.
 */
using System;
using System.Runtime.Serialization;

namespace Lantedor.ScMobile.Core.Entities
{
    [DataContract(Name = "CameraModel", Namespace = "")]
    public class Camera : Entity, IEntityCanFallOffline
    {
        #region Properties

        [DataMember(Name = "IsGhost")]
        public bool IsGhost { get; set; }

        [DataMember(Name = "IsOnline")]
        public bool IsOnline { get; set; }

        [DataMember(Name = "IsPtz")]
        public bool IsPtz { get; set; }

        [DataMember(Name = "Status")]
        public string Status { get; set; }

        [DataMember(Name = "StreamingTypes")]
        public string StreamingTypes { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Sets nothing, so every property keeps its type default, and Status and StreamingTypes
        /// stay null.
        /// </summary>
        public Camera()
        {
        }

        public Camera(Guid guid, bool isSynchronized, bool isShared, bool isSharedOverride)
            : base(guid, EntityType.Camera, isSynchronized, isShared, isSharedOverride)
        {
            IsPtz = false;
            IsGhost = false;
            Status = string.Empty;
        }

        /// <summary>
        /// Same as the four-argument form, except that the PTZ flag comes from the caller. IsOnline
        /// stays false and StreamingTypes stays null.
        /// </summary>
        public Camera(Guid guid, bool isSynchronized, bool isShared, bool isSharedOverride, bool isPtz)
            : base(guid, EntityType.Camera, isSynchronized, isShared, isSharedOverride)
        {
            IsPtz = isPtz;
            IsGhost = false;
            Status = string.Empty;
        }

        public Camera(Guid guid, String name, String status, String streamingTypes, bool isSynchronized, bool isShared, bool isSharedOverride, bool isPtz, bool isGhost, bool isOnline)
            : base(guid, EntityType.Camera, name, isSynchronized, isShared, isSharedOverride)
        {
            IsPtz = isPtz;
            IsGhost = isGhost;
            IsOnline = isOnline;

            Status = status;
            StreamingTypes = streamingTypes;
        }

        #endregion
    }
}
