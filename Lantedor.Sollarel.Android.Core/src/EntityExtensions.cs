/*
 * Display helpers for entity rows: they pick a drawable icon for a security center entity and
 * shorten titles for both entity kinds. Titles longer than maxLen, 25 characters by default, are
 * cut and marked with three dots. Only sites and accounts get a title on the Sollarel side.
 */
using Lantedor.ScMobile.Core.Entities;
using Lantedor.Sollarel.Mobile.Core.Common;

namespace Lantedor.Sollarel.Android.Core
{
    public static class EntityExtensions
    {
        /// <summary>
        ///     Icon resource id for Camera and Area
        /// </summary>        
        public static int GetIconResourceId(this IEntity entity)
        {
            switch(entity.EntityType)
            {
                case ScMobile.Core.Entities.EntityType.Camera:
                    // A camera type whose object is a Camera with IsPtz set gets the dome icon;
                    // every other camera gets the plain camera icon.
                    if (entity is Camera camera && camera.IsPtz)
                    {
                        return Resource.Drawable.dome64;
                    }
                    return Resource.Drawable.camera64;
                case ScMobile.Core.Entities.EntityType.Area:
                    return Resource.Drawable.area64;
                default:
                    // Any type other than camera or area gets the error drawable.
                    return Resource.Drawable.error;
            }
        }

        #region Private Constants

        ///<summary>
        ///    Entity formatting
        ///</summary>        
        const string TruncatedEntityFormat = "{0}...";

        #endregion
        /// <summary>
        ///     Truncated title for Camera, Area or Door...
        /// </summary>        
        public static string GetTruncatedTitle(this IEntity entity, int maxLen = 25)
        {
            string title = string.Empty;
            // A null name gives an empty title.
            if (entity.Name != null)
            {
                title = entity.Name;
                // A name of exactly maxLen characters is kept whole. With maxLen 25, a
                // 30-character name becomes its first 25 characters plus "...", 28 characters in
                // all.
                if (entity.Name.Length > maxLen)
                {
                    title = string.Format(System.Globalization.CultureInfo.InvariantCulture, TruncatedEntityFormat, entity.Name.Substring(0, maxLen));
                }
            }
            return title;
        }

        public static string GetTruncatedTitle(this ISollarelEntity entity, int maxLen = 25)
        {
            string title = string.Empty;

            // Only user sites and client accounts have a title; any other type keeps the empty
            // string.
            if (entity.SollarelEntityType == SollarelEntityType.UserSite)
            {
                title = ((SollarelUserSiteEntity)entity).AccountName;
            }
            else if (entity.SollarelEntityType == SollarelEntityType.ClientAccount)
            {
                title = ((SollarelClientAccountEntity)entity).AccountName;
            }

            // Uses the same cut as the IEntity overload: for example, with maxLen 10 "Northern
            // Region" becomes "Northern R...".
            if (title.Length > maxLen)
            {
                title = string.Format(System.Globalization.CultureInfo.InvariantCulture, TruncatedEntityFormat, title.Substring(0, maxLen));
            }
            return title;
        }


    }
}
