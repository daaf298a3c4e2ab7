/*
 * Builds the login request body from the user's login credentials and the device description,
 * nesting a security element and a device element under the login root.
 */
using System;
using System.Xml.Serialization;

namespace Lantedor.ScMobile.Core.RestCommands.Xml
{
    /// <summary>
    /// This class wraps login request input arguments as per specified in the login protocol
    /// </summary>
    [XmlRoot("login", IsNullable = false)]
    public class LoginXml
    {
        [XmlElement("device", typeof(DeviceInfoXml), IsNullable = false)]
        public DeviceInfoXml DeviceInfoXml { get; set; }

        [XmlElement("security", typeof(SecurityXml), IsNullable = false)]
        public SecurityXml SecurityXml { get; set; }

        /// <summary>
        /// Constructor for XmlSerialization
        /// </summary>
        public LoginXml()
        { }

        public LoginXml(ScMobileLoginCredentials scMobileLoginInfo, IScMobileDeviceInfo deviceInfo)
        {
            // Only PasswordVerified is taken from the credentials for this element; it becomes the
            // passwordcheck attribute.
            SecurityXml = new SecurityXml(scMobileLoginInfo.PasswordVerified);
            DeviceInfoXml = new DeviceInfoXml {
                Id=deviceInfo.UniqueId, 
                Model = deviceInfo.Model, 
                OsVersion = deviceInfo.OsVersion,
                PushNotificationTypes = Convert.ToInt32(scMobileLoginInfo.PushAlarms),
                SoftwareVersionXml = new SoftwareVersionXml(deviceInfo.VersionName),
                Token = deviceInfo.PushToken, 
                Type = deviceInfo.Type 
            };
        }
    }
}
