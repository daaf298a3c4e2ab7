/*
 * Supplies, for the iOS build, the legacy store key and contract type of each setting named by
 * ILegacyDataContractsMap.
 */
using Lantedor.ScMobile.iOS.Universal;

namespace Lantedor.ScMobile.Core {
    public class iOSLegacyDataContractsMap : ILegacyDataContractsMap {
        public LegacyDataContract DefaultSetting { get; }
        public LegacyDataContract DeviceUniqueId { get; }
        public LegacyDataContract TrackingSetting { get; }
        public LegacyDataContract SslSetting { get; }
        public LegacyDataContract ShowEntityNamesSetting { get; }

        public iOSLegacyDataContractsMap() {
            TrackingSetting = new LegacyDataContract {
                DataContractType = typeof(TrackingSetting),
                StoreKey = "TrackingSetting"
            };

            // iOS uses the same key as Android for the default-overview setting but stores it as
            // LiveOverviewSetting, which the shared mapper converts to the same model.
            DefaultSetting = new LegacyDataContract {
                DataContractType = typeof(LiveOverviewSetting),
                StoreKey = "DefaultOverviewSetting"
            };

            // The iOS map has no device id entry, unlike the Android map.
            DeviceUniqueId = null;

            SslSetting = new LegacyDataContract {
                DataContractType = typeof(SslSetting),
                StoreKey = "SslSetting"
            };

            // The store key for entity-name display differs from the property name, so readers
            // must use the key given here.
            ShowEntityNamesSetting = new LegacyDataContract() {
                DataContractType = typeof(ShowEntityNamesSetting),
                StoreKey = "DefaultShowEntityNamesSetting"
            };
        }
    }

}
