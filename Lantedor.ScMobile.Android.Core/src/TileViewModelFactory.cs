/*
 * Creates the tile view model wrapper for a selected entity, and only cameras are handled. Build
 * returns a live or playback camera wrapper, and BuildForPtzMode returns a live PTZ wrapper.
 * IsSupported is checked first, so a non-camera entity throws ArgumentOutOfRangeException. A
 * camera whose properties aren't CameraSelectionProperties yields null instead of throwing.
 */
using System;

using Lantedor.Mobile.Core.Messaging;
using Lantedor.ScMobile.Core.Entities;

namespace Lantedor.ScMobile.Android.Core
{
    public class TileViewModelFactory
    {
        /// <summary>
        /// Camera is the only supported type. The four listed types are known but unsupported, and
        /// any other value throws instead of returning false.
        /// </summary>
        public static bool IsSupported(EntityType entityType)
        {
            switch (entityType)
            {
                case EntityType.Camera:
                    return true;
                case EntityType.Archive:
                case EntityType.Exit:
                case EntityType.Area:
                case EntityType.Door:
                    return false;
                default:
                    throw new ArgumentOutOfRangeException("entityType", string.Format("Unimplemented entity type: {0}", entityType));
            }
        }

        public static ITileViewModelWrapper Build(INavigationProvider navigationProvider, IEntitySelectionProperties entitySelectionProperty, IMessageBus requestBus)
        {
            if (entitySelectionProperty == null)
            {
                throw new ArgumentNullException("entitySelectionProperty");
            }

            // Entity must be non-null. A known but unsupported type throws here, and an unknown
            // type throws inside IsSupported.
            if (!IsSupported(entitySelectionProperty.Entity.EntityType))
            {
                throw new ArgumentOutOfRangeException("entitySelectionProperty", string.Format("Cannot build an ITileViewModelWrapper instance for entity type: {0}", entitySelectionProperty.Entity.EntityType));
            }

            switch (entitySelectionProperty.Entity.EntityType)
            {
                case EntityType.Camera:
                    {
                        // A Camera entity whose properties aren't CameraSelectionProperties falls
                        // through to return null.
                        var cameraSelectionProperties = entitySelectionProperty as CameraSelectionProperties;
                        if (cameraSelectionProperties != null)
                        {
                            // IsLive picks the wrapper: true gives a live camera tile, false gives
                            // a playback one.
                            if (cameraSelectionProperties.IsLive)
                            {
                                return new LiveCameraTileViewModelWrapper(navigationProvider, cameraSelectionProperties, requestBus);
                            }

                            return new PlaybackCameraTileViewModelWrapper(navigationProvider, cameraSelectionProperties, requestBus);
                        }
                    }
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            return null;
        }

        /// <summary>
        /// Works like Build, except that only a live camera yields a wrapper; a playback camera
        /// returns null instead of a playback wrapper.
        /// </summary>
        public static ITileViewModelWrapper BuildForPtzMode(INavigationProvider navigationProvider, IEntitySelectionProperties entitySelectionProperty, IMessageBus requestBus)
        {
            if (entitySelectionProperty == null)
            {
                throw new ArgumentNullException("entitySelectionProperty");
            }

            if (!IsSupported(entitySelectionProperty.Entity.EntityType))
            {
                throw new ArgumentOutOfRangeException("entitySelectionProperty", string.Format("Cannot build an ITileViewModelWrapper instance for entity type: {0}", entitySelectionProperty.Entity.EntityType));
            }

            switch (entitySelectionProperty.Entity.EntityType)
            {
                case EntityType.Camera:
                    {
                        var cameraSelectionProperties = entitySelectionProperty as CameraSelectionProperties;
                        if (cameraSelectionProperties != null && cameraSelectionProperties.IsLive)
                        {
                            return new LivePtzCameraTileViewModelWrapper(navigationProvider, cameraSelectionProperties, requestBus);
                        }
                    }
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            return null;
        }
    }
}
