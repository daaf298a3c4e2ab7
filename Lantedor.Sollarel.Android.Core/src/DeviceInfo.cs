using System;
using System.Globalization;

using Android.Content;
using Lantedor.Mobile.Core;
using Lantedor.Mobile.Core.Android.Data;
using Lantedor.ScMobile.Core;
using OS = Android.OS;

namespace Lantedor.Sollarel.Android.Core
{
    public class DeviceInfo : IScMobileDeviceInfo, IDeviceInfo
    {
        #region Constants

        public const String UniqueIdStoreKey = "DeviceUUID";

        private readonly Context m_context;

        #endregion

        public Int32 AppType => 1;

        public String Model => OS.Build.Model;

        public String OsVersion => OS.Build.VERSION.Release;

        /// <summary>
        /// Returns a constant, so every device reports the same value.
        /// </summary>
        public String PushToken => "fakepushtokenlalala";

        /// <summary>
        /// Reads the package info on every access, and the version code is formatted with the
        /// invariant culture.
        /// </summary>
        public String SoftwareVersion => m_context.PackageManager.GetPackageInfo(m_context.PackageName, 0).VersionCode.ToString(CultureInfo.InvariantCulture);

        public String Type => "Android";

        // Name and PhoneNumber as in the ScMobile copy of this class (IDeviceInfo asks for them).
        public String PhoneNumber => ((global::Android.Telephony.TelephonyManager)m_context.GetSystemService(Context.TelephonyService)).Line1Number;

        public String Name
        {
            get
            {
                global::Android.Accounts.Account[] accounts = global::Android.Accounts.AccountManager.Get(m_context).GetAccountsByType("com.google");
                return accounts.Length == 0 ? string.Empty : accounts[0].Name;
            }
        }

        /// <summary>
        /// Retrieves the Unique Id of this device.
        /// </summary>
        /// <remarks>
        /// The UUID is retrieved from an internal file that has been previously saved to ensure it remains the same between
        /// application runs.
        /// </remarks>
        public String UniqueId
        {
            get
            {
                // Creates a new id on the first read and saves it. Later reads return the stored
                // value until the store is cleared.
                PersistentStore store = new PersistentStore();

                String loadedUUID = store.Load<String>(UniqueIdStoreKey);
                if (loadedUUID == null)
                {
                    loadedUUID = Guid.NewGuid().ToString();

                    store.Save(UniqueIdStoreKey, loadedUUID);
                }

                return loadedUUID;
            }
        }

        public String VersionName => m_context.PackageManager.GetPackageInfo(m_context.PackageName, 0).VersionName;

        public DeviceInfo(Context context)
        {
            m_context = context;
        }
    }
}
