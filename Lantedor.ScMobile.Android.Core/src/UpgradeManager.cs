namespace Lantedor.ScMobile.Android.Core
{
    using Lantedor.ScMobile.Core;
    using System;
    using System.Linq;

    using Lantedor.Mobile.Core.Diagnostics;
    using Lantedor.Mobile.Core.Data;
    using Lantedor.Mobile.Core.IoC;
    using Lantedor.ScMobile.Android.Core.Upgrade;
    using Lantedor.ScMobile.Core.Common;

    /// <summary>
    /// Responsible with entry point for upgrade logic for application persistent state.
    /// </summary>
    class UpgradeManager
    {
        /// <summary>
        /// Lazy-loaded singleton instance.
        /// </summary>
        private static readonly Lazy<UpgradeManager> s_lazyInstance = 
            new Lazy<UpgradeManager>(() => new UpgradeManager());

        /// <summary>
        /// Array of all upgrade step instances, in no particular order.
        /// </summary>
        private static readonly IUpgradeStep[] s_upgradeSteps = new IUpgradeStep[]
        {
            new UpgradeFromPreview5ToPreview6
            {
                // Versions form a chain: each step starts at the previous step's ToVersion, and
                // the highest ToVersion becomes the stored version after a run.
                FromVersion = 0,
                ToVersion = 1
            },
            new UpgradeFromFavoritesToSavedLayouts
            {
                FromVersion = 1,
                ToVersion = 2
            }
        };

        /// <summary>
        /// The name of the preference that stores the version of the application preferences layout.
        /// Cannot be renamed because it is a local settings key.
        /// </summary>
        private const string PersistentStateVersionKey = 
            "Lantedor.Sollarel.ScMobile.Core.UpgradeManager.PersistentStateVersionKey";

        /// <summary>
        /// Gets the singleton instance.
        /// </summary>
        public static UpgradeManager Instance
        {
            get
            {
                lock (s_lazyInstance)
                {
                    return s_lazyInstance.Value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the logger.
        /// </summary>
        [Dependency]
        public ILogger Logger { get; set; }

        /// <summary>
        /// Gets or sets the persistent store.
        /// </summary>
        [Dependency]
        public IPersistentStore PersistentStore { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="UpgradeManager"/> class.
        /// </summary>
        private UpgradeManager()
        {
            this.ResolveAllDependencies();
        }

        /// <summary>
        /// Applies any required upgrades.
        /// </summary>
        public void ApplyUpgrades()
        {
            int curVer = this.ReadCurrentPersistentStateVersion();
            // Selects steps not yet reached and runs them lowest FromVersion first. E.g. stored
            // version 1 runs only the 1→2 step, and 0 runs 0→1 then 1→2. The query is deferred and
            // is re-evaluated by ForEach, Any and Max, which gives the same steps each time
            // because neither the array nor curVer changes.
            var stepsToExecute = s_upgradeSteps.Where(s => s.ToVersion > curVer).OrderBy(s => s.FromVersion);

            stepsToExecute.ForEach(x =>
            {
                this.Logger.TraceInformation(
                    "Starting persistent state upgrade from version {0} to version {1}",
                    x.FromVersion,
                    x.ToVersion);

                // The new version is saved only after the loop. If the process stops midway, every
                // selected step runs again on the next launch, so steps must tolerate re-running.
                x.Execute();
            });

            // Compute final version and save it.
            if (stepsToExecute.Any())
            {
                // E.g. after running the 0→1 and 1→2 steps, 2 is saved.
                int newPersistentStateVersion = stepsToExecute.Max(s => s.ToVersion);

                this.SaveNewPersistentStateVersion(newPersistentStateVersion);
            }
        }

        /// <summary>
        /// Reads the current persistent store version.
        /// </summary>
        /// <returns>
        /// The app version.
        /// </returns>
        private int ReadCurrentPersistentStateVersion()
        {
            return this.PersistentStore.Load<int>(PersistentStateVersionKey);
        }

        /// <summary>
        /// Saves a new application preferences version.
        /// </summary>
        /// <param name="ver">
        /// The new application preferences version.
        /// </param>
        private void SaveNewPersistentStateVersion(int ver)
        {
            this.PersistentStore.Save(PersistentStateVersionKey, ver);
        }
    }
}
