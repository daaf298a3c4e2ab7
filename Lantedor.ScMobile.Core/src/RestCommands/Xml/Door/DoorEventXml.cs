/*
 * Serializable form of a door event; the image arrives as base64 text and is decoded to bytes only
 * when Image is read.
 */
using System;
using System.Xml.Serialization;

namespace Lantedor.ScMobile.Core.RestCommands.Xml.Door
{
    public class DoorEventXml
    {
        [XmlElement("timestamp")]
        public DateTime TimeStamp { get; set; }

        [XmlElement("timezoneabbr")]
        public string TimezoneAbbreviation { get; set; }

        [XmlElement("timezoneoffset")]
        public int TimezoneOffset { get; set; }

        [XmlElement("name")]
        public string Name { get; set; }

        [XmlElement("details", IsNullable = true)]
        public string Details { get; set; }

        [XmlElement("doorSide")]
        public Guid? DoorSide { get; set; }

        [XmlElement("image", IsNullable = true)]
        public string ImageBase64 { get; set; }

        [XmlIgnore]
        public byte[] Image
        {
            // Each read decodes the base64 text again and returns a new array; null text gives
            // null, and malformed text makes Convert.FromBase64String throw FormatException.
            get
            {
                if (ImageBase64 != null)
                {
                    return Convert.FromBase64String(ImageBase64);
                }

                return null;
            }
        }
    }
}
