/*
 * Maps an rsp response whose redirectUrl element gives the URL for the stream upload.
 */
using System.Xml.Serialization;

namespace Lantedor.ScMobile.Core.RestCommands.Xml
{
    [XmlRoot("rsp", IsNullable = false)]
    public class StreamUploadRequestResult
    {
        [XmlElement("redirectUrl", typeof(string), IsNullable = false)]
        public string RedirectUrl {get; set; }
    }
}
