using Lantedor.Mobile.Core.Messaging;

namespace Lantedor.ScMobile.Core
{
    /// <summary>
    /// Message that represents a setting changed.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public abstract class SettingNotificationBase<T> : InternalMessage
    {
        #region Properties

        /// <summary>
        /// New setting.
        /// </summary>
        public T New
        {
            // Set only through the constructor, so a notification cannot be changed after it is
            // published.
            get;
            private set;
        }

        /// <summary>
        /// Old setting
        /// </summary>
        public T Old
        {
            get;
            private set;
        }

        #endregion

        #region Protected methods

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="sender">Sender of the setting.</param>
        /// <param name="oldSetting">Old setting value.</param>
        /// <param name="newSetting">New setting value.</param>
        protected SettingNotificationBase(object sender, T oldSetting, T newSetting)
            : base(sender)
        {
            // Old holds the value read before the save. New holds whatever the setter was given.
            Old = oldSetting;
            New = newSetting;
        }

        #endregion
    }
}
