/*
 * Runs one-time migrations of the app's persisted data, ordered by version number. A static table
 * of upgrade steps, each tagged with a from and to version, is filtered against the version number
 * held in the persistent store. The remaining steps then run in ascending from-version order, and
 * the highest version they reach is written back. The singleton instance gets its logger and store
 * through dependency injection when it is first created.
 */
using Lantedor.Mobile.Core.Extensions;
using System;
using System.Linq;

using Lantedor.Mobile.Core.Data;
using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.Mobile.Core.IoC;
using Lantedor.ScMobile.Core.Common;

namespace Lantedor.Sollarel.Android.Core
{
    class UpgradeManager
    {
        const string PersistentStateVersionKey = "Lantedor.Sollarel.Android.Core.UpgradeManager.PersistentStateVersionKey";

        static readonly Lazy<UpgradeManager> s_lazyInstance;

        static readonly IUpgradeStep[] s_upgradeSteps;

        static UpgradeManager()
        {
            s_upgradeSteps = new IUpgradeStep[]
            {
                new UpgradeFrom_1_2()
                {
                    FromVersion = 0, 
                    ToVersion = 1
                },
                new UpgradeMobileKeyEncryption()
                {
                    FromVersion = 1,
                    ToVersion = 2
                },
                new UpgradeEncryptThumbnails()
                {
                    FromVersion = 2,
                    ToVersion = 3
                }
            };

            s_lazyInstance = new Lazy<UpgradeManager>(() => new UpgradeManager());
        }

        UpgradeManager()
        {
            this.ResolveAllDependencies();
        }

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

        [Dependency]
        public ILogger Logger { get; set; }

        [Dependency]
        public IPersistentStore PersistentStore { get; set; }
        
        public void ApplyUpgrades()
        {
            var curVer = ReadCurrentPersistentStateVersion();

            // Picks every step whose target is above the stored version; for example, a stored 1
            // runs the 1→2 and 2→3 steps, and a stored 3 runs none.
            var steps = s_upgradeSteps.Where(s => s.ToVersion > curVer).OrderBy(s => s.FromVersion);

            steps.ForEach(x =>
            {
                Logger.TraceInformation("Starting persistent state upgrade from version {0} to version {1}", x.FromVersion, x.ToVersion);
                x.Execute();
            });

            // The new version is written only after the loop, so nothing is saved if a step throws
            // out of it, and those steps run again on the next call.
            if (steps.Any())
            {
                var maxVer = steps.Max(s => s.ToVersion);
                SaveNewPersistentStateVersion(maxVer);
            }
        }

        int ReadCurrentPersistentStateVersion()
        {
            return PersistentStore.Load<int>(PersistentStateVersionKey);
        }

        void SaveNewPersistentStateVersion(int ver)
        {
            PersistentStore.Save(PersistentStateVersionKey, ver);
        }
    }
}
