/*
 * Supplies app, device and user identity, posting settings such as periodic intervals and a
 * consecutive-failure limit, and the persistence key for fatal crashes.
 */
namespace Lantedor.Mobile.Core.Tracking
{
    public interface IHockeyAppDataProvider
    {
        string UserId { get; }
        string HockeyAppId { get; }
        string AppName { get; }
        string AppVersion { get; }
        string DeviceManufacturer { get; }
        string DeviceModel { get; }
        int LongPeriodicPosting { get; }
        string OsVersion { get; }
        string FatalCrashesPersistenceKey { get; }
        int StandardPeriodicPosting { get; }
        int MaxConsecutivePostingFailures { get; }
    }
}
