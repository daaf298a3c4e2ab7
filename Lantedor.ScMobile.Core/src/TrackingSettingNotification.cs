namespace Lantedor.ScMobile.Core
{
    /// <summary>
    /// This message gets published when the tracking setting has changed.
    /// </summary>
    public class TrackingSettingNotification : SettingNotificationBase<TrackingSettingModel>
    {
        #region Public methods

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="sender">Creator of the message.</param>
        /// <param name="oldSetting">Old tracking setting.</param>
        /// <param name="newSetting">New tracking setting.</param>
        public TrackingSettingNotification(object sender, TrackingSettingModel oldSetting, TrackingSettingModel newSetting)
            : base(sender, oldSetting, newSetting)
        {
        }
        #endregion
    }
}
