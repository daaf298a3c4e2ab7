/*
 * Exposes debug flags stored in ConfigStore.DebugModeSettings as properties; each setter reads the
 * current settings, changes one field and writes the whole settings value back, and ClearDevMode
 * turns debug mode off the same way.
 */
using System;

namespace Lantedor.ScMobile.Core.ViewModels
{
    public class DebugOptionsViewModel : ViewModelBase
    {
        public bool ShowResolutionOnTiles
        {
            get => ConfigStore.DebugModeSettings.ShowResolutionOnTiles;
            // Assigning the changed settings back through the property is what invokes
            // ConfigStore's setter; editing the fetched settings alone would not.
            set
            {
                var settings = ConfigStore.DebugModeSettings;
                settings.ShowResolutionOnTiles = value;
                ConfigStore.DebugModeSettings = settings;
            }
        }

        public bool SecuredScreen
        {
            get => ConfigStore.DebugModeSettings.SecuredScreen;
            set
            {
                var settings = ConfigStore.DebugModeSettings;
                settings.SecuredScreen = value;
                ConfigStore.DebugModeSettings = settings;
            }
        }

        public DebugOptionsViewModel() : base(Guid.Empty)
        {
        }

        /// <summary>
        /// Only DebugModeEnabled is cleared; ShowResolutionOnTiles and SecuredScreen keep their
        /// stored values.
        /// </summary>
        public void ClearDevMode()
        {
            var settings = ConfigStore.DebugModeSettings;
            settings.DebugModeEnabled = false;
            ConfigStore.DebugModeSettings = settings;
        }
    }
}
