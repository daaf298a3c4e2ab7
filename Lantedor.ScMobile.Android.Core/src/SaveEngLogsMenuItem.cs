/*
 * Adds a menu entry that saves engineering logs through EngineeringLogsUtils. It appears only
 * while the persistent store reports debug mode enabled. That flag is read on each Visible query
 * rather than cached.
 */
namespace Lantedor.ScMobile.Android.Core
{
    using global::Android.Views;
    using Lantedor.Mobile.Core.IoC;
    using Lantedor.ScMobile.Core;

    public class SaveEngLogsMenuItem : NavMenuItem
    {
        /// <summary>
        /// Resolved once in the constructor and never null afterwards, because a null result
        /// throws.
        /// </summary>
        private readonly ISecurityCenterPersistentStore m_configStore;

        public override bool Visible
        {
            get
            {
                // Reads the live debug setting each time, so changes in the store show on the next
                // Visible query.
                return m_configStore.DebugModeSettings.DebugModeEnabled;
            }
        }

        public override bool Enabled
        {
            get
            {
                return true;
            }
        }

        public SaveEngLogsMenuItem(INavigationProvider navProvider)
            : base(navProvider, (int)MenuItemIdentifiers.SaveEngLogs, Resource.String.MenuSaveEngLogs, 0, ShowAsAction.Never)
        {
            // Check for required components and dependencies.
            // This will throw an exception if a failure is detected.
            m_configStore = DependencyResolver.Container.Resolve<ISecurityCenterPersistentStore>();
            if (m_configStore == null)
            {
                throw new System.InvalidOperationException(string.Format("Failed to resolve type \"{0}\"", typeof(ISecurityCenterPersistentStore).Name));
            }
        }

        public override void OnExecute()
        {
            EngineeringLogsUtils.SaveEngineeringLogs(NavigationProvider);
        }
    }
}
