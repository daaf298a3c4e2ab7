using System.Xml.Serialization;

namespace Lantedor.ScMobile.Core.RestCommands.Xml
{
    /// <summary>
    /// Represents a device passed to the device initialization
    /// </summary>
    public class DeviceInfoXml
    {
        #region Public Properties

        /// <summary>
        /// The device token ID
        /// </summary>
        [XmlAttribute("id")]
        public string Id { get; set; }

        /// <summary>
        /// Device model
        /// </summary>
        [XmlAttribute("model")]
        public string Model { get; set; }

        /// <summary>
        /// OS version
        /// </summary>
        [XmlElement("osversion", IsNullable = false)]
        public string OsVersion { get; set; }

        /// <summary>
        /// Push notification service type
        /// </summary>
        [XmlElement("pushnotificationtypes", IsNullable = false)]
        public int PushNotificationTypes { get; set; }

        /// <summary>
        /// Client Software version
        /// </summary>
        [XmlElement("softwareversion", typeof(SoftwareVersionXml), IsNullable = false)]
        public SoftwareVersionXml SoftwareVersionXml { get; set; }

        /// <summary>
        /// Service token
        /// </summary>
        [XmlElement("token", IsNullable = false)]
        public string Token { get; set; }

        /// <summary>
        /// Device type
        /// </summary>
        [XmlAttribute("type")]
        public string Type { get; set; }

        #endregion
    }
}
