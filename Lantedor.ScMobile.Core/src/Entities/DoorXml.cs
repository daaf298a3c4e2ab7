/*
 * XML-serializable form of a door element. Lock and open state arrive as string attributes,
 * maintenance mode and status arrive as elements, and read-only properties turn them into bools.
 * The override element is nullable.
 */
using System;
using System.Xml.Serialization;

namespace Lantedor.ScMobile.Core.Entities
{
    [XmlRoot("door", IsNullable = false)]
    public class DoorXml : EntityXml
    {
        #region Properties

        [XmlIgnore]
        public bool IsLocked => IsLockedAsString.Equals(bool.TrueString, StringComparison.OrdinalIgnoreCase);

        [XmlAttribute("isLocked")]
        public string IsLockedAsString { get; set; }

        /// <summary>
        /// True only when the status is "online" in any letter case; any other status, including an
        /// empty string, gives false.
        /// </summary>
        [XmlIgnore]
        public bool IsOnline => Status.Equals("online", StringComparison.OrdinalIgnoreCase);

        [XmlIgnore]
        public bool IsOpen => IsOpenAsString.Equals(bool.TrueString, StringComparison.OrdinalIgnoreCase);

        [XmlAttribute("isOpen")]
        public string IsOpenAsString { get; set; }

        [XmlIgnore]
        public bool MaintenanceMode => MaintenanceModeAsString.Equals(bool.TrueString, StringComparison.OrdinalIgnoreCase);

        [XmlElement("maintenanceMode", IsNullable = false)]
        public string MaintenanceModeAsString { get; set; }

        [XmlElement("override", typeof(DoorOverrideXml), IsNullable = true)]
        public DoorOverrideXml Override { get; set; }

        [XmlElement("status", IsNullable = false)]
        public string Status { get; set; }

        #endregion

        #region Constructors

        public DoorXml()
            : base(EntityType.Door)
        {
        }

        /// <summary>
        /// Sets every string to empty so that the derived flags, such as IsLocked and IsOnline,
        /// read false until real values are assigned. The parameterless form leaves these strings
        /// null.
        /// </summary>
        public DoorXml(Guid guid, bool isSynchronized, bool isShared, bool isSharedOverride)
                : base(guid, EntityType.Door, isSynchronized, isShared, isSharedOverride)
        {
            IsLockedAsString = string.Empty;
            IsOpenAsString = string.Empty;
            MaintenanceModeAsString = string.Empty;
            Status = string.Empty;
        }

        #endregion
    }
}
