using System.Xml.Serialization;

namespace Lantedor.ScMobile.Core.RestCommands.Xml.Door
{
    /// <summary>
    /// Class to hold maintenance mode as xml
    /// </summary>
    public class DoorMaintenanceModeXml
    {
        /// <summary>
        /// Property to xml serialize/deserialize enabled member element
        /// </summary>
        [XmlElement("enabled", typeof(bool), IsNullable = false)]
        public bool Enabled { get; set; }

        public DoorMaintenanceModeXml()
        { }

        public DoorMaintenanceModeXml(bool enabled)
        {
            Enabled = enabled;
        }
    }
}
