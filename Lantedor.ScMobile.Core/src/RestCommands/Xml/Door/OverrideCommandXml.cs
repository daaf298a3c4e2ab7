using System;
using System.Xml.Serialization;
using Lantedor.ScMobile.Core.Entities;

namespace Lantedor.ScMobile.Core.RestCommands.Xml.Door
{
    /// <summary>
    /// Class to serialize/deserialize override command to xml
    /// tag door
    /// </summary>
    [XmlRoot("door")]
    public class OverrideCommandXml
    {
        /// <summary>
        /// Property to xml serialize/deserialize overridecommand member element
        /// </summary>
        [XmlElement("override", typeof(DoorOverrideXml), IsNullable = false)]
        public DoorOverrideXml Override { get; set; }
        
        /// <summary>
        /// Serializer constructor; Override stays null and is omitted.
        /// </summary>
        public OverrideCommandXml()
        { }
        
        /// <summary>
        /// Override over an explicit start and end; DoorOverrideXml decides how the times are
        /// written.
        /// </summary>
        public OverrideCommandXml(DateTime start, DateTime end, bool isLocked)
        {
            Override = new DoorOverrideXml(start, end, isLocked);
        }

        /// <summary>
        /// Override that lasts durationInMinutes from when the server applies it, as opposed to an
        /// explicit window.
        /// </summary>
        public OverrideCommandXml(int durationInMinutes, bool isLocked)
        {
            Override = new DoorOverrideXml(durationInMinutes, isLocked);
        }
    }
}
