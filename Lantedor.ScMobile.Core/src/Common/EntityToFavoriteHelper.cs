/*
 * Converts an entity into the favorite record that gets stored, copying its identity, name and
 * sharing flags. Cameras become a CameraFavorite with IsPtz read from the Camera instance, and any
 * other type becomes a plain Favorite. A null entity throws ArgumentNullException.
 */
using Lantedor.ScMobile.Core.Entities;
using System;

namespace Lantedor.ScMobile.Core.Common
{
    public class EntityToFavoriteHelper
    {
        public static Favorite GetFavoriteFromEntity(IEntity entity)
        {
            if (entity != null)
            {
                if (entity.EntityType == EntityType.Camera)
                {
                    var camera = entity as Camera;

                    // Timestamp is left at its default here; DefaultFavoritesProvider sets it
                    // after this call. IsPtz is assigned after the constructor has created
                    // ExtraInfo, so its setter adds the key to a fresh dictionary.
                    return new CameraFavorite
                    {
                        EntityType = entity.EntityType,
                        Guid = entity.Guid,
                        IsShared = entity.IsShared,
                        IsSharedOverride = entity.IsSharedOverride,
                        IsSynchronized = entity.IsSynchronized,
                        Name = entity.Name,
                        IsPtz = camera.IsPtz
                    };
                }
                else
                {
                    return new Favorite
                    {
                        EntityType = entity.EntityType,
                        Guid = entity.Guid,
                        IsShared = entity.IsShared,
                        IsSharedOverride = entity.IsSharedOverride,
                        IsSynchronized = entity.IsSynchronized,
                        Name = entity.Name
                    };
                }
            }
            else
            {
                throw new ArgumentNullException("entity");
            }
        }
    }
}
