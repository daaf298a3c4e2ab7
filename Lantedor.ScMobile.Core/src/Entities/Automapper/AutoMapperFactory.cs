/*
 * Builds one AutoMapper IMapper that converts in both directions between the XML-shaped types and
 * the domain types, and between the DAL types and the domain types. The domain-to-XML maps turn
 * booleans into "true"/"false" strings, turn timestamps and durations into text, and turn image
 * bytes into Base64. The DAL maps and the XML-to-domain maps are left to AutoMapper's name
 * matching. CreateMapper holds all the configuration and runs at most once, through the Lazy
 * field. Every caller then gets the same mapper from SharedMapperInstance.
 */
using AutoMapper;
using Lantedor.ScMobile.Core.Common;
using Lantedor.ScMobile.Core.RestCommands.Xml;
using Lantedor.ScMobile.Core.RestCommands.Xml.Door;
using System;
using System.Globalization;

namespace Lantedor.ScMobile.Core.Entities.Automapper
{
    public static class AutoMapperFactory
    {
        /// <summary>
        /// The first read builds the configuration and the mapper, which costs more than later
        /// reads. Later reads return the same cached instance.
        /// </summary>
        public static IMapper SharedMapperInstance
        {
            get
            {
                return m_sharedMapperCreator.Value;
            }
        }

        #region Generated - AutomapperFactory.ttinclude - Update only with the correct t4 return type

