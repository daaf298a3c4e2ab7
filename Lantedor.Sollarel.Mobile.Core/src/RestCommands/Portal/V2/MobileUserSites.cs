using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Lantedor.Sollarel.Mobile.Core.RestCommands.Portal.V2
{
    /// <summary>
    /// One site (account) the signed-in user belongs to, as listed by GetUserSites.
    /// </summary>
    [DataContract(Name = "MobileUserSitesModel", Namespace = "")]
    [XmlRoot(ElementName = "MobileUserSitesModel")]
    public class MobileUserSites
    {
        /// <summary>
        /// Each property carries both a DataMember name and an XmlElement name, so it reads the
        /// same with either serializer, and a rename has to change both. Missing int or bool
        /// elements leave 0 or false.
        /// </summary>
        [DataMember(Name = "AccountId")]
        [XmlElement(ElementName = "AccountId")]
        public int AccountId { get; set; }

        [DataMember(Name = "AccountName")]
        [XmlElement(ElementName = "AccountName")]
        public string AccountName { get; set; }

        [DataMember(Name = "IsAccountSuspended")]
        [XmlElement(ElementName = "IsAccountSuspended")]
        public bool IsAccountSuspended { get; set; }

        [DataMember(Name = "IsActive")]
        [XmlElement(ElementName = "IsActive")]
        public bool IsActive { get; set; }

        /// <summary>
        /// IsNullable lets XmlSerializer read an element marked xsi:nil as null. A missing element
        /// also leaves null.
        /// </summary>
        [DataMember(Name = "LastLogonDate")]
        [XmlElement(ElementName = "LastLogonDate", IsNullable = true)]
        public DateTime? LastLogonDate { get; set; }

        [DataMember(Name = "PersonId")]
        [XmlElement(ElementName = "PersonId")]
        public int PersonId { get; set; }

        [DataMember(Name = "UserId")]
        [XmlElement(ElementName = "UserId")]
        public int UserId { get; set; }

        [DataMember(Name = "UserName")]
        [XmlElement(ElementName = "UserName")]
        public string UserName { get; set; }

        [DataMember(Name = "UserRole")]
        [XmlElement(ElementName = "UserRole")]
        public string UserRole { get; set; }
    }
}
