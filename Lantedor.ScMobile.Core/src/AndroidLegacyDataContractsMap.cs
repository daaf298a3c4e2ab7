/*
 * Supplies, for the Android build, the legacy store key and contract type of each setting named by
 * ILegacyDataContractsMap.
 */
using Lantedor.ScMobile.Android.Core;

namespace Lantedor.ScMobile.Core {
    public class AndroidLegacyDataContractsMap : ILegacyDataContractsMap {
        public LegacyDataContract DefaultSetting { get; }
        public LegacyDataContract DeviceUniqueId { get; }
        public LegacyDataContract TrackingSetting { get; }
        public LegacyDataContract SslSetting { get; }
        public LegacyDataContract ShowEntityNamesSetting { get; }

        public AndroidLegacyDataContractsMap() {
            TrackingSetting = new LegacyDataContract {
                DataContractType = typeof(TrackingSetting),
                StoreKey = "TrackingSetting"
            };

            DefaultSetting = new LegacyDataContract {
                DataContractType = typeof(DefaultSetting),
                StoreKey = "DefaultOverviewSetting"
            };

            // The device id entry has a store key but no contract type.
            DeviceUniqueId = new LegacyDataContract {
                DataContractType = null,
                StoreKey = "DeviceUUID"
            };

            // The Android map has no SSL or entity-name entries; these stay null, unlike in the
            // iOS map, so any code reading them must allow for null.
            SslSetting = null;
            ShowEntityNamesSetting = null;
        }
    }

}
