using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Lantedor.Sollarel.Mobile.Core.RestCommands.Portal.V2
{
    /// <summary>
    /// Access to a client account.
    /// </summary>
    [DataContract(Name = "MobileClientAccountModel", Namespace = "")]
    [XmlRoot(ElementName = "MobileClientAccountModel")]
    public class MobileClientAccount
    {
        /// <summary>
        /// Gets or sets the account ID.
        /// </summary>
        [DataMember(Name = "AccountId")]
        [XmlElement(ElementName = "AccountId")]
        public int AccountId { get; set; }

        /// <summary>
        /// Gets or sets the account name.
        /// </summary>
        [DataMember(Name = "AccountName")]
        [XmlElement(ElementName = "AccountName")]
        public string AccountName { get; set; }

        /// <summary>
        /// Gets or sets the camera count.
        /// </summary>
        [DataMember(Name = "CameraCount")]
        [XmlElement(ElementName = "CameraCount")]
        public int CameraCount { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this is accessible by parent account.
        /// </summary>
        [DataMember(Name = "IsAccessibleByParentAccount")]
        [XmlElement(ElementName = "IsAccessibleByParentAccount")]
        public bool IsAccessibleByParentAccount { get; set; }

        /// <summary>
        /// Gets or sets the mobile server host name.
        /// </summary>
        [DataMember(Name = "MobileServer")]
        [XmlElement(ElementName = "MobileServer")]
        public string MobileServer { get; set; }

        /// <summary>
        /// Gets or sets the user password.
        /// </summary>
        [DataMember(Name = "Password")]
        [XmlElement(ElementName = "Password")]
        public string Password { get; set; }

        /// <summary>
        /// Gets or sets the server port.
        /// </summary>
        [DataMember(Name = "Port")]
        [XmlElement(ElementName = "Port")]
        public int Port { get; set; }

        /// <summary>
        /// Gets or sets the username.
        /// </summary>
        [DataMember(Name = "UserName")]
        [XmlElement(ElementName = "UserName")]
        public string UserName { get; set; }

        /// <summary>
        /// Gets or sets the user role.
        /// </summary>
        [DataMember(Name = "UserRole")]
        [XmlElement(ElementName = "UserRole")]
        public string UserRole { get; set; }
    }
}
