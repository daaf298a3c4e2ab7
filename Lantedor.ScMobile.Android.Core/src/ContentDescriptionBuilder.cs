/*
 * Turns a viewable entity into a serialized description string. From reads the entity's Guid and
 * type, works out the online and PTZ flags, hands them to the private constructor, and returns the
 * string SerializationHelper.ToJson produces for the new instance. Every property has a private
 * setter and the only constructor is private, so instances come only from From and exist just long
 * enough to be serialized.
 */
namespace Lantedor.ScMobile.Android.Core
{
    using Lantedor.Mobile.Core;
    using Lantedor.Mobile.Core.Data;
    using Lantedor.ScMobile.Core.Entities;
    using System;
    using System.Linq;
    using System.Runtime.Serialization;

    /// <summary>
    /// Registers CameraFavorite as a known type for data-contract serialization of this class.
    /// </summary>
    [KnownType(typeof(Lantedor.ScMobile.Core.Common.CameraFavorite))]
    [DataContract]
    public class ContentDescriptionBuilder
    {
        [DataMember(Name = "EntityType")]
        public string EntityType
        {
            get;
            private set;
        }

        [DataMember(Name = "HasThumbnail")]
        public bool HasThumbnail
        {
            get;
            private set;
        }

        [DataMember(Name = "Id")]
        public string Id
        {
            get;
            private set;
        }

        [DataMember(Name = "IsOnline")]
        public bool IsOnline
        {
            get;
            private set;
        }

        [DataMember(Name = "IsPtz")]
        public bool IsPtz
        {
            get;
            private set;
        }

        [DataMember(Name = "IsStreaming")]
        public bool IsStreaming
        {
            get;
            private set;
        }

        /// <summary>
        /// Reads the StringValueAttribute on the enum field whose name matches entityType and
        /// stores its StringValue as EntityType, so the JSON carries that string rather than the
        /// enum member name.
        /// </summary>
        private ContentDescriptionBuilder(Guid id, EntityType entityType, bool isOnline, bool isStreaming, bool isPtz, bool hasThumbnail)
        {
            // Gets the value attribute from enum
            StringValueAttribute enumValue =
                entityType.GetType()
                          .GetMember(entityType.ToString())
                          .Where(member => member.MemberType == global::System.Reflection.MemberTypes.Field)
                          .FirstOrDefault()
                          .GetCustomAttributes(typeof(StringValueAttribute), false)
                          .Cast<StringValueAttribute>()
                          .SingleOrDefault();
            EntityType = enumValue.StringValue;
            IsOnline = isOnline;
            // The "N" format gives the Guid as 32 hex digits with no hyphens or braces.
            Id = id.ToString("N");
            IsStreaming = isStreaming;
            IsPtz = isPtz;
            HasThumbnail = hasThumbnail;
        }

        /// <summary>
        /// Creates a description of a viewable object.
        /// </summary>
        /// <param name="entity">An entity.</param>
        /// <param name="hasThumbnail">Entity has thumbnail.</param>
        /// <param name="isStreaming">Entity is streaming.</param>
        public static string From(IEntity entity, bool hasThumbnail = false, bool isStreaming = false)
        {
            if (entity == null)
            {
                throw new ArgumentNullException("entity");
            }

            // Identify if the entity need to know if he can fall offline or can be streamed
            var isOnline = true;
            // Defaults: an entity counts as online and non-PTZ unless one of the branches below
            // changes that.
            var isPtz = false;
            var camera = entity as Camera;
            if (camera != null)
            {
                isPtz = camera.IsPtz;
                // A camera whose Status is null takes its online state from the caller's
                // isStreaming flag, so with isStreaming true it is described as online and with
                // false as offline.
                isOnline = camera.Status != null ? camera.IsOnline : isStreaming;
            }
            else
            {
                var canBeOffline = entity as IEntityCanFallOffline;
                // Entities that cannot fall offline, or whose Status is null, keep the default of
                // online.
                if (canBeOffline != null && canBeOffline.Status != null)
                {
                    // If the entity can fall offline, take the IsOnline property
                    isOnline = canBeOffline.IsOnline;
                }
            }

            var builder = new ContentDescriptionBuilder(entity.Guid, entity.EntityType, isOnline, isStreaming, isPtz, hasThumbnail);

            return builder.Serialize();
        }

        private string Serialize()
        {
            return SerializationHelper.ToJson(this);
        }
    }
}
