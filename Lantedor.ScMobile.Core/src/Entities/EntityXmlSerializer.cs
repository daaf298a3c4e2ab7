/*
 * Converts between the server's XML format and the entity classes. Camera, area and door elements
 * are parsed into the XmlSerializer-annotated *Xml classes and mapped by the shared AutoMapper
 * instance to Camera, Area or Door, and serialization runs the same path in reverse. Door sides,
 * monitoring tasks and user task items are read by hand from named elements and attributes,
 * calling back into DeserializeEntity and Deserialize<UserTaskItem> for their nested parts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using Lantedor.Mobile.Core.Data;
using Lantedor.ScMobile.Core.Entities.Automapper;

namespace Lantedor.ScMobile.Core.Entities
{
    /// <summary>
    /// Shared by EntityXmlSerializer and EntityModelXmlSerializer; CanDeserializeEntity tells
    /// whether an element's name belongs to that serializer's format.
    /// </summary>
    public interface IEntityXmlSerializer
    {
        bool CanDeserializeEntity(XElement xelement);
        T Deserialize<T>(string xml) where T : class;
        T Deserialize<T>(XElement xelement) where T : class;
        string Serialize<T>(T entity) where T : class;
    }

    public class EntityXmlSerializer : IEntityXmlSerializer
    {
        /// <summary>
        /// Keys are the server's root element names; DeserializeEntity also compares against the
        /// XmlRoot names on the *Xml classes, so both must agree.
        /// </summary>
        private static readonly Dictionary<string, Type> SupportedEntityDeserializationMap =
            new Dictionary<string, Type>
            {
                {"camera", typeof(Camera)},
                {"area", typeof(Area)},
                {"door", typeof(Door)},
            };

        /// <summary>
        /// Name matching is exact and case-sensitive, and a null element throws
        /// NullReferenceException here.
        /// </summary>
        public bool CanDeserializeEntity(XElement xelement)
        {
            string elementName = xelement.Name.LocalName;

            if (SupportedEntityDeserializationMap.ContainsKey(elementName))
                return true;

            return false;
        }

        /// <summary>
        /// Always parses the root as an entity, whatever T is; the cast through object returns the
        /// IEntity result as T and throws InvalidCastException when it is not a T.
        /// </summary>
        public T Deserialize<T>(string xml) where T : class
        {
            return (T)(object)DeserializeEntity(XDocument.Parse(xml).Root);
        }

        /// <summary>
        /// Dispatch is on the exact type, so T = IEntity or T = Camera matches no branch and yields
        /// null.
        /// </summary>
        public T Deserialize<T>(XElement xelement) where T : class
        {
            if (typeof(T) == typeof(Entity))
                return DeserializeEntity(xelement) as T;
            if (typeof(T) == typeof(DoorSide))
                return DeserializeDoorSide(xelement) as T;
            if (typeof(T) == typeof(MonitoringTask))
                return DeserializeMonitoringTask(xelement) as T;
            if (typeof(T) == typeof(UserTaskItem))
                return DeserializeUserTaskItem(xelement) as T;

            return default(T);
        }

        public string Serialize<T>(T entity) where T : class
        {
            return SerializeEntity(entity as Entity);
        }

        /// <summary>
        /// First() throws InvalidOperationException when the guid attribute, status, name or
        /// attachedEntities element is missing. The camera count comes from the total attribute,
        /// not from counting the children.
        /// </summary>
        private DoorSide DeserializeDoorSide(XElement xelement)
        {
            Guid idValue = Guid.Parse(xelement.Attributes(DoorSideXml.GuidAttribute).First().Value);
            bool isOnline = xelement.Elements(DoorSideXml.StatusElement).First().Value == DoorSideXml.StatusOnline;
            string nameValue = xelement.Elements(DoorSideXml.NameElement).First().Value;

            XElement attachedEntities = xelement.Elements(DoorSideXml.AttachedEntitiesElement).First();
            int totalCamera = Convert.ToInt32(attachedEntities.Attributes(DoorSideXml.TotalAttribute).First().Value);

            List<Camera> cameras = new List<Camera>();
            var cameraEntityName = typeof(CameraXml).GetCustomTypeAttribute<XmlRootAttribute>().ElementName;

            // Only children whose name matches CameraXml's XmlRoot are read; any other child is
            // skipped.
            foreach (var cameraElement in attachedEntities.Elements())
            {
                if (cameraElement.Name.LocalName == cameraEntityName)
                {
                    cameras.Add(DeserializeEntity(cameraElement) as Camera);
                }
            }

            return new DoorSide(idValue, isOnline, nameValue, totalCamera, cameras);
        }

        /// <summary>
        /// Deserializes only supported entity types as defined by SupportedEntityDeserializationMap
        /// </summary>
        private IEntity DeserializeEntity(XElement xelement)
        {
            // Unsupported names throw ArgumentException rather than returning null.
            if (CanDeserializeEntity(xelement) == false)
            {
                throw new ArgumentException("XElement does not correspond to an ScMobile Xml Entity");
            }

            // Root names come from the XmlRoot attributes on the *Xml classes; a name that passes
            // the map check but matches none of them reaches the null return.
            var areaRootElementName = typeof(AreaXml).GetCustomTypeAttribute<XmlRootAttribute>().ElementName;
            var doorRootElementName = typeof(DoorXml).GetCustomTypeAttribute<XmlRootAttribute>().ElementName;
            var cameraRootElementName = typeof(CameraXml).GetCustomTypeAttribute<XmlRootAttribute>().ElementName;

            // Each branch parses the element into its *Xml class, then maps that object to the
            // entity class.
            if (xelement.Name.LocalName.Equals(areaRootElementName))
                return AutoMapperFactory.SharedMapperInstance.Map<AreaXml, Area>(xelement.ConvertToXmlObject<AreaXml>());

            if (xelement.Name.LocalName.Equals(doorRootElementName))
                return AutoMapperFactory.SharedMapperInstance.Map<DoorXml, Door>(xelement.ConvertToXmlObject<DoorXml>());

            if (xelement.Name.LocalName.Equals(cameraRootElementName))
                return AutoMapperFactory.SharedMapperInstance.Map<CameraXml, Camera>(xelement.ConvertToXmlObject<CameraXml>());

            return null;
        }

        private MonitoringTask DeserializeMonitoringTask(XElement xelement)
        {
            Guid idValue = Guid.Parse(xelement.Attributes(MonitoringTaskXml.GuidAttribute).First().Value);
            string nameValue = xelement.Elements(MonitoringTaskXml.NameElement).First().Value;
            string typeValue = xelement.Elements(MonitoringTaskXml.UserTaskTypeElement).First().Value;

            XElement rootEntries = xelement.Elements(MonitoringTaskXml.UserTaskItemsRootName).First();

            List<UserTaskItem> usertaskitemList = new List<UserTaskItem>();

            foreach (var entryNode in rootEntries.Elements())
            {
                usertaskitemList.Add(Deserialize<UserTaskItem>(entryNode));
            }

            XElement entities = xelement.Elements(MonitoringTaskXml.EntitiesRootName).First();
            int total = Convert.ToInt32(entities.Attributes("total").First().Value);
            var entityList = new List<Entity>();

            // Every child of entities goes through DeserializeEntity, so one unsupported child
            // name throws ArgumentException for the whole task.
            foreach (var elementRoot in entities.Elements())
            {
                var entity = Deserialize<Entity>(elementRoot);
                entityList.Add(entity);
            }

            // Enum.Parse is case-sensitive here and throws ArgumentException when the usertasktype
            // text names no TaskType.
            return new MonitoringTask(idValue, nameValue,
                (TaskType)Enum.Parse(typeof(TaskType), typeValue), usertaskitemList, entityList);
        }

        private UserTaskItem DeserializeUserTaskItem(XElement xelement)
        {
            Guid idValue = Guid.Parse(xelement.Attributes(MonitoringTaskXml.GuidAttribute).First().Value);
            EntityType typeValue;
            // When the type text names no EntityType, TryParse leaves typeValue at its default
            // value of zero.
            Enum.TryParse(xelement.Elements(UserTaskItemXml.EntityTypeElement).First().Value, out typeValue);
            // Each item must carry a usertaskitems child, which may be empty; recursion stops at
            // items whose container has no children.
            XElement rootEntries = xelement.Elements(MonitoringTaskXml.UserTaskItemsRootName).First();

            List<UserTaskItem> usertaskitemList = new List<UserTaskItem>();

            foreach (var entryNode in rootEntries.Elements())
            {
                usertaskitemList.Add(Deserialize<UserTaskItem>(entryNode));
            }

            return new UserTaskItem(idValue, typeValue, usertaskitemList);
        }

        /// <summary>
        /// A null entity throws NullReferenceException on entity.EntityType, and an EntityType
        /// other than the three throws ArgumentOutOfRangeException. The as casts follow EntityType,
        /// so a mismatch with the runtime class hands the mapper null.
        /// </summary>
        private string SerializeEntity(IEntity entity)
        {
            switch(entity.EntityType)
            {
                case EntityType.Camera:
                    return AutoMapperFactory.SharedMapperInstance.Map<Camera, CameraXml>(entity as Camera).ToXml(default(SerializerType)).ToString();
                case EntityType.Area:
                    return AutoMapperFactory.SharedMapperInstance.Map<Area, AreaXml>(entity as Area).ToXml(default(SerializerType)).ToString();
                case EntityType.Door:
                    return AutoMapperFactory.SharedMapperInstance.Map<Door, DoorXml>(entity as Door).ToXml(default(SerializerType)).ToString();
                default:
                    throw new ArgumentOutOfRangeException(nameof(entity), $"Unable to serialize entity type: {entity.EntityType}");
            }
        }
    }
}
