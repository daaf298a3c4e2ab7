/*
 * Exposes the debug-mode flag stored in ConfigStore and checks entered passwords against two
 * constants.
 */
using System;
using Lantedor.ScMobile.Core.Common;
using GTimer = System.Timers.Timer;

namespace Lantedor.ScMobile.Core.ViewModels
{
    public class AboutViewModel : ViewModelBase
    {
        public const string
            DebugModePassword = "<DEBUG_MODE_PASSWORD>",
            SendLogsPassword = "<SEND_LOGS_PASSWORD>";

        public bool DebugModeEnabled
        {
            get { return ConfigStore.DebugModeSettings.DebugModeEnabled; }
            set
            {
                // The settings object is read, changed and assigned back as a whole, so the
                // store's setter receives the updated flag.
                var settings = ConfigStore.DebugModeSettings;
                settings.DebugModeEnabled = value;
                ConfigStore.DebugModeSettings = settings;
            }
        }

        public AboutViewModel() : base(Guid.Empty)
        {
        }

        public bool ValidateDebugModePassword(string password)
        {
            // A null or empty input returns false without comparing; the comparison is ordinal and
            // case-sensitive.
            return (!string.IsNullOrEmpty(password) && password.Equals(DebugModePassword));
        }

        public bool ValidateSendLogsPassword(string password)
        {
            return (!string.IsNullOrEmpty(password) && password.Equals(SendLogsPassword));
        }
    }
}
