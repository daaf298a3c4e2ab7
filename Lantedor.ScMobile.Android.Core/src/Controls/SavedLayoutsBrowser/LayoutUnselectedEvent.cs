/*
 * Bus message that LayoutSelector publishes once a layout stops being selected. It carries only
 * the layout's id, because the selection has already been cleared by then.
 */
#region Using Directives

using System;
using Lantedor.Mobile.Core.Messaging;
using Lantedor.ScMobile.Core;

#endregion

namespace Lantedor.ScMobile.Android.Core.Controls.SavedLayoutsBrowser
{
    public class LayoutUnselectedEvent : InternalMessage
    {
        #region Public properties

        public Guid LayoutId { get; private set; }
        
        #endregion

        #region Public methods

        public LayoutUnselectedEvent(object sender, Guid layoutId) : base(sender)
        {
            LayoutId = layoutId;
        }

        #endregion
    }
}
