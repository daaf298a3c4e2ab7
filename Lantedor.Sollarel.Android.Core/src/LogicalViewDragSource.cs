using System;
using System.Runtime.Serialization;

using Lantedor.ScMobile.Core.Entities;

namespace Lantedor.Sollarel.Android.Core
{
    /// <summary>
    /// Class containing all helpers methods related to dragging support from a LogicalView to another LogicalView.
    /// </summary>
    public class LogicalViewDragSource
    {
        /// <summary>
        /// Builds a string containing the drag description from an entity
        /// </summary>
        /// <param name="entity">Entity used to build the drag description string</param>
        /// <returns>The string containing the drag description</returns>
        public static string BuildDragDescription(IEntity entity)
        {
            if (entity == null) throw new ArgumentNullException(nameof(entity));

            // Fields are joined with semicolons and are not escaped, so a name containing ';' adds
            // an extra field for anyone splitting this string.
            return $"{entity.EntityType};{entity.Guid};{entity.Name}";
        }

        /// <summary>
        /// Builds a drag metdata object from an <see cref="IEntity"/> 
        /// </summary>
        /// <param name="entity">Entity used to build the drag metadata</param>
        /// <returns>The drag metadata object</returns>
        public static LogicalViewDragMetadata BuildDragMetadata(IEntity entity)
        {
            if (entity == null) throw new ArgumentNullException(nameof(entity));

            return new LogicalViewDragMetadata()
            {
                Entity = entity
            };
        }

        /// <summary>
        /// Builds the drag mime type from an <see cref="EntityType"/>
        /// </summary>
        /// <param name="entityType">EntityType used to build the drap mime type</param>
        /// <returns>The string containing the mime type</returns>
        public static string BuildMimeType(EntityType entityType)
        {
            // The enum name is lower-cased, so EntityType.Camera gives
            // "application/vnd.lantedor.camera"; renaming an enum member changes the MIME type both
            // sides must agree on.
            return $"application/vnd.lantedor.{entityType.ToString().ToLower()}";
        }

        /// <summary>
        /// Builds the entity drag mime type from an <see cref="IEntity"/> object
        /// </summary>
        /// <param name="entity">Entity used to build the drag mime type</param>
        /// <returns>The string containing the mime type</returns>
        public static string BuildMimeType(IEntity entity)
        {
            if (entity == null) throw new ArgumentNullException(nameof(entity));

            return BuildMimeType(entity.EntityType);
        }

        /// <summary>
        /// Deserializes the drag metadata string
        /// </summary>
        /// <param name="data">The data string to deserialize</param>
        /// <returns>The deserialzed drag metadata object</returns>
        public static LogicalViewDragMetadata DeserializeDragMetadata(string data)
        {
            // Empty input is rejected here instead of being passed to the XML deserializer.
            if (string.IsNullOrEmpty(data)) throw new ArgumentException("Cannot be null or empty", nameof(data));

            var entity = EntityModelSerializationHelper.XmlDeserialize(data);

            // A null result from the deserializer is reported as an ArgumentException, so callers
            // handle one exception type for bad input.
            if (entity == null)
            {
                throw new ArgumentException("Failed deserialization", nameof(data));
            }

            return new LogicalViewDragMetadata()
            {
                Entity = entity
            };
        }

        /// <summary>
        /// Checks whether or not the entity is draggable within the LogicalView
        /// </summary>
        /// <param name="entity">The entity to check</param>
        /// <returns>True if the entity can be dragged, false otherwise</returns>
        public static bool IsDraggable(IEntity entity)
        {
            if (entity == null) throw new ArgumentNullException(nameof(entity));

            // Only cameras can be dragged; doors are a known type that is refused.
            switch (entity.EntityType)
            {
                case EntityType.Camera:
                    return true;
                case EntityType.Door:
                    return false;
                // Any entity type not listed throws instead of returning false, so a new
                // EntityType must be added to this switch before its entities reach this check.
                default:
                    throw new ArgumentOutOfRangeException(nameof(entity), $"Unhandled entity type: {entity.EntityType}");
            }
        }

        /// <summary>
        /// Serializes the drag metadata object to a string
        /// </summary>
        /// <param name="metadata">The metadata object to serialize</param>
        /// <returns>The serialized value of the object</returns>
        public static string SerializeDragMetadata(LogicalViewDragMetadata metadata)
        {
            if (metadata == null) throw new ArgumentNullException(nameof(metadata));

            // Only the entity is serialized, so DeserializeDragMetadata can rebuild the metadata
            // from the entity XML alone; any other field added to the metadata would be lost in
            // transit.
            return EntityModelSerializationHelper.XmlSerialize(metadata.Entity);
        }
    }

    /// <summary>
    /// Class summarizing the data transfer to clip drag information
    /// </summary>
    [DataContract]
    public class LogicalViewDragMetadata
    {
        /// <summary>
        /// Entity being sent.
        /// </summary>
        [DataMember]
        public IEntity Entity { get; set; }
    }
}
