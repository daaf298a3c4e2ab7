/*
 * Device software element: the version text is written as the element's content, and the app type
 * as an apptype attribute.
 */
using System.Xml.Serialization;

namespace Lantedor.ScMobile.Core.RestCommands.Xml
{
    /// <summary>
    /// /login/device/software
    /// </summary>
    public class SoftwareVersionXml
    {
        [XmlAttribute("apptype")]
        public int AppType { get; set; }

        [XmlText(typeof(string))]
        public string SoftwareVersion { get; set; }

        /// <summary>
        /// Constructor for XmlSerialization
        /// </summary>
        public SoftwareVersionXml()
        { }

        public SoftwareVersionXml(string softwareVersion)
        {
            SoftwareVersion = softwareVersion;
            // The string constructor sets apptype to 0 explicitly; the parameterless one leaves it
            // at the int default, which is also 0.
            AppType = 0;
        }
    }
}
