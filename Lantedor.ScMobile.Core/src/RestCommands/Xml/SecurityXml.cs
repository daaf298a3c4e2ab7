using System.Xml.Serialization;

namespace Lantedor.ScMobile.Core.RestCommands.Xml
{
    /// <summary>
    /// Security element used in the login request
    /// </summary>
    public class SecurityXml
    {
        /// <summary>
        /// Serialized as the XML boolean text "true" or "false".
        /// </summary>
        [XmlAttribute("passwordcheck")]
        public bool PasswordCheck { get; set; }

        /// <summary>
        /// Constructor for XmlSerialization
        /// </summary>
        public SecurityXml()
        { }

        /// <summary>
        /// Takes the verified flag from the login credentials.
        /// </summary>
        public SecurityXml(bool passwordCheck)
        {
            PasswordCheck = passwordCheck;
        }
    }
}
