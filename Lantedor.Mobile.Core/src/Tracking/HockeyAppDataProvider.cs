using System;
using Lantedor.Mobile.Core.Data;
using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.Mobile.Core.IoC;

namespace Lantedor.Mobile.Core.Tracking
{
    #region interface

    /// <summary>
    /// Exposes app, device and user details for crash reporting, plus the posting periods and
    /// failure limit.
    /// </summary>
    public interface IHockeyAppDataProvider : IDisposable
    {
        string AppName { get; }
        string AppVersion { get; }
        string DeviceManufacturer { get; }
        string DeviceModel { get; }
        string HockeyAppId { get; }
        int LongPeriodicPosting { get; }
        string OsVersion { get; }
        int StandardPeriodicPosting { get; }
        string UserId { get; }
        int MaxConsecutivePostingFailures { get; }
        string FatalCrashesPersistenceKey { get; }
    }

    #endregion

    #region class

    /// <summary>
    /// Holds values fixed at construction; only the user ID is read lazily, from the persistent
    /// store.
    /// </summary>
    public class HockeyAppDataProvider : IHockeyAppDataProvider
    {
        #region member fields

        readonly string m_appName;
        readonly string m_appVersion;
        readonly string m_deviceId;
        readonly string m_deviceManufacturer;
        readonly string m_deviceModel;
        readonly Guid m_hockeyAppId;
        const string m_hockeyAppUserIdPersistenceKey = "Lantedor.Mobile.Core.Tracking.HockeyAppCrashReporter.UserID";
        Lazy<string> m_lazyUserId;
        readonly int m_longPeriodicPosting;
        readonly string m_osVersion;
        readonly string m_sessionStatesPersistenceKey;
        readonly string m_fatalCrashesPersistenceKey;
        readonly int m_standardPeriodicPosting;

        /// <summary>
        /// Number of consecutive posting failures after which posting stops, per the property's own
        /// summary.
        /// </summary>
        const int m_maxConsecutivePostingFailures = 15;

        bool m_disposed;

        #endregion

        #region construction and destruction

        /// <summary>
        /// Initializes a new instance of the <see cref="HockeyAppDataProvider"/> class.
        /// </summary>
        /// <param name="hockeyAppId">The ID for your AppId on HockeyApp</param>
        /// <param name="packageName">The Package name</param>
        /// <param name="appVersion">The Application Version</param>
        /// <param name="osVersion">The OS Version</param>
        /// <param name="deviceManufacturer">The Device Manufacturer</param>
        /// <param name="deviceModel">The Device Model</param>
        /// <param name="fatalCrashesPersistenceKey">The fatal crashed persistence key</param>
        /// <param name="mStandardPeriodicPosting">The period between 2 posting attempts in millisecond</param>
        /// <param name="mLongPeriodicPosting">The period between 2 posting attempts in millisecond</param>
        public HockeyAppDataProvider(
            string hockeyAppId,
            string packageName,
            string appVersion,
            string osVersion,
            string deviceManufacturer,
            string deviceModel,
            string fatalCrashesPersistenceKey,
            int mStandardPeriodicPosting = 300000,
            int mLongPeriodicPosting = 21600000)
        {
            // Runs before the ID check, so dependencies are resolved even when the constructor
            // then throws.
            this.ResolveAllDependencies();

            // Any GUID format Guid.TryParse accepts passes; a null, empty or malformed ID throws
            // ArgumentException.
            if (!Guid.TryParse(hockeyAppId, out m_hockeyAppId))
            {
                throw new ArgumentException(
                    string.Format(System.Globalization.CultureInfo.InvariantCulture,
                        "hockeyAppId {0} is incorrect. It must be a string representation of a GUID", hockeyAppId));
            }

            // Deferred until UserId is first read, so the store is only touched when the ID is
            // actually needed.
            m_lazyUserId = new Lazy<string>(() =>
            {
                var persistenceStore = DependencyResolver.Container.Resolve<Data.IPersistentStore>();

                var userIdFromStore = persistenceStore.Load<string>(m_hockeyAppUserIdPersistenceKey);
                // A null or empty stored value counts as no ID; a new one is generated and saved,
                // so later reads and restarts reuse it.
                if (string.IsNullOrEmpty(userIdFromStore))
                {
                    // The "N" format gives 32 lowercase hex digits with no hyphens.
                    userIdFromStore = Guid.NewGuid().ToString("N");
                    persistenceStore.Save(m_hockeyAppUserIdPersistenceKey, userIdFromStore);
                }

                return userIdFromStore;
            });

            m_appVersion = appVersion;
            m_osVersion = osVersion;
            m_deviceManufacturer = deviceManufacturer;
            m_deviceModel = deviceModel;
            m_appName = packageName;
            m_standardPeriodicPosting = mStandardPeriodicPosting;
            m_longPeriodicPosting = mLongPeriodicPosting;
            m_fatalCrashesPersistenceKey = fatalCrashesPersistenceKey;
        }

        #region Implementation of IDisposable

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <filterpriority>2</filterpriority>
        public void Dispose()
        {
            // Only sets the flag; nothing is released here and the properties keep working after
            // disposal.
            m_disposed = true;
        }

        #endregion

        #endregion

        #region properties

        /// <summary>
        /// Gets the name of the App
        /// </summary>
        public string AppName => m_appName;

        /// <summary>
        /// Gets the Application Version
        /// </summary>
        public string AppVersion => m_appVersion;

        /// <summary>
        /// Gets the Device Manufacturer
        /// </summary>
        public string DeviceManufacturer => m_deviceManufacturer;

        /// <summary>
        /// Gets the Device Model
        /// </summary>
        public string DeviceModel => m_deviceModel;

        /// <summary>
        /// Gets the HockeyApp ID
        /// </summary>
        public string HockeyAppId => m_hockeyAppId.ToString("D").Replace("-", string.Empty).ToLowerInvariant();

        /// <summary>
        /// Gets the Long periodic posting for the HockeyApp
        /// </summary>
        public int LongPeriodicPosting => m_longPeriodicPosting;

        /// <summary>
        /// Gets the OS version
        /// </summary>
        public string OsVersion => m_osVersion;

        /// <summary>
        /// Holds the key the caller passed in, unchanged.
        /// </summary>
        public string FatalCrashesPersistenceKey => m_fatalCrashesPersistenceKey;


        /// <summary>
        /// Gets the standard periodic posting for the HockeyApp
        /// </summary>
        public int StandardPeriodicPosting => m_standardPeriodicPosting;

        /// <summary>
        /// Gets the User Id
        /// </summary>
        public string UserId => m_lazyUserId.Value;

        /// <summary>
        /// Gets the maximun number of consecutive posting failures heartbeat can stand before stopping
        /// </summary>
        public int MaxConsecutivePostingFailures => m_maxConsecutivePostingFailures;

        #endregion
    }

    #endregion
}
