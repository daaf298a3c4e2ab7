namespace Lantedor.ScMobile.Core
{
    /// <summary>
    /// This message gets published when the ssl setting has changed.
    /// </summary>
    public class SslSettingNotification : SettingNotificationBase<SslSettingModel>
    {
        #region Public methods

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="sender">Creator of the message.</param>
        /// <param name="oldSetting">Old setting.</param>
        /// <param name="newSetting">New setting.</param>
        public SslSettingNotification(object sender, SslSettingModel oldSetting, SslSettingModel newSetting)
            : base(sender, oldSetting, newSetting)
        {
        }
        #endregion
    }
}
