/*
 * XML form of a frame's time: a timezone abbreviation, an integer offset and a timestamp, written
 * as elements tz, offset and timestamp under a frametime root. The two From overloads copy those
 * three values from either FrameTimeInformation or VideoFrameData, and XmlSerialize and
 * XmlDeserialize round-trip the result through XmlSerializer.
 */
namespace Lantedor.ScMobile.Android.Core
{
    using global::Android.App;
    using global::Android.Widget;
    using Lantedor.ScMobile.Core;
    using Lantedor.ScMobile.Core.ViewModels;
    using System;
    using System.IO;
    using System.Text;
    using System.Xml.Serialization;

    /// <summary>
    /// Represents a XML-serializable frame time structure, based on a slice of the <see cref="FrameTimeInformation"/> class.
    /// Ex.: EST (UTC-5) 2013-03-20 11:18:11.031
    /// </summary>
    [XmlRoot("frametime")]
    public class FrameTime
    {
        #region Properties

        [XmlElement("tz")]
        public string TimeZoneAbbreviation
        { get; set; }

        [XmlElement("offset")]
        public int UtcOffset
        { get; set; }

        [XmlElement("timestamp")]
        public DateTime UtcTimestamp
        { get; set; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Values are copied as they are, so UtcTimestamp holds whatever FrameTimestamp holds, with
        /// no conversion here.
        /// </summary>
        public static FrameTime From(FrameTimeInformation frameTimeInfo)
        {
            return
                new FrameTime()
                {
                    UtcTimestamp = frameTimeInfo.FrameTimestamp,
                    TimeZoneAbbreviation = frameTimeInfo.TimezoneAbbreviation,
                    UtcOffset = frameTimeInfo.UtcOffset
                };
        }

        public static FrameTime From(VideoFrameData videoFrameData)
        {
            return
                new FrameTime()
                {
                    UtcTimestamp = videoFrameData.Timestamp,
                    TimeZoneAbbreviation = videoFrameData.TimeZoneAbbreviation,
                    UtcOffset = videoFrameData.UtcOffset
                };
        }

        /// <summary>
        /// Null or empty input returns null without parsing; any other text must have a frametime
        /// root or XmlSerializer throws.
        /// </summary>
        public static FrameTime XmlDeserialize(string xml)
        {
            if (string.IsNullOrEmpty(xml))
                return null;

            using (var sr = new StringReader(xml))
            using (var reader = System.Xml.XmlReader.Create(sr))
            {
                var serializer = new XmlSerializer(typeof(FrameTime));
                return serializer.Deserialize(reader) as FrameTime;
            }
        }

        /// <summary>
        /// Writing through a StringWriter makes the XML declaration name utf-16 encoding, because
        /// that is the writer's encoding.
        /// </summary>
        public string XmlSerialize()
        {
            var strBuilder = new StringBuilder();

            using (var sw = new StringWriter(strBuilder))
            {
                var serializer = new XmlSerializer(typeof(FrameTime));
                serializer.Serialize(sw, this);
                return strBuilder.ToString();
            }
        }

        #endregion Methods
    }
}
