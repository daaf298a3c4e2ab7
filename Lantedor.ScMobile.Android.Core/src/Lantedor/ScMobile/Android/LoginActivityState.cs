using System.Xml.Serialization;
using Lantedor.Mobile.Core.Data;

namespace Lantedor.ScMobile.Android
{
    /// <summary>
    ///     Represents the LoginActivity's UI state
    /// </summary>
    [XmlRootAttribute("LoginActivityState", IsNullable = false)]
    public class LoginActivityState
    {
        /// <summary>
        /// These element names are the saved format. Renaming one makes previously saved values
        /// come back unset after Deserialize.
        /// </summary>
        [XmlElementAttribute("Password")]
        public string Password
        {
            get;
            set;
        }

        [XmlElementAttribute("ServerAddress")]
        public string ServerAddress
        {
            get;
            set;
        }

        [XmlElementAttribute("Username", IsNullable = false)]
        public string Username
        {
            get;
            set;
        }

        [XmlElementAttribute("SecurityRequired")]
        public bool SecurityRequired
        {
            get;
            set;
        }
        /// <summary>
        /// Create an object from its string version.
        /// </summary>
        /// <returns></returns>
        public static LoginActivityState Deserialize(string from)
        {
            // Expects XML produced by Serialize. Both directions must use the same SerializerType.
            return SerializationHelper.ParseXml<LoginActivityState>(from, SerializerType.Default);
        }

        /// <summary>
        /// Get a string version of the current object.
        /// </summary>
        /// <returns></returns>
        public string Serialize()
        {
            return SerializationHelper.ToXml(this, SerializerType.Default).ToString();
        }
    }
}
