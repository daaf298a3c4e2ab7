/*
 * Models a timed door override in two parallel forms: data-contract DoorOverride and DurationInfo,
 * and XML DoorOverrideXml and DurationInfoXml. An override is either a start-and-end window or a
 * duration in minutes. Each constructor fills one shape and leaves the other at its default, so a
 * reader must check which one is set. The XML form stores the lock flag as text and derives the
 * bool from it.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Lantedor.ScMobile.Core.Entities
{
    [DataContract(Name = "DoorOverrideModel", Namespace = "")]
    public class DoorOverride
    {
        #region Properties

        [DataMember(Name = "Duration")]
        public DurationInfo Duration { get; set; }

        [DataMember(Name = "EndTime")]
        public DateTime EndTime { get; set; }

        [DataMember(Name = "IsLocked")]
        public bool IsLocked { get; set; }

        [DataMember(Name = "StartTime")]
        public DateTime StartTime { get; set; }

        #endregion

        #region Constructors

        public DoorOverride()
        {
            IsLocked = false;
        }

        public DoorOverride(DateTime start, DateTime end, bool isLocked)
        {
            StartTime = start;
            EndTime = end;
            IsLocked = isLocked;
        }

        /// <summary>
        /// Duration-only override with units fixed to "minutes": for example, 30 gives Units
        /// "minutes" and OverrideDuration 30. StartTime and EndTime stay at DateTime.MinValue.
        /// </summary>
        public DoorOverride(int durationInMinutes, bool isLocked)
        {
            DurationInfo durationInfo = new DurationInfo("minutes", durationInMinutes);
            Duration = durationInfo;
            IsLocked = isLocked;
        }
        #endregion
    }

    /// <summary>
    /// Pairs a unit name with an amount; the parameterless form gives an empty unit and zero.
    /// </summary>
    [DataContract(Name = "DurationInfoModel", Namespace = "")]
    public class DurationInfo
    {
        #region Properties

        [DataMember(Name = "OverrideDuration")]
        public int OverrideDuration { get; set; }

        [DataMember(Name = "Units")]
        public string Units { get; set; }

        #endregion

        #region Constructors

        public DurationInfo()
        {
            Units = string.Empty;
            OverrideDuration = 0;
        }
        public DurationInfo(string units, int overrideDuration)
        {
            Units = units;
            OverrideDuration = overrideDuration;
        }
        #endregion
    }

    /// <summary>
    /// XML form of a duration: the units go in an attribute and the amount in the element text. For
    /// example, 30 minutes is written as the text 30 with a units attribute of minutes.
    /// </summary>
    public class DurationInfoXml
    {
        #region Properties

        [XmlAttribute("units", DataType = "string")]
        public string Units { get; set; }

        [XmlText(typeof(int))]
        public int OverrideDuration { get; set; }

        #endregion

        #region Constructors
        public DurationInfoXml()
        {
            Units = string.Empty;
            OverrideDuration = 0;
        }
        public DurationInfoXml(string units, int overrideDuration)
        {
            Units = units;
            OverrideDuration = overrideDuration;
        }
        #endregion
    }

    public class DoorOverrideXml
    {
        #region Properties
        [XmlElement("endTime", typeof(DateTime))]
        public DateTime EndTime { get; set; }

        /// <summary>
        /// bool.ToString gives "True" or "False", so the case-insensitive match against
        /// bool.TrueString reads back the flag the constructors stored.
        /// </summary>
        [XmlIgnore]
        public bool IsLocked => IsLockedAsString.Equals(bool.TrueString, StringComparison.OrdinalIgnoreCase);

        [XmlElement("locked", typeof(String), IsNullable = false)]
        public string IsLockedAsString { get; set; }

        [XmlElement("startTime", typeof(DateTime))]
        public DateTime StartTime { get; set; }

        [XmlElement("duration", typeof(DurationInfoXml))]
        public DurationInfoXml Duration { get; set; }
        #endregion

        #region Constructors

        /// <summary>
        /// Starts the lock text empty so that IsLocked reads false instead of calling Equals on a
        /// null string.
        /// </summary>
        public DoorOverrideXml()
        {
            IsLockedAsString = String.Empty;
        }

        public DoorOverrideXml(DateTime start, DateTime end, bool isLocked)
        {
            StartTime = start;
            EndTime = end;
            IsLockedAsString = isLocked.ToString();
        }

        public DoorOverrideXml(int durationInMinutes, bool isLocked)
        {
            DurationInfoXml durationInfoXml = new DurationInfoXml("minutes", durationInMinutes);
            Duration = durationInfoXml;
            IsLockedAsString = isLocked.ToString();
        }
        #endregion
    }
}
