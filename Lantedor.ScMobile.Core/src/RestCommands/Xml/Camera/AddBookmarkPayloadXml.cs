/*
 * XML body for adding a bookmark, with a timestamp and a message element.
 */
using System;
using System.Xml.Serialization;

namespace Lantedor.ScMobile.Core.RestCommands.Xml.Camera
{
    [XmlRoot("addbookmark", IsNullable = false)]
    public class AddBookmarkPayloadXml
    {
        [XmlElement("timestamp", IsNullable = false)]
        public string Timestamp { get; set; }

        [XmlElement("message", IsNullable = false)]
        public string Message { get; set; }

        public AddBookmarkPayloadXml()
        {}

        public AddBookmarkPayloadXml(DateTime timeBookmark)
        {
            // The "s" format gives yyyy-MM-ddTHH:mm:ss with no time zone marker, so the Kind of
            // the DateTime is lost; Message stays null.
            Timestamp = timeBookmark.ToString("s");
        }
    }
}
