namespace Lantedor.Sollarel.Android.Core
{
    using System;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.Serialization;

    using Lantedor.Mobile.Core;
    using Lantedor.Mobile.Core.Data;
    using Lantedor.ScMobile.Core.Common;
    using Lantedor.ScMobile.Core.Entities;

    /// <summary>
    /// Helper contract used to generate the OS unique content tag. Should only be used with entities that can be used in Quickview.
    /// </summary>
    [DataContract]
    [KnownType(typeof(CameraFavorite))]
    public class ContentDescriptionBuilder
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ContentDescriptionBuilder" /> class.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="entityType">Type of the entity.</param>
        /// <param name="isOnline">if set to <c>true</c> [is online].</param>
        /// <param name="isStreaming">if set to <c>true</c> [is streaming].</param>
        /// <param name="isPtz">if set to <c>true</c> [is PTZ].</param>
        /// <param name="hasThumbnail">if set to <c>true</c> [has thumbnail].</param>
        private ContentDescriptionBuilder(Guid id, EntityType entityType, bool isOnline, bool isStreaming, bool isPtz, bool hasThumbnail)
        {
            // Get the string value for the entity type, we don't want enum value being stored but the real name
            var attributes =
                entityType.GetType()
                    .GetMember(entityType.ToString())
                    .Where(member => member.MemberType == MemberTypes.Field)
                    .FirstOrDefault()
                    .GetCustomAttributes(typeof(StringValueAttribute), false)
                    .Cast<StringValueAttribute>();

            // Now we can get the string value
            this.EntityType = attributes.SingleOrDefault().StringValue;
            this.IsOnline = isOnline;
            // The "N" format gives 32 hex digits without dashes, matching the Ids used by the
            // thumbnail store.
            this.Id = id.ToString("N");
            this.IsStreaming = isStreaming;
            this.IsPtz = isPtz;
            this.HasThumbnail = hasThumbnail;
        }

        /// <summary>
        /// Gets the type of the entity.
        /// </summary>
        /// <value>The type of the entity.</value>
        [DataMember(Name = "EntityType")]
        public string EntityType { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this instance has thumbnail.
        /// </summary>
        /// <value><c>true</c> if this instance has thumbnail; otherwise, <c>false</c>.</value>
        [DataMember(Name = "HasThumbnail")]
        public bool HasThumbnail { get; private set; }

        /// <summary>
        /// Gets the id.
        /// </summary>
        /// <value>The id.</value>
        [DataMember(Name = "Id")]
        public string Id { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this instance is online.
        /// </summary>
        /// <value><c>true</c> if this instance is online; otherwise, <c>false</c>.</value>
        [DataMember(Name = "IsOnline")]
        public bool IsOnline { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this instance is ptz.
        /// </summary>
        /// <value><c>true</c> if this instance is ptz; otherwise, <c>false</c>.</value>
        [DataMember(Name = "IsPtz")]
        public bool IsPtz { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this instance is streaming.
        /// </summary>
        /// <value><c>true</c> if this instance is streaming; otherwise, <c>false</c>.</value>
        [DataMember(Name = "IsStreaming")]
        public bool IsStreaming { get; private set; }

        /// <summary>
        /// Gets description of the object.
        /// </summary>
        /// <param name="entity">Entity.</param>
        /// <param name="hasThumbnail">if set to <c>true</c> [has thumbnail].</param>
        /// <param name="isStreaming">if set to <c>true</c> [is streaming].</param>
        /// <returns>
        /// An instance of the content description or null.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">entity</exception>
        public static string From(IEntity entity, bool hasThumbnail = false, bool isStreaming = false)
        {
            if (entity == null)
            {
                throw new ArgumentNullException("entity");
            }

            // Entities that cannot go offline, or whose status is unknown, are reported as online.
            bool isOnline = true;
            bool isPtz = false;

            var camera = entity as Camera;
            if (camera != null)
            {
                isPtz = camera.IsPtz;

                // If the camera status is unknown, fall back on the streaming state.
                isOnline = camera.Status == null ? isStreaming : camera.IsOnline;
            }
            else
            {
                var fallOffline = entity as IEntityCanFallOffline;
                if (fallOffline != null && fallOffline.Status != null)
                {
                    isOnline = fallOffline.IsOnline;
                }
            }

            // The result is JSON of the DataMember names above, so renaming them changes the tag
            // the OS sees.
            return new ContentDescriptionBuilder(entity.Guid, entity.EntityType, isOnline, isStreaming, isPtz, hasThumbnail).Serialize();
        }

        /// <summary>
        /// Serializes this instance.
        /// </summary>
        /// <returns>Serialization of the current instance.</returns>
        private string Serialize()
        {
            return SerializationHelper.ToJson(this);
        }
    }
}
