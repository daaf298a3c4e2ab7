/*
 * Adds a menu entry that sends engineering logs through EngineeringLogsUtils, using the overload
 * that takes only the navigation provider, whereas the beta feedback item passes its own chooser
 * title, subject and recipient. It is visible only while debug mode is enabled in the persistent
 * store, which the constructor resolves and requires.
 */
using System;
using Android.Content;
using Android.Views;
using Lantedor.Mobile.Core.IoC;
using Lantedor.ScMobile.Core;

namespace Lantedor.ScMobile.Android.Core
{
	public class SendEngLogsMenuItem : NavMenuItem
	{
        private readonly ISecurityCenterPersistentStore m_configStore;

        public override bool Visible
        {
            get
            {
                // Read on each query, not cached.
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

		public SendEngLogsMenuItem(INavigationProvider navProvider)
			: base(navProvider, (int)MenuItemIdentifiers.SendEngLogs, Resource.String.MenuEmailEngLogs, 0, ShowAsAction.Never)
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
			EngineeringLogsUtils.SendEngineeringLogs(NavigationProvider);
		}
	}
}
