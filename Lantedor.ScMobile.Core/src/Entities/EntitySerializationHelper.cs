/*
 * Obsolete static wrappers that resolve IEntityXmlSerializer from the dependency container on
 * every call and forward to it, so results depend on which implementation is registered. Each
 * typed method passes its own T, which EntityXmlSerializer dispatches on.
 */
using System;
using System.Xml.Linq;
using Lantedor.Mobile.Core.IoC;

namespace Lantedor.ScMobile.Core.Entities
{
    [Obsolete("Use class EntityModelSerializationHelper instead")]
    public class EntitySerializationHelper
    {
        public static Entity XmlDeserialize(string xml)
        {
            return DependencyResolver.Container.Resolve<IEntityXmlSerializer>().Deserialize<Entity>(xml);
        }

        public static Entity XmlDeserialize(XElement xelement)
        {
            return DependencyResolver.Container.Resolve<IEntityXmlSerializer>().Deserialize<Entity>(xelement);
        }

        public static DoorSide XmlDeserializeDoorSide(XElement xelement)
        {
            return DependencyResolver.Container.Resolve<IEntityXmlSerializer>().Deserialize<DoorSide>(xelement);
        }

        public static MonitoringTask XmlDeserializeMonitoringTask(XElement xelement)
        {
            return DependencyResolver.Container.Resolve<IEntityXmlSerializer>().Deserialize<MonitoringTask>(xelement);
        }

        public static UserTaskItem XmlDeserializeUserTaskItem(XElement xelement)
        {
            return DependencyResolver.Container.Resolve<IEntityXmlSerializer>().Deserialize<UserTaskItem>(xelement);
        }

        /// <summary>
        /// T is inferred as IEntity here; EntityModelXmlSerializer then picks the concrete class
        /// from EntityType, and EntityXmlSerializer switches on EntityType too.
        /// </summary>
        public static string XmlSerialize(IEntity entity)
        {
            return DependencyResolver.Container.Resolve<IEntityXmlSerializer>().Serialize(entity);
        }
    }
}
