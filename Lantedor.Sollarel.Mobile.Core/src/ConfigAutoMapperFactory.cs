/*
 * Builds, once per process, an AutoMapper instance that converts notification settings to their
 * view models and back, and turns string-keyed feature flags from the server into an enum-keyed
 * model. The Lazy field defers CreateMapper until SharedMapperInstance is first read. After that,
 * every caller gets the same mapper, so the configuration is fixed from then on. Each map uses a
 * hand-written converter that builds a new destination object and ignores any destination passed
 * in.
 */
using AutoMapper;
using Lantedor.Sollarel.Mobile.Core.Common;
using Lantedor.Sollarel.Mobile.Core.Common.Notifications;
using Lantedor.Sollarel.Mobile.Core.RestCommands;
using Lantedor.Sollarel.Mobile.Core.ViewModels;
using System;
using System.Collections.Generic;

namespace Lantedor.Sollarel.Mobile.Core
{
    /// <summary>
    /// This manager allows us to create AutoMapper configuration files in between assembly levels. This way we can
    /// avoid repetitions EG. Map a Rest-Command-result to a ViewModel
    /// </summary>
    public class ConfigAutoMapperFactory
    {
        /// <summary>
        /// With the default Lazy mode, concurrent first reads run CreateMapper once; if it throws,
        /// the same exception is rethrown on every later read.
        /// </summary>
        private static Lazy<IMapper> m_sharedMapperCreator = new Lazy<IMapper>(CreateMapper);

        public static IMapper SharedMapperInstance
        {
            get { return m_sharedMapperCreator.Value; }
        }

        //Due to performance optimizations for creating new instances
        //Consider reusing the same instance of mapper instead of creating
        //new instance every time
        private static IMapper CreateMapper()
        {
            // All three maps must be registered in this one configuration, because a
            // MapperConfiguration cannot be changed once created.
            MapperConfiguration config = new MapperConfiguration(cfg =>
            {
                cfg.CreateMap<NotificationSetting, NotificationScheduleModel>()
                .ConvertUsing((source, destination) =>
                {
                    // A null source.Schedules yields an empty Schedules list rather than null, so
                    // consumers can enumerate without a check; each entry is rebuilt field by
                    // field.
                    NotificationScheduleModel result = new NotificationScheduleModel
                    {
                        AlwaysEnabled = source.AlwaysEnabled,
                        EntityId = source.EntityId,
                        Schedules = new List<ScheduleModel>()
                    };
                    if (source.Schedules != null)
                    {
                        foreach (NotificationSchedule schedule in source.Schedules)
                        {
                            result.Schedules.Add(new ScheduleModel
                            {
                                Days = schedule.Days,
                                StartTime = schedule.StartTime,
                                EndTime = schedule.EndTime,
                                IsEnabled = schedule.IsEnabled
                            });
                        }
                    }
                    return result;
                });

                // Reverse of the map above with the same rule: null schedules become an empty
                // list, not null.
                cfg.CreateMap<NotificationScheduleModel, NotificationSetting>()
                .ConvertUsing((source, destination) =>
                {
                    NotificationSetting result = new NotificationSetting
                    {
                        AlwaysEnabled = source.AlwaysEnabled,
                        EntityId = source.EntityId,
                        Schedules = new List<NotificationSchedule>()
                    };
                    if (source.Schedules != null)
                    {
                        foreach (ScheduleModel schedule in source.Schedules)
                        {
                            result.Schedules.Add(new NotificationSchedule
                            {
                                Days = schedule.Days,
                                StartTime = schedule.StartTime,
                                EndTime = schedule.EndTime,
                                IsEnabled = schedule.IsEnabled
                            });
                        }
                    }
                    return result;
                });

                cfg.CreateMap<NotificationFeatureResult, NotificationFeatureModel>()
                .ConvertUsing((source, destination) =>
                {
                    // FeatureFlags starts empty, so a null or flagless result gives a model with
                    // no entries.
                    NotificationFeatureModel result = new NotificationFeatureModel
                    {
                        FeatureFlags = new Dictionary<NotificationFeatureEnum, bool>()
                    };
                    if (source.FeatureFlags != null)
                    {
                        foreach (KeyValuePair<string, bool> featureFlag in source.FeatureFlags)
                        {
                            // Keys are compared after ToLowerInvariant, so "PushNotifications" and
                            // "PUSHNOTIFICATIONS" both match the lowercase constant, and every
                            // other key is dropped. If several keys differ only in case, the
                            // ContainsKey check keeps the first one enumerated instead of letting
                            // Add throw on a duplicate. Example: {"PushNotifications": true,
                            // "Other": false} maps to {PushNotifications_v1: true}.
                            if (featureFlag.Key.ToLowerInvariant() == NotificationFeatureModel.PushNotificationsKey && !result.FeatureFlags.ContainsKey(NotificationFeatureEnum.PushNotifications_v1))
                            {
                                result.FeatureFlags.Add(NotificationFeatureEnum.PushNotifications_v1, featureFlag.Value);
                            }
                        }
                    }
                    return result;
                });
            });
            return config.CreateMapper();
        }
    }
}
