/*
 * Exposes application settings as typed model properties backed by an injected key-value
 * persistent store. Each getter loads the stored data-contract object for its key and maps it to
 * the model. Each setter reads the current value first, saves the mapped value (or removes the key
 * on null), and then publishes a notification with the old and new values on the message bus. Keys
 * and contract types come either from constants or from an injected legacy map; a missing key or
 * type makes reads return a default model and writes do nothing. Time zone adjustment rules are
 * stored separately, as one XML string.
 */
using Lantedor.Mobile.Core.Data;
using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.Mobile.Core.IoC;
using Lantedor.Mobile.Core.Messaging;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Lantedor.ScMobile.Core
{
    /// <summary>
    /// Security Center persistent store.
    /// Provides access to the application settings and other persisted values.
    /// </summary>
    public class SecurityCenterPersistentStore : ISecurityCenterPersistentStore
    {

        /// <summary>
        /// This key is used to store and fetch from PersistantStore the TimeZone AdjustmentRules, its public to allow the disposal of the Timezone Adjustment Rules from the PersistantStore
        /// from outside this class.
        /// </summary>
        public const string TimeZoneRulesKey = "Lantedor.ScMobile.Core.TimeZone.TimeZoneRulesProvider";

        #region Public Properties

        /// <summary>
        /// Debug settings.
        /// </summary>
        public DebugSettingsModel DebugModeSettings
        {
            get
            {
                return Load<DebugSettingsModel>(Common.Settings.StoreKey, typeof(Common.Settings));
            }
            set
            {
                // Read before saving so the notification can carry the previous value; every
                // assignment therefore costs a full load and mapping.
                var oldSettings = DebugModeSettings;
                if (Save(Common.Settings.StoreKey, value, typeof(Common.Settings)))
                {
                    // Published only when Save returns true, that is when a key and contract type
                    // were available; there is no comparison, so it is sent even if the new value
                    // equals the old one.
                    MessageBus.Publish(new DebugSettingNotification(this, oldSettings, value));
                }
            }
        }

        /// <summary>
        /// Default live tile overview setting.
        /// </summary>
        public DefaultLiveTileOverviewSettingModel DefaultLiveTileOverview
        {
            get
            {
                // The null-conditional access lets a missing map entry reach Load's empty-key
                // check, which returns a default model instead of throwing.
                return Load<DefaultLiveTileOverviewSettingModel>(LegacyDataContractsMap.DefaultSetting?.StoreKey, LegacyDataContractsMap.DefaultSetting?.DataContractType);
            }
            set
            {
                var oldSettings = DefaultLiveTileOverview;
                if (Save(LegacyDataContractsMap.DefaultSetting?.StoreKey, value, LegacyDataContractsMap.DefaultSetting?.DataContractType))
                {
                    MessageBus.Publish(new DefaultLiveTileOverviewSettingNotification(this, oldSettings, value));
                }
            }
        }

        /// <summary>
        /// Unique identifier for the device running.
        /// </summary>
        public string DeviceUniqueId
        {
            get
            {
                // Stored as a plain string with no model mapping, and no notification is published
                // when it changes.
                return PersistentStore.Load<string>(LegacyDataContractsMap.DeviceUniqueId?.StoreKey);
            }
            set
            {
                PersistentStore.Save(LegacyDataContractsMap.DeviceUniqueId?.StoreKey, value);
            }
        }

        /// <summary>
        /// Message bus used to notify of setting changes.
        /// </summary>
        [Dependency]
        public IMessageBus MessageBus
        {
            get;
            set;
        }

        /// <summary>
        /// Saved tile layouts setting.
        /// </summary>
        public SavedTileLayoutsModel SavedLayouts
        {
            get
            {
                // Uses a fixed key and contract type rather than the legacy map, so Load and Save
                // never take their missing-key paths here.
                return Load<SavedTileLayoutsModel>("SavedTileLayouts", typeof(Common.SavedTileLayouts));
            }
            set
            {
                var oldSettings = SavedLayouts;
                if (Save("SavedTileLayouts", value, typeof(Common.SavedTileLayouts)))
                {
                    MessageBus.Publish(new SavedTileLayoutsNotification(this, oldSettings, value));
                }
            }
        }

        /// <summary>
        /// Server configuration setting.
        /// </summary>
        public ServerConfigurationsModel ServerConfigurations
        {
            get
            {
                return Load<ServerConfigurationsModel>("ServerConfigurations", typeof(Common.ServerConfigurations));
            }
            set
            {
                var oldSettings = ServerConfigurations;
                // A clone is what gets saved, while the notification carries the caller's own
                // object as the new value; a null value reaches Save, which removes the key.
                var newSettings = value?.Clone();
                if (Save("ServerConfigurations", newSettings, typeof(Common.ServerConfigurations)))
                {
                    MessageBus.Publish(new ServerConfigurationsNotification(this, oldSettings, value));
                }
            }
        }

        /// <summary>
        /// The timezone adjustment rules for all known providers.
        /// </summary>
        public IDictionary<string, IDictionary<int, AdjustmentRuleModel>> TimezoneAdjustementRules
        {
            get
            {
                var value = PersistentStore.Load<string>(TimeZoneRulesKey);
                // An absent or empty stored string yields an empty dictionary rather than null.
                if (string.IsNullOrEmpty(value))
                {
                    return new Dictionary<string, IDictionary<int, AdjustmentRuleModel>>();
                }

                try
                {
                    var timeZones = SerializationHelper.ParseXml<PersistedTimezones>(value);
                    
                    var result = new Dictionary<string, IDictionary<int, AdjustmentRuleModel>>();

                    // Rules are grouped by time zone id and then by year; for a repeated pair only
                    // the first rule read is kept, e.g. two rules for the same zone and the same
                    // year leave just the first.
                    foreach(var adjustmentRule in timeZones.TimezoneInfos)
                    {
                        if (!result.ContainsKey(adjustmentRule.TimezoneId)) 
                        {
                            result.Add(adjustmentRule.TimezoneId, new Dictionary<int, AdjustmentRuleModel>());
                        }

                        if (!result[adjustmentRule.TimezoneId].ContainsKey(adjustmentRule.Year))
                        {
                            var timeZone = ConfigAutoMapperFactory.SharedMapperInstance.Map<AdjustmentRule, AdjustmentRuleModel>(adjustmentRule);
                            result[adjustmentRule.TimezoneId].Add(adjustmentRule.Year, timeZone);
                        }
                    }
                    return result;
                }
                catch (Exception ex)
                {
                    // Any parse or mapping failure is logged and treated as if no rules were
                    // stored.
                    Logger.TraceError(ex);
                    return new Dictionary<string, IDictionary<int, AdjustmentRuleModel>>();
                }
            }
            set
            {
                var oldModels = TimezoneAdjustementRules;
                // Null clears the stored rules; listeners receive an empty dictionary, not null,
                // as the new value.
                if (value == null)
                {
                    PersistentStore.Remove<string>(TimeZoneRulesKey);
                    MessageBus.Publish(new TimezoneAdjustementRulesNotification(this, oldModels, new Dictionary<string, IDictionary<int, AdjustmentRuleModel>>()));
                    return;
                }

                var xmlContainer = new PersistedTimezones();
                // Only the rules are written, not the dictionary keys; on reading, grouping uses
                // each rule's own TimezoneId and Year, so these must match the keys for a save and
                // load to give back the same dictionary.
                foreach(var timeZoneKvp in value)
                {
                    foreach(var timeZone in timeZoneKvp.Value){
                        var adjustmentRule = ConfigAutoMapperFactory.SharedMapperInstance.Map<AdjustmentRuleModel, AdjustmentRule>(timeZone.Value);
                        xmlContainer.TimezoneInfos.Add(adjustmentRule);
                    }
                }

                try
                {
                    // The mapping above runs outside the try, so only serialization and storage
                    // failures are caught here; on such a failure no notification is published.
                    PersistentStore.Save(TimeZoneRulesKey, SerializationHelper.ToXml(xmlContainer).ToString());
                    MessageBus.Publish(new TimezoneAdjustementRulesNotification(this, oldModels, value));
                }
                catch (Exception ex)
                {
                    Logger.TraceError(ex);
                }
            }
        }

        /// <summary>
        /// Activity tracking setting.
        /// </summary>
        public TrackingSettingModel TrackingSetting
        {
            get
            {
                return Load<TrackingSettingModel>(LegacyDataContractsMap.TrackingSetting?.StoreKey, LegacyDataContractsMap.TrackingSetting?.DataContractType);
            }
            set
            {
                var oldSettings = TrackingSetting;
                if (Save(LegacyDataContractsMap.TrackingSetting?.StoreKey, value, LegacyDataContractsMap.TrackingSetting?.DataContractType))
                {
                    MessageBus.Publish(new TrackingSettingNotification(this, oldSettings, value));
                }
            }
        }

        /// <summary>
        /// Ssl setting.
        /// </summary>
        public SslSettingModel SslSetting
        {
            get
            {
                return Load<SslSettingModel>(LegacyDataContractsMap.SslSetting?.StoreKey, LegacyDataContractsMap.SslSetting?.DataContractType);
            }
            set
            {
                var oldSettings = SslSetting;
                if (Save(LegacyDataContractsMap.SslSetting?.StoreKey, value, LegacyDataContractsMap.SslSetting?.DataContractType))
                {
                    MessageBus.Publish(new SslSettingNotification(this, oldSettings, value));
                }
            }
        }

        /// <summary>
        /// Show Entity name setting.
        /// </summary>
        public ShowEntityNamesSettingModel ShowEntityNamesSetting
        {
            get
            {
                return Load<ShowEntityNamesSettingModel>(LegacyDataContractsMap.ShowEntityNamesSetting?.StoreKey, LegacyDataContractsMap.ShowEntityNamesSetting?.DataContractType);
            }
            set
            {
                var oldSettings = ShowEntityNamesSetting;
                if (Save(LegacyDataContractsMap.ShowEntityNamesSetting?.StoreKey, value, LegacyDataContractsMap.ShowEntityNamesSetting?.DataContractType))
                {
                    MessageBus.Publish(new ShowEntityNamesSettingNotification(this, oldSettings, value));
                }
            }
        }
        #endregion

        /// <summary>
        /// Supplies the store keys and contract types for the legacy settings; an entry may be
        /// null, which the getters and setters handle through null-conditional access.
        /// </summary>
        [Dependency]
        private ILegacyDataContractsMap LegacyDataContractsMap
        {
            get;
            set;
        }

        [Dependency]
        private IPersistentStore PersistentStore
        {
            get;
            set;
        }

        #region Private Methods

        /// <summary>
        /// Constructor.
        /// </summary>
        public SecurityCenterPersistentStore()
        {
            // Runs at construction; the members marked as dependencies are used by every getter
            // and setter, so they need to be in place before first use.
            this.ResolveAllDependencies();
        }

        /// <summary>
        /// Load model.
        /// </summary>
        /// <param name="key">Key.</param>
        /// <param name="typeDataContract">Data contract type.</param>
        /// <typeparam name="T">Model type.</typeparam>
        /// <returns>Model.</returns>
        private T Load<T>(string key, System.Type typeDataContract)
        {
            // An empty key or a null contract type returns a freshly constructed T, so the getter
            // gives defaults (e.g. an SslSettingModel with IsSslEnabled true) instead of failing.
            if (string.IsNullOrEmpty(key))
            {
                Logger.TraceWarning("Loading model {0} using an empty store key. Returning a model with default values", typeof(T).Name);
                return Activator.CreateInstance<T>();
            }

            if (typeDataContract == null)
            {
                Logger.TraceWarning("Loading model {0} using a null data contract type. Returning a model with default values", typeof(T).Name);
                return Activator.CreateInstance<T>();
            }

            // The contract type is known only at run time, so the generic Load of IPersistentStore
            // is found by reflection and closed over it; the loaded object is then mapped to T.
            var loadModel = typeof(IPersistentStore).GetTypeInfo().GetDeclaredMethod("Load").MakeGenericMethod(typeDataContract).Invoke(PersistentStore, new object[] { key });
            return ConfigAutoMapperFactory.SharedMapperInstance.Map<T>(loadModel);
        }

        /// <summary>
        /// Save model.
        /// </summary>
        /// <param name="key">Key.</param>
        /// <param name="value">Model.</param>
        /// <param name="typeDataContract">Data contract type.</param>
        /// <typeparam name="T">Model type.</typeparam>
        private bool Save<T>(string key, T value, System.Type typeDataContract)
        {
            // Returns false without touching the store when the key or contract type is missing;
            // the setters rely on this to skip publishing.
            if (string.IsNullOrEmpty(key))
            {
                Logger.TraceWarning("Saving model {0} using an empty store key. Discarding new values.", typeof(T).Name);
                return false;
            }

            if (typeDataContract == null)
            {
                Logger.TraceWarning("Saving model {0} using a null data contract type. Discarding new values.", typeof(T).Name);
                return false;
            }

            // A non-null model is mapped from its runtime type to the contract type before saving;
            // null removes the key instead and still returns true, so a notification is still
            // sent.
            if (value != null)
            {
                var saveModel = ConfigAutoMapperFactory.SharedMapperInstance.Map(value, value.GetType(), typeDataContract);
                typeof(IPersistentStore).GetTypeInfo().GetDeclaredMethod("Save").MakeGenericMethod(typeDataContract).Invoke(PersistentStore, new object[] { key, saveModel });
            }
            else
            {
                typeof(IPersistentStore).GetTypeInfo().GetDeclaredMethod("Remove").MakeGenericMethod(typeDataContract).Invoke(PersistentStore, new object[] { key });
            }

            return true;
        }

        #endregion
    }
}
