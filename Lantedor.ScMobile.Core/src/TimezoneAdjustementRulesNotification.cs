using System.Collections.Generic;

namespace Lantedor.ScMobile.Core
{
    /// <summary>
    /// This message gets published when the timezone adjustment rules have been updated.
    /// </summary>
    public class TimezoneAdjustementRulesNotification : SettingNotificationBase<IDictionary<string, IDictionary<int, AdjustmentRuleModel>>>
    {
        #region Public methods

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="sender">Creator of the message.</param>
        /// <param name="oldSetting">Old timezone adjustment rules.</param>
        /// <param name="newSetting">New timezone adjustment rules.</param>
        public TimezoneAdjustementRulesNotification(object sender, IDictionary<string, IDictionary<int, AdjustmentRuleModel>> oldSetting, IDictionary<string, IDictionary<int, AdjustmentRuleModel>> newSetting)
            : base(sender, oldSetting, newSetting)
        {
        }
        #endregion
    }
}
