/*
 * Exposes one LegacyDataContract per stored item: the tracking, default, SSL and entity-name
 * settings and the device unique id.
 */
namespace Lantedor.ScMobile.Core
{
    public interface ILegacyDataContractsMap
    {
        LegacyDataContract TrackingSetting { get; }
        LegacyDataContract DefaultSetting { get; }
        LegacyDataContract DeviceUniqueId { get; }
        LegacyDataContract SslSetting { get; }
        LegacyDataContract ShowEntityNamesSetting { get; }
    }
}
