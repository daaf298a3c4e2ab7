using System.Globalization;
using Lantedor.ScMobile.Core.Entities;

namespace Lantedor.ScMobile.Android.Core
{
    /// <summary>
    /// Extension methods for entities.
    /// </summary>
    public static class EntityExtensions
    {
        private const string TruncatedEntityFormat = "{0}...";

        /// <summary>
        /// Gets the identifier of the icon resource.
        /// </summary>
        /// <param name="entity">The entity.</param>
        public static int GetIconResourceId(this IEntity entity)
        {
            // Unknown entity types get the error drawable rather than throwing.
            switch (entity.EntityType)
            {
                case EntityType.Camera:
                    var camera = entity as Camera;
                    // A camera-typed entity that is not a Camera instance gets the plain camera
                    // icon.
                    if (camera != null && camera.IsPtz)
                    {
                        // Ptz Camera
                        return Resource.Drawable.dome64;
                    }
                    else
                    {
                        return Resource.Drawable.camera64;
                    }

                case EntityType.Area:
                    return Resource.Drawable.area64;

                default:
                    return Resource.Drawable.error;
            }
        }

        /// <summary>
        /// Gets the display version of the entity name, truncated to a certain number of characters.
        /// </summary>
        public static string GetTruncatedTitle(this IEntity entity, int maxLen = 25)
        {
            // A null name yields an empty string. Longer names are cut to maxLen characters plus
            // "...", e.g. 30 characters with the default 25 become 28.
            var theText = string.Empty;
            if (entity.Name != null)
            {
                theText = entity.Name;
                if (entity.Name.Length > maxLen)
                {
                    theText = string.Format(CultureInfo.InvariantCulture, TruncatedEntityFormat, entity.Name.Substring(0, maxLen));
                }
            }
            return theText;
        }
    }
}
