/*
 * Supplies device details for IScMobileDeviceInfo from fixed values, Android build properties, the
 * telephony service, the account manager and the package manager, all reached through the context
 * given to the constructor. UniqueId instead comes from the persistent store resolved from the
 * dependency container. Each property is computed again on every read, and nothing is cached.
 */
using System.Globalization;
using Lantedor.Mobile.Core;
using Lantedor.Mobile.Core.IoC;

namespace Lantedor.ScMobile.Core.Android
{
    /// <summary>
    ///     Provides access to information specific to the current device.
    /// </summary>
    public  class DeviceInfo : IScMobileDeviceInfo
    {
        private readonly global::Android.Content.Context m_context;
        /// <summary>
        ///  <see cref="IScMobileDeviceInfo.AppType"/>
        /// </summary>
        public  int AppType => 0;

        /// <summary>
        ///  <see cref="IScMobileDeviceInfo.Model"/>
        /// </summary>
        public  string Model => global::Android.OS.Build.Model;

        /// <summary>
        ///  <see cref="IScMobileDeviceInfo.OsVersion"/>
        /// </summary>
        public  string OsVersion => global::Android.OS.Build.VERSION.Release;

        /// <summary>
        ///  <see cref="IScMobileDeviceInfo.PushToken"/>
        /// </summary>
        public  string PushToken => "fakepushtokenlalala";

        /// <summary>
        ///  <see cref="IScMobileDeviceInfo.Type"/>
        /// </summary>
        public  string Type => "Android";

        /// <summary>
        ///  <see cref="IScMobileDeviceInfo.PhoneNumber"/>
        /// </summary>
        public  string PhoneNumber
        {
            get
            {
                // The number comes from the SIM or carrier and can be empty or null on many
                // devices.
                var phoneManager = (global::Android.Telephony.TelephonyManager)m_context.GetSystemService(global::Android.Content.Context.TelephonyService);
                return phoneManager.Line1Number;
            }
        }
        /// <summary>
        ///  <see cref="IScMobileDeviceInfo.Name"/>
        /// </summary>
        public  string Name
        {
            get
            {
                global::Android.Accounts.Account[] accounts = global::Android.Accounts.AccountManager.Get(m_context).GetAccountsByType("com.google");
                // With no account of that type the name is an empty string, not null; with
                // several, the first one returned is used.
                if (accounts.Length == 0)
                {
                    return string.Empty;
                }

                return accounts[0].Name;
            }
        }

        /// <summary>
        ///  <see cref="IScMobileDeviceInfo.UniqueId"/>
        /// </summary>
        public  string UniqueId
        {
            get
            {
                // Resolved on each read, so the container must already hold an
                // ISecurityCenterPersistentStore registration.
                var store = DependencyResolver.Container.Resolve<ISecurityCenterPersistentStore>();
                return store.DeviceUniqueId;
            }
        }

        /// <summary>
        ///  <see cref="IScMobileDeviceInfo.SoftwareVersion"/>
        /// </summary>
        public  string SoftwareVersion => m_context.PackageManager.GetPackageInfo(m_context.PackageName, 0).VersionCode.ToString(CultureInfo.InvariantCulture);

        /// <summary>
        ///  <see cref="IScMobileDeviceInfo.VersionName"/>
        /// </summary>
        public  string VersionName => m_context.PackageManager.GetPackageInfo(m_context.PackageName, 0).VersionName;

        public DeviceInfo(global::Android.Content.Context context)
        {
            // Kept for the telephony, account and package lookups, which run only when their
            // properties are read.
            m_context = context;
        }
    }
}
