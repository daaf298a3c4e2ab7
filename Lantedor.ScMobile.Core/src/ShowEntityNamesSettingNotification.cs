namespace Lantedor.ScMobile.Core
{
    /// <summary>
    /// This message gets published when the show entity names setting has changed.
    /// </summary>
    public class ShowEntityNamesSettingNotification : SettingNotificationBase<ShowEntityNamesSettingModel>
    {
        #region Public methods

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="sender">Creator of the message.</param>
        /// <param name="oldSetting">Old setting.</param>
        /// <param name="newSetting">New setting.</param>
        public ShowEntityNamesSettingNotification(object sender, ShowEntityNamesSettingModel oldSetting, ShowEntityNamesSettingModel newSetting)
            : base(sender, oldSetting, newSetting)
        {
        }
        #endregion
    }
}
