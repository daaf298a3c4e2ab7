namespace Lantedor.Mobile.Core.Notifications
{
    /// <summary>
    /// This class contains all the key used for storing information
    /// inside of the dictionary <see cref="INotificationOptions.NotificationData"/>.
    /// </summary>
    public static class OfflineNotificationKeys
    {
        /// <summary>
        /// ClickedAction is used for finding out which button was clicked
        /// </summary>
        public const string ClickedAction = nameof(ClickedAction);

        /// <summary>
        /// nameof makes each key equal to its constant's name, so renaming a constant changes the
        /// stored key.
        /// </summary>
        public const string NotificationId = nameof(NotificationId);

        public const string RemoteMessage = nameof(RemoteMessage);
    }
}
