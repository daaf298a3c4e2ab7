/*
 * Turns entity XML text into an Entity by trying two serializers on the root element's local name,
 * and turns an entity back into DataContract XML.
 */
using System.Xml.Linq;

namespace Lantedor.ScMobile.Core.Entities
{
    public static class EntityModelSerializationHelper
    {
        private static readonly EntityModelXmlSerializer m_modelSerializer = new EntityModelXmlSerializer();
        private static readonly EntityXmlSerializer m_xmlSerializer = new EntityXmlSerializer();

        public static Entity XmlDeserialize(string xml)
        {
            XElement xelement = XElement.Parse(xml);

            // A root named "camera", "area" or "door" uses the server format, "CameraModel",
            // "AreaModel" or "DoorModel" uses DataContract, and any other name returns null.
            if (m_xmlSerializer.CanDeserializeEntity(xelement))
            {
                return m_xmlSerializer.Deserialize<Entity>(xelement);
            }

            if (m_modelSerializer.CanDeserializeEntity(xelement))
            {
                return m_modelSerializer.Deserialize<Entity>(xelement);
            }

            return null;
        }

        public static string XmlSerialize(IEntity entity)
        {
            return m_modelSerializer.Serialize(entity as Entity);
        }
    }
}
