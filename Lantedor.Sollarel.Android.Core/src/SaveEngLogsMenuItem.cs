/*
 * Defines two overflow menu entries, one that saves and one that sends engineering logs. Both are
 * shown only while the stored Sollarel settings have debug mode enabled. Each resolves the
 * persistent store in its constructor and throws at once if it is missing. Each hands the actual
 * work to EngineeringLogsUtils along with the navigation provider.
 */
using System;

using Android.Content;
using Android.Net;
using Android.OS;
using Android.Support.V4.Content;
using Android.Text;

using Lantedor.Mobile.Core;
using Lantedor.Mobile.Core.Data;
using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.Mobile.Core.IoC;
using Android.Content.PM;
using Android.Views;
using Lantedor.Mobile.Core.RestApi;
using Lantedor.ScMobile.Core.RestCommands.Xml;
using Lantedor.Sollarel.Mobile.Core.Common;
using Lantedor.ScMobile.Core.Authentication;

using DependencyAttribute = Lantedor.Mobile.Core.IoC.DependencyAttribute;


namespace Lantedor.Sollarel.Android.Core
{
    public class SaveEngLogsMenuItem : NavMenuItem
    {
        public override bool Enabled => true;
        
        private readonly IPersistentStore m_persistentStore;
        
        
        public override bool Visible
        {
            get
            {
                // Loaded on every read, so a change to debug mode shows the next time visibility
                // is checked.
                SollarelSettings sollarelSettings = m_persistentStore.Load<SollarelSettings>(SollarelSettings.StoreKey);
                return sollarelSettings.DebugModeEnabled;
            }
        }

        public SaveEngLogsMenuItem(INavigationProvider navProvider)
            : base(navProvider, (int)NavMenu.SaveEngLogs, Resource.String.MenuSaveEngLogs, 0, ShowAsAction.Never)
        {
            // Resolved straight from the container rather than through [Dependency]. A bad
            // container setup then fails here, at construction, instead of at the first visibility
            // check.
            m_persistentStore = DependencyResolver.Container.Resolve<IPersistentStore>();
            if (m_persistentStore == null)
            {
                throw new InvalidOperationException($"Failed to resolve type \"{nameof(IPersistentStore)}\"");
            }

        }

        public override void OnExecute()
        {
            // The entry adds nothing of its own here; saving is done entirely by the utility.
            EngineeringLogsUtils.SaveEngineeringLogs(NavigationProvider);
        }
    }
    
    public class SendEngLogsMenuItem : NavMenuItem
    {

        public override bool Enabled => true;

        private readonly IPersistentStore m_persistentStore;
        
        public override bool Visible
        {
            get
            {
                // Follows the same debug-mode rule as SaveEngLogsMenuItem, so both entries appear
                // and disappear together.
                SollarelSettings sollarelSettings = m_persistentStore.Load<SollarelSettings>(SollarelSettings.StoreKey);
                return sollarelSettings.DebugModeEnabled;
            }
        }

        public SendEngLogsMenuItem(INavigationProvider navProvider)
            : base(navProvider, (int)NavMenu.SendEngLogs, Resource.String.MenuEmailEngLogs, 0, ShowAsAction.Never)
        {
            // Has the same resolution and construction-time failure as the save entry.
            m_persistentStore = DependencyResolver.Container.Resolve<IPersistentStore>();
            if (m_persistentStore == null)
            {
                throw new InvalidOperationException($"Failed to resolve type \"{nameof(IPersistentStore)}\"");
            }
        }
        
        public override void OnExecute()
        {
            // This call is the only behaviour that differs from the save entry.
            EngineeringLogsUtils.SendEngineeringLogs(NavigationProvider);
        }
    }
}
