/*
 * Holds a frame's time as a timestamp, a time-zone abbreviation and a UTC offset, written as the
 * XML elements frametime, tz, offset and timestamp. The two From factories copy these three values
 * from either frame time information or video frame data. The resulting object can then be written
 * to an XML string and parsed back with the static reader.
 */
using System.Xml;
using System.Xml.Serialization;

namespace Lantedor.Sollarel.Android.Core
{
    using System;
	using System.IO;
	using System.Text;
	using Mobile.Core.ViewModels.CameraTile;
	
	[XmlRoot("frametime")]
    public class FrameTime
    {
        [XmlElement("tz")]
        public string TimeZoneAbbreviation { get; set; }

	    [XmlElement("offset")]
        public int UtcOffset { get; set; }

	    /// <summary>
	    /// The value is copied unchanged from its source, and no Kind or offset conversion happens
	    /// here.
	    /// </summary>
	    [XmlElement("timestamp")]
        public DateTime UtcTimestamp { get; set; }

        public static FrameTime From(FrameTimeInformation frameTimeInfo)
        {
            return new FrameTime
            {
                UtcTimestamp = frameTimeInfo.FrameTimestamp, 
                TimeZoneAbbreviation = frameTimeInfo.TimezoneAbbreviation, 
                UtcOffset = frameTimeInfo.UtcOffset
            };
        }

        public static FrameTime From(VideoFrameData videoFrameData)
        {
            return new FrameTime
            {
                UtcTimestamp = videoFrameData.Timestamp, 
                TimeZoneAbbreviation = videoFrameData.TimeZoneAbbreviation, 
                UtcOffset = videoFrameData.UtcOffset
            };
        }

        public static FrameTime XmlDeserialize(string xml)
        {
            // Null or empty input returns null instead of reaching the serializer, but malformed
            // XML still throws from Deserialize.
            if (string.IsNullOrEmpty(xml))
                return null;
            
            using (var stringReader = new StringReader(xml))
            using (var xmlReader = XmlReader.Create(stringReader))
            {
                var xmlSerializer = new XmlSerializer(typeof (FrameTime));
                return xmlSerializer.Deserialize(xmlReader) as FrameTime;
            }
        }

        public string XmlSerialize()
        {
            var builder = new StringBuilder();
            // Because StringWriter reports UTF-16 encoding, the XML declaration it produces states
            // utf-16 even though the result is an ordinary string.
            using (var writer = new StringWriter(builder))
            {
                var xmlSerializer = new XmlSerializer(typeof(FrameTime));
                xmlSerializer.Serialize(writer, this);
                return builder.ToString();
            }
        }
    }
}
