/*
 * XML-serializable form of a camera element. Ghost and PTZ arrive as string attributes, status and
 * streaming types arrive as elements, and read-only properties turn those strings into bools.
 */
using System;
using System.Xml.Serialization;

namespace Lantedor.ScMobile.Core.Entities
{
    [XmlRoot("camera", IsNullable = false)]
    public class CameraXml : EntityXml
    {
        #region Properties

        /// <summary>
        /// Any value other than a case-insensitive "true", including an empty string, reads as
        /// false.
        /// </summary>
        [XmlIgnore]
        public bool IsGhost => IsGhostAsString.Equals(bool.TrueString, StringComparison.OrdinalIgnoreCase);

        [XmlAttribute("isGhost")]
        public string IsGhostAsString { get; set; }

        /// <summary>
        /// Online is derived from the status text and is true only for "online" in any letter case,
        /// such as "ONLINE". A status of "offline" or an empty string gives false.
        /// </summary>
        [XmlIgnore]
        public bool IsOnline => Status.Equals("online", StringComparison.OrdinalIgnoreCase);

        [XmlIgnore]
        public bool IsPtz => IsPtzAsString.Equals(bool.TrueString, StringComparison.OrdinalIgnoreCase);

        [XmlAttribute("isPtz")]
        public string IsPtzAsString { get; set; }

        [XmlElement("status", IsNullable = false)]
        public string Status { get; set; }

        [XmlElement("streamingTypes", IsNullable = true)]
        public string StreamingTypes { get; set; }

        #endregion

        #region Constructors

        public CameraXml()
            : base(EntityType.Camera)
        {
        }

        public CameraXml(Guid guid, bool isSynchronized, bool isShared, bool isSharedOverride)
            : base(guid, EntityType.Camera, isSynchronized, isShared, isSharedOverride)
        {
            IsPtzAsString = string.Empty;
            IsGhostAsString = string.Empty;
            Status = string.Empty;
        }

        public CameraXml(Guid guid, bool isSynchronized, bool isShared, bool isSharedOverride, bool isPtz)
            : base(guid, EntityType.Camera, isSynchronized, isShared, isSharedOverride)
        {
            // Writes "true" for a PTZ camera and an empty string otherwise, so IsPtz reads back
            // the value passed in.
            IsPtzAsString = isPtz ? "true" : string.Empty;
            IsGhostAsString = string.Empty;
            Status = string.Empty;
        }

        #endregion
    }
}
