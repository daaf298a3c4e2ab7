using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Lantedor.ScMobile.Core.Entities;

namespace Lantedor.ScMobile.Core.Common
{
    /// <summary>
    /// The camera DAL
    /// </summary>
    [DataContract(Name="CameraModel", Namespace="")]
    public class CameraDal : EntityDal
    {
        #region public member
        /// <summary>
        /// Get/Set the IsGhost state
        /// </summary>
        [DataMember(Name = "IsGhost")]
        public bool IsGhost { get; set; }

        /// <summary>
        /// Get/Set the IsOnline state
        /// </summary>
        [DataMember(Name = "IsOnline")]
        public bool IsOnline { get; set; }

        /// <summary>
        /// Get/Set the IsPtz state
        /// </summary>
        [DataMember(Name = "IsPtz")]
        public bool IsPtz { get; set; }

        /// <summary>
        /// Get/Set the camera status
        /// </summary>
        [DataMember(Name = "Status")]
        public string Status { get; set; }

        /// <summary>
        /// Get/Set the camera streaming type
        /// </summary>
        [DataMember(Name = "StreamingTypes")]
        public string StreamingTypes { get; set; }
        #endregion

        #region constructor

        /// <summary>
        /// Build an empty camera
        /// </summary>
        public CameraDal()
        {
        }

        /// <summary>
        /// Build an empty camera
        /// </summary>
        public CameraDal(Guid guid, bool isSynchronized, bool isShared, bool isSharedOverride)
            : base(guid, EntityTypeDal.Camera, isSynchronized, isShared, isSharedOverride)
        {
            // With this constructor IsOnline stays false, StreamingTypes and Name stay null. These
            // defaults hold only for cameras built in code, since DataContractSerializer skips
            // constructors and leaves absent members at their type defaults.
            IsPtz = false;
            IsGhost = false;
            Status = string.Empty;
        }

        /// <summary>
        /// Build camera with the given parameters
        /// </summary>
        public CameraDal(Guid guid, bool isSynchronized, bool isShared, bool isSharedOverride, bool isPtz)
            : base(guid, EntityTypeDal.Camera, isSynchronized, isShared, isSharedOverride)
        {
            // Same defaults as the constructor above, except that IsPtz comes from the caller.
            IsPtz = isPtz;
            IsGhost = false;
            Status = string.Empty;
        }

        /// <summary>
        /// Build camera with the given parameters
        /// </summary>
        public CameraDal(Guid guid, string name, string status, string streamingTypes, bool isSynchronized, bool isShared, bool isSharedOverride, bool isPtz, bool isGhost, bool isOnline)
            : base(guid, EntityTypeDal.Camera, name, isSynchronized, isShared, isSharedOverride)
        {
            // The only camera constructor that sets Name; the others leave it null.
            IsPtz = isPtz;
            IsGhost = isGhost;
            IsOnline = isOnline;
            Status = status;
            StreamingTypes = streamingTypes;
        }
        #endregion
    }
}
