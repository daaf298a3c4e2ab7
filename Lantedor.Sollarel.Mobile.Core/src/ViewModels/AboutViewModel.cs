/*
 * Exposes the persisted debug-mode flag and checks entered strings against two fixed passwords.
 * Reads go through a lazily cached settings object guarded by a lock. Writes reload the settings
 * from the store, change the flag and save the whole object back.
 */
using Lantedor.Sollarel.Mobile.Core.Common;

namespace Lantedor.Sollarel.Mobile.Core.ViewModels
{
    public class AboutViewModel : SollarelViewModelBase
    {
        public const string DebugModePassword = "<DEBUG_MODE_PASSWORD>";
        public const string SendLogsPassword = "<SEND_LOGS_PASSWORD>";

        private readonly object m_lock = new object();

        private SollarelSettings m_settings;

        public bool DebugModeEnabled
        {
            get
            {
                lock (m_lock)
                {
                    // Once cached, the value is returned without rereading the store, and only the
                    // setter refreshes the cache.
                    if (m_settings != null)
                    {
                        return m_settings.DebugModeEnabled; 
                    }

                    m_settings = PersistentStore.Load<SollarelSettings>(SollarelSettings.StoreKey);

                    if (m_settings == null)
                    {
                        m_settings = new SollarelSettings();
                    }

                    return m_settings.DebugModeEnabled;
                }
            }
            set
            {
                lock (m_lock)
                {
                    // Reloading before writing keeps the other fields as currently stored instead
                    // of overwriting them with the cached copy.
                    m_settings = PersistentStore.Load<SollarelSettings>(SollarelSettings.StoreKey);

                    if (m_settings == null)
                    {
                        m_settings = new SollarelSettings();
                    }

                    m_settings.DebugModeEnabled = value;
                    PersistentStore.Save(SollarelSettings.StoreKey, m_settings);
                }
            }
        }
        
        public bool ValidateDebugModePassword(string password)
        {
            // Null or empty input is rejected before Equals, which compares ordinally and is
            // case-sensitive.
            return !string.IsNullOrEmpty(password) && password.Equals(DebugModePassword);
        }
        
        public bool ValidateSendLogsPassword(string password)
        {
            return !string.IsNullOrEmpty(password) && password.Equals(SendLogsPassword);
        }
    }
}
