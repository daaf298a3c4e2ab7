/*
 * Reads and writes entities with DataContractSerializer, keyed to root elements named
 * "CameraModel", "AreaModel" and "DoorModel". CanDeserializeEntity checks the name against the
 * map. Deserialize builds a serializer for the concrete type that the name selects. Serialize
 * builds one for the concrete type chosen from the entity's EntityType, so a Camera held as Entity
 * is written with the Camera contract.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Lantedor.Mobile.Core.Data;

namespace Lantedor.ScMobile.Core.Entities
{
    public class EntityModelXmlSerializer: IEntityXmlSerializer
    {
        private static readonly Dictionary<string, Type> SupportedEntityDeserializationMap =
            new Dictionary<string, Type>
            {
                {"CameraModel", typeof(Camera)},
                {"AreaModel", typeof(Area)},
                {"DoorModel", typeof(Door)},
            };

        public bool CanDeserializeEntity(XElement xelement)
        {
            // A null element, or one with no name, returns false instead of throwing.
            if (xelement?.Name.LocalName == null)
            {
                return false;
            }

            //All our entity from the server have the pattern "xxxModel', and we register them in a dictionary
            return SupportedEntityDeserializationMap.ContainsKey(xelement.Name.LocalName);
        }

        public T Deserialize<T>(string xml) where T : class
        {
            return Deserialize<T>(XDocument.Parse(xml).Root);
        }

        public T Deserialize<T>(XElement xelement) where T : class
        {
            // An unmatched root name falls back to T, so the serializer then expects T's own
            // contract name.
            Type entityType = GetEntityType(xelement) ?? typeof(T);

            var xmlSerializer = new DataContractSerializer(entityType);

            return (T)xmlSerializer.DeserializeFromXElement(xelement);
        }

        private Type GetEntityType(XElement xelement)
        {
            if (xelement.Name.LocalName == "CameraModel")
            {
                return typeof(Camera);
            }

            if (xelement.Name.LocalName == "AreaModel")
            {
                return typeof(Area);
            }

            if (xelement.Name.LocalName == "DoorModel")
            {
                return typeof(Door);
            }

            return null;
        }


        /// <summary>
        /// Maps the EntityType value to its class; any other value yields the abstract Entity.
        /// </summary>
        private Type GetEntityType(Entity entity)
        {
            if (entity.EntityType == EntityType.Camera)
            {
                return typeof(Camera);
            }

            if (entity.EntityType == EntityType.Area)
            {
                return typeof(Area);
            }

            if (entity.EntityType == EntityType.Door)
            {
                return typeof(Door);
            }

            return typeof(Entity);
        }

        public string Serialize<T>(T entity) where T : class
        {
            Type entityType = typeof(T);

            // because in class EntitySerializationHelper we are calling Serialize<IEntity>(entity)
            if (typeof(T) == typeof(Entity) || typeof(T) == typeof(IEntity))
                entityType = GetEntityType(entity as Entity);
            else
                entityType = typeof(T);

            // A new serializer is built on each call for the chosen type; for example,
            // Serialize<IEntity>(door) with EntityType Door builds one for Door.
            var xmlSerializer = new DataContractSerializer(entityType);
            var buffer = new StringBuilder();

            using (XmlWriter writer = XmlWriter.Create(buffer))
            {
                // Disposing the writer at the end of the using block flushes it into the buffer,
                // so the string is read only after that block.
                xmlSerializer.WriteObject(writer, entity);
            }

            return buffer.ToString();
        }
    }
}
