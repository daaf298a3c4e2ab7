using System.Xml.Serialization;

namespace Lantedor.ScMobile.Core.RestCommands.Xml.Door
{
    /// <summary>
    /// Class to serialize/deserialize door maintenance mode to xml
    /// tag door
    /// </summary>
    [XmlRoot("door")]
    public class MaintenanceModeCommandXml
    {
        /// <summary>
        /// Property to xml serialize/deserialize maintenance mode member element
        /// </summary>
        [XmlElement("maintenancemode", typeof(DoorMaintenanceModeXml), IsNullable = false)]
        public DoorMaintenanceModeXml MaintenanceMode { get; set; }

        /// <summary>
        /// Parameterless form for the serializer; leaves MaintenanceMode null.
        /// </summary>
        public MaintenanceModeCommandXml()
        { }

        /// <summary>
        /// Produces door/maintenancemode/enabled with the given value.
        /// </summary>
        public MaintenanceModeCommandXml(bool enabled)
        {
            MaintenanceMode = new DoorMaintenanceModeXml(enabled);
        }
    }
}
