namespace Lantedor.ScMobile.Core
{
    /// <summary>
    /// This message gets published when the default live tile overview count setting has changed.
    /// </summary>
    public class DefaultLiveTileOverviewSettingNotification : SettingNotificationBase<DefaultLiveTileOverviewSettingModel>
    {
        #region Public methods

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="sender">Creator of the message.</param>
        /// <param name="oldSetting">Old default live tile overview setting.</param>
        /// <param name="newSetting">New default live tile overview setting.</param>
        public DefaultLiveTileOverviewSettingNotification(object sender, DefaultLiveTileOverviewSettingModel oldSetting, DefaultLiveTileOverviewSettingModel newSetting)
            : base(sender, oldSetting, newSetting)
        {
        }
        #endregion
    }
}
