/*
 * Builds one AutoMapper instance that converts between the stored Android and iOS setting types,
 * the persisted entity types and the model classes in this namespace. Most pairs are registered in
 * both directions, so data read from a platform store can be mapped to a model and mapped back for
 * writing. Selection properties need hand-written converters because they are interfaces whose
 * concrete type is chosen by the entity's type tag. The mapper is created on the first read of
 * SharedMapperInstance, and the same instance is returned afterwards.
 */
using System;
using AutoMapper;
using DefaultLiveTileOverviewSetting = Lantedor.ScMobile.Android.Core.DefaultSetting;
using LiveOverviewSettingIos = Lantedor.ScMobile.iOS.Universal.LiveOverviewSetting;
using TrackingSettingAndroid = Lantedor.ScMobile.Android.Core.TrackingSetting;
using TrackingSettingIos = Lantedor.ScMobile.iOS.Universal.TrackingSetting;
using Lantedor.ScMobile.Core.Entities;
using Lantedor.ScMobile.Core.Common;
using SslSettingIos = Lantedor.ScMobile.iOS.Universal.SslSetting;
using ShowEntityNamesSettingIos = Lantedor.ScMobile.iOS.Universal.ShowEntityNamesSetting;

namespace Lantedor.ScMobile.Core {
    public static class ConfigAutoMapperFactory {
        /// <summary>
        /// Lazy&lt;T&gt; in its default thread-safe mode runs CreateMapper at most once, even when
        /// several threads read SharedMapperInstance together; an exception thrown by CreateMapper
        /// is cached and rethrown on every later read.
        /// </summary>
        private static Lazy<IMapper> m_sharedMapperCreator = new Lazy<IMapper>(CreateMapper);

        /// <summary>
        /// Gets a shared Automapper.
        /// </summary>
        /// <value>AutoMapper</value>
        /// <remarks>
        /// The creation of an Automapper is expensive, so sharing an Automapper is preferred over creating multiple Automapper, the state
        /// is the same for everyone.
        /// </remarks>
        public static IMapper SharedMapperInstance {
            get {
                return m_sharedMapperCreator.Value;
            }
        }

