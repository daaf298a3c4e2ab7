/*
 * Internal deserialization shortcuts over one shared EntityXmlSerializer that is built once and
 * not taken from the dependency container. XmlDeserialize and XmlDeserializeDoorSide are extension
 * methods on XElement; the task readers are plain static methods.
 */
using System.Xml.Linq;
using Lantedor.Mobile.Core.IoC;

namespace Lantedor.ScMobile.Core.Entities
{
    internal static class ScMobileRestApiSerializationHelper
    {
        /// <summary>
        /// EntityXmlSerializer has no instance fields, so sharing one instance carries no state
        /// between calls.
        /// </summary>
        private static readonly EntityXmlSerializer Serializer = new EntityXmlSerializer();

        public static Entity XmlDeserialize(this XElement xelement)
        {
            return Serializer.Deserialize<Entity>(xelement);
        }

        public static DoorSide XmlDeserializeDoorSide(this XElement xelement)
        {
            return Serializer.Deserialize<DoorSide>(xelement);
        }

        public static MonitoringTask XmlDeserializeMonitoringTask(XElement xelement)
        {
            return Serializer.Deserialize<MonitoringTask>(xelement);
        }

        public static UserTaskItem XmlDeserializeUserTaskItem(XElement xelement)
        {
            return Serializer.Deserialize<UserTaskItem>(xelement);
        }
    }
}
