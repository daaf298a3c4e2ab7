/*
 * Holds the username and password for the login activity and converts them to and from an XML
 * string through the ParseXml and ToXml helpers, both using the default serializer type.
 */
using System.Xml.Serialization;

using Lantedor.Mobile.Core.Data;

namespace Lantedor.Sollarel.Android.Core
{
    [XmlRoot("LoginActivityState", IsNullable = false)]
    public class LoginActivityState
    {
        [XmlElement("Password")]
        public string Password { get; set; }

        [XmlElement("Username", IsNullable = false)]
        public string Username { get; set; }

        public static LoginActivityState Deserialize(string from)
        {
            return from.ParseXml<LoginActivityState>(SerializerType.Default);
        }

        public string Serialize()
        {
            return this.ToXml(SerializerType.Default).ToString();
        }
    }
}
