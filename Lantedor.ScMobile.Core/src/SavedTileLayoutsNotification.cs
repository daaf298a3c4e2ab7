namespace Lantedor.ScMobile.Core
{
    /// <summary>
    /// This message gets published when the saved tile layout setting has changed.
    /// </summary>
    public class SavedTileLayoutsNotification : SettingNotificationBase<SavedTileLayoutsModel>
    {
        #region Public methods

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="sender">Creator of the message.</param>
        /// <param name="oldSetting">Old save tile layout setting.</param>
        /// <param name="newSetting">New save tile layout setting.</param>
        public SavedTileLayoutsNotification(object sender, SavedTileLayoutsModel oldSetting, SavedTileLayoutsModel newSetting)
            : base(sender, oldSetting, newSetting)
        {
        }
        #endregion
    }
}
