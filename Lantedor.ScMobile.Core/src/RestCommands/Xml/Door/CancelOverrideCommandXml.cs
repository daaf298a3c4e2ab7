using System.Xml.Serialization;

namespace Lantedor.ScMobile.Core.RestCommands.Xml.Door
{
    /// <summary>
    /// Class to serialize/deserialize cancel overrides command xml
    /// tag door
    /// </summary>
    [XmlRoot("door")]
    public class CancelOverrideCommandXml
    {
        /// <summary>
        /// Property to xml serialize/deserialize member element
        /// * Cannot be null to be valid
        /// </summary>
        [XmlElement("canceloverrides", typeof(object), IsNullable = false)]
        public object CancelOverride { get; set; }

        /// <summary>
        /// A non-null placeholder makes the serializer emit an empty canceloverrides element; null
        /// would drop it and the command would be empty.
        /// </summary>
        public CancelOverrideCommandXml()
        {
            // The element's presence is the command itself; it carries no data.
            CancelOverride = new object();
        }
    }
}