        /// <summary>
        /// Registers every map in one configuration; if a pair is not registered here, a later Map
        /// call for those types fails at run time.
        /// </summary>
        private static IMapper CreateMapper() {
            var configuration = new MapperConfiguration(cfg => {
                // Both platforms' tracking settings map to the same TrackingSettingModel by
                // matching property names, so one model can be filled from either platform.
                cfg.CreateMap<TrackingSettingAndroid, TrackingSettingModel>();
                cfg.CreateMap<TrackingSettingModel, TrackingSettingAndroid>();

                cfg.CreateMap<TrackingSettingIos, TrackingSettingModel>();
                cfg.CreateMap<TrackingSettingModel, TrackingSettingIos>();

                cfg.CreateMap<DefaultLiveTileOverviewSetting, DefaultLiveTileOverviewSettingModel>();
                cfg.CreateMap<DefaultLiveTileOverviewSettingModel, DefaultLiveTileOverviewSetting>();

                cfg.CreateMap<LiveOverviewSettingIos, DefaultLiveTileOverviewSettingModel>();
                cfg.CreateMap<DefaultLiveTileOverviewSettingModel, LiveOverviewSettingIos>();

                cfg.CreateMap<Settings, DebugSettingsModel>();
                cfg.CreateMap<DebugSettingsModel, Settings>();

                cfg.CreateMap<Credential, CredentialModel>();
                cfg.CreateMap<CredentialModel, Credential>();

                cfg.CreateMap<Common.Configuration, ServerConfigurationModel>();
                cfg.CreateMap<ServerConfigurationModel, Common.Configuration>();

                cfg.CreateMap<ServerConfigurations, ServerConfigurationsModel>();
                cfg.CreateMap<ServerConfigurationsModel, ServerConfigurations>();

                cfg.CreateMap<SavedTileLayouts, SavedTileLayoutsModel>();
                cfg.CreateMap<SavedTileLayoutsModel, SavedTileLayouts>();

                cfg.CreateMap<ServerSavedTileLayouts, ServerSavedTileLayoutsModel>();
                cfg.CreateMap<ServerSavedTileLayoutsModel, ServerSavedTileLayouts>();

                cfg.CreateMap<SavedTileLayout, SavedTileLayoutModel>();
                cfg.CreateMap<SavedTileLayoutModel, SavedTileLayout>();

                cfg.CreateMap<TileState, TileStateModel>();
                cfg.CreateMap<TileStateModel, TileState>();

                // Selection properties are interfaces, so name-based mapping cannot choose a
                // concrete type; ConvertUsing builds the concrete object by hand from the entity's
                // EntityType.
                cfg.CreateMap<ISavedEntitySelectionProperties, IEntitySelectionProperties>()
                    .ConvertUsing((source, _) => {
                        // An empty tile has no selection; AutoMapper 8 and later hand that null to the converter.
                        if (source == null) return null;
                        // The EntityType tag picks the branch, and the as-casts below rely on it:
                        // if the object is not really the matching saved type, the cast yields
                        // null and the next member access throws.
                        switch (source.Entity.EntityType) {
                            case EntityType.Camera: {
                                    var typedSource = source as SavedCameraSelectionProperties;
                                    var entity = source.Entity as Camera;

                                    // A new camera is built from the saved one by copying the
                                    // constructor arguments and the five listed properties; any
                                    // other state on the saved entity is not carried over.
                                    var realCamera = new Entities.Camera(entity.Guid, entity.IsSynchronized, entity.IsShared, entity.IsSharedOverride, entity.IsPtz) {
                                        IsGhost = entity.IsGhost,
                                        IsOnline = entity.IsOnline,
                                        Name = entity.Name,
                                        Status = entity.Status,
                                        StreamingTypes = entity.StreamingTypes
                                    };

                                    // A missing saved time stays null through the ?. call instead
                                    // of throwing.
                                    return new CameraSelectionProperties(realCamera,
                                        typedSource.IsLive,
                                        typedSource.LastTimeInformation?.ToDateTimeInformation(),
                                        typedSource.IsOverview);
                                }

                            case EntityType.Door: {
                                    var typedSource = source as SavedDoorSelectionProperties;

                                    var entity = source.Entity as Door;
                                    // The door is rebuilt from its fields with null as the last
                                    // constructor argument, so whatever that argument holds is not
                                    // restored.
                                    var realDoor = new Door(entity.Guid, entity.Name, entity.Status, entity.IsSynchronized, entity.IsShared, entity.IsSharedOverride, entity.IsLocked, entity.IsOpen, entity.MaintenanceMode, entity.IsOnline, null);

                                    return new DoorSelectionProperties(realDoor, typedSource.IsLive);
                                }
                            default:
                                // Only cameras and doors are handled; any other entity type throws
                                // and aborts the whole Map call.
                                throw new NotImplementedException($"Unimplemented conversion for {source.Entity.EntityType}");
                        }
                    });

                // Reverse direction, used when saving: it mirrors the converter above and turns
                // live selection properties into their saved forms.
                cfg.CreateMap<IEntitySelectionProperties, ISavedEntitySelectionProperties>()
                    .ConvertUsing((source, _) => {
                        // An empty tile has no selection; AutoMapper 8 and later hand that null to the converter.
                        if (source == null) return null;
                        switch (source.Entity.EntityType) {
                            case EntityType.Camera: {
                                    var typedSource = source as CameraSelectionProperties;
                                    var entity = source.Entity as Camera;

                                    var realCamera = new Entities.Camera(entity.Guid, entity.IsSynchronized, entity.IsShared, entity.IsSharedOverride, entity.IsPtz) {
                                        IsGhost = entity.IsGhost,
                                        IsOnline = entity.IsOnline,
                                        Name = entity.Name,
                                        Status = entity.Status,
                                        StreamingTypes = entity.StreamingTypes
                                    };

                                    // The saved camera keeps a rebuilt copy of the entity, not the
                                    // live instance, and the time goes through
                                    // SavedDateTimeInformation.From.
                                    return new SavedCameraSelectionProperties {
                                        Entity = realCamera,
                                        LastTimeInformation = SavedDateTimeInformation.From(typedSource.LastTimeInformation),
                                        IsLive = typedSource.IsLive,
                                        IsOverview = typedSource.IsOverview
                                    };
                                }

                            case EntityType.Door: {
                                    var typedSource = source as DoorSelectionProperties;
                                    var entity = source.Entity as Door;
                                    var realDoor = new Door(entity.Guid, entity.Name, entity.Status, entity.IsSynchronized, entity.IsShared, entity.IsSharedOverride, entity.IsLocked, entity.IsOpen, entity.MaintenanceMode, entity.IsOnline, null);

                                    return new SavedDoorSelectionProperties {
                                        Entity = realDoor,
                                        IsLive = typedSource.IsLive
                                    };
                                }
                            default:
                                throw new NotImplementedException($"Unimplemented conversion for {source.Entity.EntityType}");
                        }
                    });

                // Span maps match by property name, so the DateTime properties UtcStartDate and
                // UtcEndDate are carried across. Mapping back writes through AdjustmentSpan's
                // setters, which also refresh the string forms that XmlSerializer writes.
                cfg.CreateMap<AdjustmentRule, AdjustmentRuleModel>();
                cfg.CreateMap<AdjustmentRuleModel, AdjustmentRule>();
                cfg.CreateMap<AdjustmentSpan, AdjustmentSpanModel>();
                cfg.CreateMap<AdjustmentSpanModel, AdjustmentSpan>();
                cfg.CreateMap<SslSettingIos, SslSettingModel>();
                cfg.CreateMap<SslSettingModel, SslSettingIos>();
                cfg.CreateMap<ShowEntityNamesSettingIos, ShowEntityNamesSettingModel>();
                cfg.CreateMap<ShowEntityNamesSettingModel, ShowEntityNamesSettingIos>();
            });
            return configuration.CreateMapper();
        }
    }
}
