/*
 * XmlSerializer payload for a playbackseek request: a timestamp string, an optional time zone id
 * and a flag for seeking before a gap. DefaultValue makes the serializer omit the flag when it is
 * false and the id when it is empty. The DateTime constructor writes the timestamp in the sortable
 * "s" form.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Lantedor.ScMobile.Core.RestCommands.Xml
{
    [XmlRoot("playbackseek", IsNullable = false)]
    public class CameraPlaybackSeekPayloadXml
    {
        [XmlElement("seekbeforegap", IsNullable = false)]
        [DefaultValue(false)]
        public bool SeekBeforeGap { get; set; }

        [XmlElement("timestamp", IsNullable = false)]
        public string Timestamp { get; set; }

        [XmlElement("timezoneid", IsNullable = true)]
        [DefaultValue("")]
        public string TimeZoneId { get; set; }

        public CameraPlaybackSeekPayloadXml()
        {
        }

        public CameraPlaybackSeekPayloadXml(DateTime seekTime)
        {
            Timestamp = seekTime.ToString("s");
        }
    }
}
