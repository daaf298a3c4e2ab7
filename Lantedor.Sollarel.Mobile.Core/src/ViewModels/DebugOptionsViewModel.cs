/*
 * Exposes developer settings as properties over the persisted settings object. Every getter, every
 * setter and ClearDevMode load the settings from the store each time, with no caching. Every write
 * saves the whole object back, so the other fields keep their stored values and changes made
 * elsewhere are seen at once.
 */
using System;
using Lantedor.Sollarel.Mobile.Core.Common;

namespace Lantedor.Sollarel.Mobile.Core.ViewModels
{
    public class DebugOptionsViewModel : SollarelViewModelBase
    {
        public Uri LocatorServiceUri
        {
            get
            {
                var sollarelSettings = PersistentStore.Load<SollarelSettings>(SollarelSettings.StoreKey);
                return sollarelSettings.LocatorServiceUri;
            }
            set
            {
                var sollarelSettings = PersistentStore.Load<SollarelSettings>(SollarelSettings.StoreKey);
                sollarelSettings.LocatorServiceUri = value;
                PersistentStore.Save(SollarelSettings.StoreKey, sollarelSettings);
            }
        }

        /// <summary>
        /// Show resolution on tile preview
        /// </summary>
        public bool ShowResolutionOnTiles
        {
            get
            {
                var sollarelSettings = PersistentStore.Load<SollarelSettings>(SollarelSettings.StoreKey);
                return sollarelSettings.ShowResolutionOnTiles;
            }
            set
            {
                var sollarelSettings = PersistentStore.Load<SollarelSettings>(SollarelSettings.StoreKey);
                sollarelSettings.ShowResolutionOnTiles = value;
                PersistentStore.Save(SollarelSettings.StoreKey, sollarelSettings);
            }
        }

        /// <summary>
        /// Turns debug mode off by saving false directly to the store; a settings object that
        /// AboutViewModel has already cached is not refreshed by this.
        /// </summary>
        public void ClearDevMode()
        {
            var sollarelSettings = PersistentStore.Load<SollarelSettings>(SollarelSettings.StoreKey);
            sollarelSettings.DebugModeEnabled = false;
            PersistentStore.Save(SollarelSettings.StoreKey, sollarelSettings);
        }
    }
}
