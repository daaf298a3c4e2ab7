/*
 * Turns a favorite back into an entity, but only for cameras: a Camera is built from a
 * CameraFavorite's fields, including IsPtz.
 */
using Lantedor.ScMobile.Core.Entities;

namespace Lantedor.ScMobile.Core.Common
{
    public static class FavoriteExtensions
    {
        public static IEntity ToEntity(this Favorite fav)
        {
            if (fav.EntityType == EntityType.Camera)
            {
                if (fav is CameraFavorite camFav)
                {
                    return new Camera
                    {
                        Guid = camFav.Guid,
                        IsShared = camFav.IsShared,
                        IsSharedOverride = camFav.IsSharedOverride,
                        IsSynchronized = camFav.IsSynchronized,
                        Name = camFav.Name,
                        IsPtz = camFav.IsPtz
                    };
                }

                // A camera-typed favorite that is not a CameraFavorite yields null, and so does
                // any non-camera favorite.
                return null;
            }

            return null;
        }
    }
}
