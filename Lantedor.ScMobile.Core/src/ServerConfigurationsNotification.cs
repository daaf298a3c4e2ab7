namespace Lantedor.ScMobile.Core
{
    /// <summary>
    /// This message gets published when a server configuration has been updated.
    /// </summary>
    public class ServerConfigurationsNotification : SettingNotificationBase<ServerConfigurationsModel>
    {
        #region Public methods

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="sender">Creator of the message.</param>
        /// <param name="oldSetting">Old server configunration(s).</param>
        /// <param name="newSetting">New server configuration(s).</param>
        public ServerConfigurationsNotification(object sender, ServerConfigurationsModel oldSetting, ServerConfigurationsModel newSetting)
            : base(sender, oldSetting, newSetting)
        {
        }
        #endregion
    }
}
