/*
 * Reads doorInfo XML that holds three permission elements. XmlSerializer fills each string
 * property, and that property's setter keeps the raw text and also sets a matching boolean field,
 * which the read-only boolean properties expose. Only a case-insensitive "true" yields true; any
 * other text, an empty element or a missing element gives false. The constructor with three
 * booleans sets only the boolean fields and leaves the string properties null.
 */
using System;
using System.Xml.Serialization;

namespace Lantedor.ScMobile.Core.RestCommands.Xml.Door
{
    /// <summary>
    /// This class wraps the command result of doorinfo
    /// </summary>
    [XmlRoot("doorInfo", IsNullable = false)]
    public class DoorInfoCommandResultXml
    {
        /// <summary>
        /// Each boolean field is derived from the string field that follows it, and only that
        /// string's setter or the constructor changes it.
        /// </summary>
        private bool m_canExplicitlyUnlockDoor;
        private string m_canExplicitlyUnlockDoorString;
        private bool m_canOverrideUnlockSchedules;
        private string m_canOverrideUnlockSchedulesString;
        private bool m_canChangeMaintenanceMode;
        private string m_canChangeMaintenanceModeString;

        [XmlIgnore]
        public bool CanExplicitlyUnlockDoor
        {
            get { return m_canExplicitlyUnlockDoor; }
        }

        [XmlElement("canExplicitlyUnlockDoor", typeof(string), IsNullable = false)]
        public string CanExplicitlyUnlockDoorAsString
        {
            get { return m_canExplicitlyUnlockDoorString; }

            set
            {
                m_canExplicitlyUnlockDoorString = value;
                // For example, "True" or "TRUE" give true, while "1", "yes" or " true" with a
                // leading space give false.
                if (!string.IsNullOrEmpty(value) && value.Equals("true", StringComparison.OrdinalIgnoreCase))
                {
                    m_canExplicitlyUnlockDoor = true;
                }
                else
                {
                    m_canExplicitlyUnlockDoor = false;
                }
            }
        }

        [XmlIgnore]
        public bool CanOverrideUnlockSchedules
        {
            get { return m_canOverrideUnlockSchedules; }
        }

        [XmlElement("canOverrideUnlockSchedules", typeof(string), IsNullable = false)]
        public string CanOverrideUnlockSchedulesAsString
        {
            get { return m_canOverrideUnlockSchedulesString; }

            set
            {
                m_canOverrideUnlockSchedulesString = value;
                if (!string.IsNullOrEmpty(value) && value.Equals("true", StringComparison.OrdinalIgnoreCase))
                {
                    m_canOverrideUnlockSchedules = true;
                }
                else
                {
                    m_canOverrideUnlockSchedules = false;
                }
            }
        }

        [XmlIgnore]
        public bool CanChangeMaintenanceMode
        {
            get { return m_canChangeMaintenanceMode; }
        }

        [XmlElement("canChangeMaintenanceMode", typeof(string), IsNullable = false)]
        public string CanChangeMaintenanceModeAsString
        {
            get { return m_canChangeMaintenanceModeString; }

            set
            {
                m_canChangeMaintenanceModeString = value;
                if (!string.IsNullOrEmpty(value) && value.Equals("true", StringComparison.OrdinalIgnoreCase))
                {
                    m_canChangeMaintenanceMode = true;
                }
                else
                {
                    m_canChangeMaintenanceMode = false;
                }
            }
        }

        public DoorInfoCommandResultXml()
        { }

        /// <summary>
        /// The strings stay null here, so serializing an object built this way writes no permission
        /// elements and its boolean values are lost.
        /// </summary>
        public DoorInfoCommandResultXml(bool canExplicitlyUnlockDoor, bool canOverrideUnlockSchedules, bool canChangeMaintenanceMode)
        {
            m_canExplicitlyUnlockDoor = canExplicitlyUnlockDoor;
            m_canOverrideUnlockSchedules = canOverrideUnlockSchedules;
            m_canChangeMaintenanceMode = canChangeMaintenanceMode;
        }
    }
}