        /// <summary>
        /// Registers every type pair in a single MapperConfiguration. A conversion between two
        /// types not registered here fails at mapping time, so a new XML, DAL or domain type needs
        /// its own CreateMap call here.
        /// </summary>
        private static IMapper CreateMapper()
        {
            var configuration = new MapperConfiguration(cfg =>
            {
                #region Standard mapping

                // Include makes a call typed as EntityXml to Entity dispatch on the runtime type.
                // An AreaXml, CameraXml or DoorXml source then uses its own derived map below.
                cfg.CreateMap<EntityXml, Entity>()
                .Include<AreaXml, Area>()
                .Include<CameraXml, Camera>()
                .Include<DoorXml, Door>();

                // bool.ToString would give "True"/"False", so each flag is written as lowercase
                // "true"/"false" text. The derived maps below set the same three shared and
                // synchronized flags again for themselves.
                cfg.CreateMap<Entity, EntityXml>()
                .Include<Area, AreaXml>()
                .Include<Camera, CameraXml>()
                .Include<Door, DoorXml>()
                .ForMember(
                    dest => dest.IsSharedOverrideAsString, opt => { opt.MapFrom(src => src.IsSharedOverride ? "true" : "false"); })
                .ForMember(
                    dest => dest.IsSharedAsString, opt => { opt.MapFrom(src => src.IsShared ? "true" : "false"); })
                .ForMember(
                    dest => dest.IsSynchronizedAsString, opt => { opt.MapFrom(src => src.IsSynchronized ? "true" : "false"); });

                // The XML-to-domain direction has no custom members and relies on matching member
                // names.
                cfg.CreateMap<CameraXml, Camera>();

                // Besides the entity flags, the ghost and PTZ flags are written as lowercase text.
                // For example, IsPtz == true becomes IsPtzAsString == "true".
                cfg.CreateMap<Camera, CameraXml>()
                .ForMember(
                    dest => dest.IsGhostAsString, opt => { opt.MapFrom(src => src.IsGhost ? "true" : "false"); })
                .ForMember(
                    dest => dest.IsPtzAsString, opt => { opt.MapFrom(src => src.IsPtz ? "true" : "false"); })
                .ForMember(
                    dest => dest.IsSharedOverrideAsString, opt => { opt.MapFrom(src => src.IsSharedOverride ? "true" : "false"); })
                .ForMember(
                    dest => dest.IsSharedAsString, opt => { opt.MapFrom(src => src.IsShared ? "true" : "false"); })
                .ForMember(
                    dest => dest.IsSynchronizedAsString, opt => { opt.MapFrom(src => src.IsSynchronized ? "true" : "false"); });

                cfg.CreateMap<DoorXml, Door>();

                // The lock, open and maintenance flags are written as lowercase text, along with
                // the shared and synchronized flags shared by all entities.
                cfg.CreateMap<Door, DoorXml>()
                .ForMember(
                    dest => dest.IsLockedAsString, opt => { opt.MapFrom(src => src.IsLocked ? "true" : "false"); })
                .ForMember(
                    dest => dest.IsOpenAsString, opt => { opt.MapFrom(src => src.IsOpen ? "true" : "false"); })
                .ForMember(
                    dest => dest.MaintenanceModeAsString, opt => { opt.MapFrom(src => src.MaintenanceMode ? "true" : "false"); })
                .ForMember(
                    dest => dest.IsSharedOverrideAsString, opt => { opt.MapFrom(src => src.IsSharedOverride ? "true" : "false"); })
                .ForMember(
                    dest => dest.IsSharedAsString, opt => { opt.MapFrom(src => src.IsShared ? "true" : "false"); })
                .ForMember(
                    dest => dest.IsSynchronizedAsString, opt => { opt.MapFrom(src => src.IsSynchronized ? "true" : "false"); });

                cfg.CreateMap<AreaXml, Area>();

                // The domain member IsFederated feeds IsFederatedDirectoryAsString. The names
                // differ, so name matching alone would not connect these two members, and the
                // explicit MapFrom is needed.
                cfg.CreateMap<Area, AreaXml>()
                .ForMember(
                    dest => dest.IsFederatedDirectoryAsString, opt => { opt.MapFrom(src => src.IsFederated ? "true" : "false"); })
                .ForMember(
                    dest => dest.IsSharedOverrideAsString, opt => { opt.MapFrom(src => src.IsSharedOverride ? "true" : "false"); })
                .ForMember(
                    dest => dest.IsSharedAsString, opt => { opt.MapFrom(src => src.IsShared ? "true" : "false"); })
                .ForMember(
                    dest => dest.IsSynchronizedAsString, opt => { opt.MapFrom(src => src.IsSynchronized ? "true" : "false"); });

                cfg.CreateMap<DoorOverrideXml, DoorOverride>();

                // Only the locked flag needs text conversion. The other members map by name.
                cfg.CreateMap<DoorOverride, DoorOverrideXml>()
                .ForMember(
                    dest => dest.IsLockedAsString, opt => { opt.MapFrom(src => src.IsLocked ? "true" : "false"); });

                cfg.CreateMap<DurationInfo, DurationInfoXml>();

                cfg.CreateMap<DurationInfoXml, DurationInfo>();

                cfg.CreateMap<DoorSide, DoorSideXml>();

                cfg.CreateMap<DoorSideXml, DoorSide>();

                cfg.CreateMap<DoorEventXml, DoorEvent>();

                // A null Image is checked first because Convert.ToBase64String throws on a null
                // array. A missing image stays null in the XML instead. For example, the bytes {
                // 1, 2, 3 } become "AQID".
                cfg.CreateMap<DoorEvent, DoorEventXml>()
                .ForMember(
                dest => dest.ImageBase64, opt => { opt.MapFrom(src => src.Image == null ? null : Convert.ToBase64String(src.Image)); });

                cfg.CreateMap<DoorEventNotification, DoorEventNotificationXml>();

                cfg.CreateMap<DoorEventNotificationXml, DoorEventNotification>();

                cfg.CreateMap<CameraInfoCommandResultXml, CameraInfoCommandResult>();

                // Each capability flag is written as lowercase "true" or "false", one ForMember
                // per flag. A new flag added to CameraInfoCommandResult needs its own entry here
                // to get this format.
                cfg.CreateMap<CameraInfoCommandResult, CameraInfoCommandResultXml>()
                .ForMember(
                    dest => dest.CanAddBookmarkAsString, opt => { opt.MapFrom(src => src.CanAddBookmark ? "true" : "false"); })
                .ForMember(
                    dest => dest.CanCenterOnClickAsString, opt => { opt.MapFrom(src => src.CanCenterOnClick ? "true" : "false"); })
                .ForMember(
                    dest => dest.CanExecuteBasicPtzOperationsAsString, opt => { opt.MapFrom(src => src.CanExecuteBasicPtzOperations ? "true" : "false"); })
                .ForMember(
                    dest => dest.CanRecordManuallyAsString, opt => { opt.MapFrom(src => src.CanRecordManually ? "true" : "false"); })
                .ForMember(
                    dest => dest.CanUseDigitalZoomAsString, opt => { opt.MapFrom(src => src.CanUseDigitalZoom ? "true" : "false"); })
                .ForMember(
                    dest => dest.CanUseFocusIrisElementsAsString, opt => { opt.MapFrom(src => src.CanUseFocusIrisElements ? "true" : "false"); })
                .ForMember(
                    dest => dest.CanUsePresetsAsString, opt => { opt.MapFrom(src => src.CanUsePresets ? "true" : "false"); })
                .ForMember(
                    dest => dest.CanUseSpecificCommandsAsString, opt => { opt.MapFrom(src => src.CanUseSpecificCommands ? "true" : "false"); })
                .ForMember(
                    dest => dest.CanViewLiveAsString, opt => { opt.MapFrom(src => src.CanViewLive ? "true" : "false"); })
                .ForMember(
                    dest => dest.CanViewPlaybackAsString, opt => { opt.MapFrom(src => src.CanViewPlayback ? "true" : "false"); })
                .ForMember(
                    dest => dest.SupportIrisElementAsString, opt => { opt.MapFrom(src => src.SupportIrisElement ? "true" : "false"); })
                .ForMember(
                    dest => dest.SupportFocusElementAsString, opt => { opt.MapFrom(src => src.SupportFocusElement ? "true" : "false"); });

                cfg.CreateMap<DoorInfoCommandResultXml, DoorInfoCommandResult>();

                // The three permission flags get the same lowercase text conversion as the entity
                // flags.
                cfg.CreateMap<DoorInfoCommandResult, DoorInfoCommandResultXml>()
                .ForMember(
                    dest => dest.CanChangeMaintenanceModeAsString, opt => { opt.MapFrom(src => src.CanChangeMaintenanceMode ? "true" : "false"); })
                .ForMember(
                    dest => dest.CanExplicitlyUnlockDoorAsString, opt => { opt.MapFrom(src => src.CanExplicitlyUnlockDoor ? "true" : "false"); })
                .ForMember(
                    dest => dest.CanOverrideUnlockSchedulesAsString, opt => { opt.MapFrom(src => src.CanOverrideUnlockSchedules ? "true" : "false"); });

                cfg.CreateMap<BookmarkXml, Bookmark>();

                // The "s" format with InvariantCulture writes yyyy-MM-ddTHH:mm:ss. It has no
                // fraction and no offset, so sub-second precision is dropped and the text carries
                // no UTC marker.
                cfg.CreateMap<Bookmark, BookmarkXml>()
                .ForMember(
                    dest => dest.TimestampUtcAsString, opt => { opt.MapFrom(src => src.TimestampUtc.ToString("s", CultureInfo.InvariantCulture)); });

                cfg.CreateMap<GetBookmarksCommandResultXml, GetBookmarksCommandResult>();

                cfg.CreateMap<GetBookmarksCommandResult, GetBookmarksCommandResultXml>();

                cfg.CreateMap<MotionEventXml, MotionEvent>();

                // "F0" writes the duration as whole seconds, rounded. For example, 90.6 seconds
                // becomes "91". Level is written with its own ToString, and the timestamp uses the
                // same "s" pattern as the bookmark map.
                cfg.CreateMap<MotionEvent, MotionEventXml>()
                .ForMember(
                    dest => dest.DurationInSecondsAsString, opt => { opt.MapFrom(src => src.Duration.TotalSeconds.ToString("F0")); })
                .ForMember(
                    dest => dest.LevelAsString, opt => { opt.MapFrom(src => src.Level.ToString()); })
                .ForMember(
                    dest => dest.TimestampUtcAsString, opt => { opt.MapFrom(src => src.TimestampUtc.ToString("s", CultureInfo.InvariantCulture)); });

                // The result wrappers map by name. Their nested event, sequence and range members
                // can be converted only because the element maps are registered in this same
                // configuration.
                cfg.CreateMap<MotionEventsResultXml, MotionEventsResult>();

                cfg.CreateMap<MotionEventsResult, MotionEventsResultXml>();

                cfg.CreateMap<CameraPlaybackSequencesCommandResultXml, CameraPlaybackSequencesCommandResult>();

                cfg.CreateMap<CameraPlaybackSequencesCommandResult, CameraPlaybackSequencesCommandResultXml>();

                cfg.CreateMap<VideoSequenceXml, VideoSequence>();

                cfg.CreateMap<VideoSequence, VideoSequenceXml>();

                cfg.CreateMap<VideoSequenceTimeRangeXml, VideoSequenceTimeRange>();

                // Both range ends are written in the invariant "s" pattern, so they sort as text
                // in time order.
                cfg.CreateMap<VideoSequenceTimeRange, VideoSequenceTimeRangeXml>()
                .ForMember(
                    dest => dest.StartTimeUtcAsString, opt => { opt.MapFrom(src => src.StartTimeUtc.ToString("s", CultureInfo.InvariantCulture)); })
                .ForMember(
                    dest => dest.EndTimeUtcAsString, opt => { opt.MapFrom(src => src.EndTimeUtc.ToString("s", CultureInfo.InvariantCulture)); });

                // These two maps go one way only, from the REST result types to the model types.
                // No reverse map is registered for them.
                cfg.CreateMap<AdjustmentRuleRestResult, AdjustmentRuleModel>();

                cfg.CreateMap<AdjustmentSpanRestResult, AdjustmentSpanModel>();

                // Include lets a call typed against the interfaces IEntityDal and IEntity pick the
                // concrete Area, Camera or Door map from the runtime type.
                cfg.CreateMap<IEntityDal, IEntity>()
                .Include<AreaDal, Area>()
                .Include<CameraDal, Camera>()
                .Include<DoorDal, Door>();

                // The reverse dispatch sends each concrete domain entity to its matching DAL
                // class.
                cfg.CreateMap<IEntity, IEntityDal>()
                .Include<Area, AreaDal>()
                .Include<Camera, CameraDal>()
                .Include<Door, DoorDal>();

                cfg.CreateMap<EntityTypeDal, EntityType>();

                cfg.CreateMap<EntityType, EntityTypeDal>();

                // The concrete DAL maps that the Include calls above point to. They map by name
                // only, with no member overrides.
                cfg.CreateMap<CameraDal, Camera>();

                cfg.CreateMap<Camera, CameraDal>();

                cfg.CreateMap<AreaDal, Area>();

                cfg.CreateMap<Area, AreaDal>();

                cfg.CreateMap<DoorDal, Door>();

                cfg.CreateMap<Door, DoorDal>();

                // The cache entity maps both ways so a cached entity list can be stored and
                // restored.
                cfg.CreateMap<EntityListCacheEntity, EntityListCacheModel>();

                cfg.CreateMap<EntityListCacheModel, EntityListCacheEntity>();

                #endregion
            });

            // The mapper is bound to this configuration. Maps cannot be added after this point.
            return configuration.CreateMapper();
        }

        /// <summary>
        /// This static field holds the Lazy wrapper. Lazy&lt;T&gt; uses thread-safe initialization
        /// by default, so calls racing on SharedMapperInstance still run CreateMapper only once.
        /// </summary>
        private static Lazy<IMapper> m_sharedMapperCreator = new Lazy<IMapper>(CreateMapper);
        #endregion
    }
}
