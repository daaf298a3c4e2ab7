/*
 * Maps an rsp response that holds a door element and an optional, nillable doorEvent element.
 */
using System.Xml.Serialization;
using Lantedor.ScMobile.Core.Entities;

namespace Lantedor.ScMobile.Core.RestCommands.Xml.Door
{
    [XmlRoot("rsp")]
    public class DoorEventNotificationXml
    {
        [XmlElement("door")]
        public DoorXml Door { get; set; }

        [XmlElement("doorEvent", IsNullable = true)]
        public DoorEventXml Event { get; set; }
    }
}
