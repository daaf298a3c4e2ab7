using System.Xml.Serialization;

namespace Lantedor.ScMobile.Core.RestCommands.Xml.Door
{
    /// <summary>
    /// Class to serialize/deserialize unlock door command to xml
    /// tag door
    /// </summary>
    [XmlRoot("door")]
    public class UnlockDoorCommandXml
    {
        /// <summary>
        /// Property to xml serialize/deserialize unlockcommand member element
        /// * Cannot be null to be valid
        /// </summary>
        [XmlElement("unlock", typeof(object), IsNullable = false)]
        public object Unlock { get; set; }

        /// <summary>
        /// Same pattern as cancel overrides: the non-null object makes the empty unlock element
        /// appear.
        /// </summary>
        public UnlockDoorCommandXml()
        {
            Unlock = new object();
        }
    }
}
