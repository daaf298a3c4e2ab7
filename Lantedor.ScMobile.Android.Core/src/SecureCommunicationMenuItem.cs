/*
 * Adds a checkable menu entry for requiring secure communications; executing it only flips
 * IsChecked through the base class, and it is disabled while LoginInProgress is set.
 */
namespace Lantedor.ScMobile.Android.Core
{
    using global::Android.Views;

    public class SecureCommunicationMenuItem : CheckableNavMenuItem
    {
        public SecureCommunicationMenuItem(INavigationProvider navProvider)
            : base(navProvider, (int)MenuItemIdentifiers.SecureCommunication, Resource.String.LabelRequireSecureCommunications, 0, ShowAsAction.Never)
        {
        }

        public override bool Visible
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Set by outside code; nothing in this class raises a notification when it changes.
        /// </summary>
        public bool LoginInProgress { get; set; }

        public override bool Enabled
        {
            get
            {
                return !LoginInProgress;
            }
        }
    }
}
