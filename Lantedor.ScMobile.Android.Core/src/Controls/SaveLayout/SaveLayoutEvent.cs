/*
 * Message with no payload beyond its sender, published on an InternalMessage-based bus to signal a
 * save-layout request.
 */
#region Using Directives

using Lantedor.Mobile.Core.Messaging;

#endregion

namespace Lantedor.ScMobile.Android.Core.Controls.SaveLayout
{
    public class SaveLayoutEvent : InternalMessage
    {
        #region Public methods

        public SaveLayoutEvent(object sender) : base(sender)
        {
        }

        #endregion
    }
}
