namespace Lantedor.ScMobile.Core
{
    /// <summary>
    /// This message gets published when the debug setting has changed.
    /// </summary>
    public class DebugSettingNotification : SettingNotificationBase<DebugSettingsModel>
    {
        #region Public methods

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="sender">Creator of the message.</param>
        /// <param name="oldSetting">Old debug setting.</param>
        /// <param name="newSetting">New debug setting.</param>
        public DebugSettingNotification(object sender, DebugSettingsModel oldSetting, DebugSettingsModel newSetting)
            : base(sender, oldSetting, newSetting)
        {
        }
        #endregion
    }
}
