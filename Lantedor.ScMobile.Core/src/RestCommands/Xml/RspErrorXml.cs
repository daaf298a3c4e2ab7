using System.Xml.Serialization;

namespace Lantedor.ScMobile.Core.RestCommands.Xml
{
    /// <summary>
    /// This class wraps an error response (on element 'error')
    /// </summary>
    [XmlRoot("error", IsNullable = false)]
    public class RspErrorXml
    {
        /// <summary>
        /// Missing attribute leaves the default of zero.
        /// </summary>
        [XmlAttribute("code")]
        public int ErrorCode { get; set; }

        /// <summary>
        /// A missing element leaves Message null.
        /// </summary>
        [XmlElement("message", typeof(string), IsNullable = false)]
        public string Message { get; set; }
    }
}
