namespace Lantedor.Sollarel.Android.Core
{
    using System;
    using Lantedor.ScMobile.Core.Entities;
    using Lantedor.Sollarel.Mobile.Core;
    using Lantedor.Mobile.Core.Messaging;

    /// <summary>
    /// Allows the generation of TileViewModels.
    /// </summary>
    public class TileViewModelFactory
    {
        /// <summary>
        /// Builds the tile view model.
        /// </summary>
        /// <param name="navigationProvider">The navigation provider to use.</param>
        /// <param name="entitySelectionProperty">The entity selection properties</param>
        /// <returns>A new instance of an ITileViewModelWrapper implementation.</returns>
        public static ITileViewModelWrapper Build(INavigationProvider navigationProvider, IEntitySelectionProperties entitySelectionProperty, IMessageBus requestBus)
        {
            if (entitySelectionProperty == null)
            {
                throw new ArgumentNullException(nameof(entitySelectionProperty));
            }

            // IsSupported throws for unknown types and returns false for Area and Alarm. Those two
            // reach this exception.
            if (!IsSupported(entitySelectionProperty.Entity.EntityType))
            {
                throw new ArgumentOutOfRangeException(nameof(entitySelectionProperty), $"Cannot build an ITileViewModelWrapper instance for entity type: {entitySelectionProperty.Entity.EntityType}");
            }

            switch (entitySelectionProperty.Entity.EntityType)
            {
                case EntityType.Camera:

                    // Properties that are not CameraSelectionProperties yield null rather than an
                    // exception, so callers that cast the result must allow for null.
                    CameraSelectionProperties cameraSelectionProperties = entitySelectionProperty as CameraSelectionProperties;

                    if (cameraSelectionProperties != null)
                    {
                        // IsLive alone chooses between the live wrapper and the playback wrapper.
                        return cameraSelectionProperties.IsLive
                            ? (ITileViewModelWrapper)new LiveCameraTileViewModelWrapper(navigationProvider, cameraSelectionProperties, requestBus)
                            : (ITileViewModelWrapper)new PlaybackCameraTileViewModelWrapper(navigationProvider, cameraSelectionProperties, requestBus);
                    }
                    else
                    {
                        return null;
                    }

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Builds a tile view model for ptz mode
        /// </summary>
        /// <param name="navigationProvider">The navigation provider to use.</param>
        /// <param name="entitySelectionProperty">The entity selection properties</param>
        /// <param name="requestBus">The request bus for communication with outside</param>
        public static ITileViewModelWrapper BuildForPtzMode(INavigationProvider navigationProvider, IEntitySelectionProperties entitySelectionProperty, IMessageBus requestBus)
        {
            if (entitySelectionProperty == null)
            {
                throw new ArgumentNullException(nameof(entitySelectionProperty));
            }

            if (!IsSupported(entitySelectionProperty.Entity.EntityType))
            {
                throw new ArgumentOutOfRangeException(nameof(entitySelectionProperty), $"Cannot build an ITileViewModelWrapper instance for entity type: {entitySelectionProperty.Entity.EntityType}");
            }

            switch (entitySelectionProperty.Entity.EntityType)
            {
                case EntityType.Camera:

                    CameraSelectionProperties cameraSelectionProperties = entitySelectionProperty as CameraSelectionProperties;

                    // PTZ needs a live camera. Playback selections, and properties that are not
                    // camera properties, yield null.
                    if (cameraSelectionProperties != null && cameraSelectionProperties.IsLive)
                    {
                        return new LivePtzCameraTileViewModelWrapper(navigationProvider, cameraSelectionProperties, requestBus);
                    }

                    // The camera is not live, PTZ control not available
                    return null;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Determines whether the type of the entity is supported by the factory.
        /// </summary>
        /// <param name="entityType">The type of the entity.</param>
        /// <returns>
        /// <c>true</c> if the type of the entity is supported by the factory; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsSupported(EntityType entityType)
        {
            // There are three outcomes. Camera returns true, the two listed types return false,
            // and any other value throws.
            switch (entityType)
            {
                case EntityType.Camera:
                    return true;

                case EntityType.Area:
                case EntityType.Alarm:

                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(entityType), $"Unimplemented entity type: {entityType}");
            }

            return false;
        }
    }
}
