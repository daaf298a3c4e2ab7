/*
 * Static helpers that describe a logical-view entity for drag and drop. They build a
 * semicolon-joined description, a vendor MIME type per entity type and a metadata object whose
 * serialized form is only the entity's XML, and they check which entity types may be dragged.
 * Every helper that takes an entity or metadata rejects null with ArgumentNullException.
 */
using System;

using Lantedor.ScMobile.Core.Entities;


namespace Lantedor.ScMobile.Android.Core
{
    public class LogicalViewDragSource
    {
        #region Static

        public static String BuildDragDescription(IEntity entity)
        {
            if (entity == null)
            {
                throw new ArgumentNullException("entity");
            }

            // Example: a Camera entity named Lobby gives "Camera;<guid>;Lobby".
            return String.Format("{0};{1};{2}", entity.EntityType, entity.Guid, entity.Name);
        }


        public static LogicalViewDragMetadata BuildDragMetadata(IEntity entity)
        {
            if (entity == null)
            {
                throw new ArgumentNullException("entity");
            }

            return new LogicalViewDragMetadata { Entity = entity };
        }


        /// <summary>
        /// The type name is lower-cased. For example, EntityType.Camera gives
        /// "application/vnd.lantedor.camera".
        /// </summary>
        public static String BuildMimeType(EntityType entityType)
        {
            return String.Format("application/vnd.lantedor.{0}", entityType.ToString().ToLower());
        }


        public static String BuildMimeType(IEntity entity)
        {
            if (entity == null)
            {
                throw new ArgumentNullException("entity");
            }

            return BuildMimeType(entity.EntityType);
        }


        public static Boolean IsDraggable(IEntity entity)
        {
            if (entity == null)
            {
                throw new ArgumentNullException("entity");
            }

            // Each listed type returns false, so no handled entity is draggable; any other type
            // throws ArgumentOutOfRangeException.
            switch (entity.EntityType)
            {
                // Server
                case EntityType.Server:
                    return false;

                // Entities
                case EntityType.Camera:
                    return false;

                case EntityType.IOLinkable:
                case EntityType.Door:
                case EntityType.Area:
                    return false;

                default:
                    throw new ArgumentOutOfRangeException("entity", String.Format("Unhandled entity type: {0}", entity.EntityType));
            }
        }


        public static String SerializeDragMetadata(LogicalViewDragMetadata metadata)
        {
            if (metadata == null)
            {
                throw new ArgumentNullException("metadata");
            }

            // Only the entity is written; DeserializeDragMetadata rebuilds the metadata wrapper
            // around it.
            return EntityModelSerializationHelper.XmlSerialize(metadata.Entity);
        }


        public static LogicalViewDragMetadata DeserializeDragMetadata(String data)
        {
            if (String.IsNullOrEmpty(data))
            {
                throw new ArgumentException("Cannot be null or empty", "data");
            }

            // A result that is null or not an IEntity is reported as an ArgumentException rather
            // than returned.
            var entity = EntityModelSerializationHelper.XmlDeserialize(data) as IEntity;

            if (entity == null)
            {
                throw new ArgumentException("Failed deserialization", "data");
            }

            return new LogicalViewDragMetadata { Entity = entity };
        }

        #endregion
    }
}
