using System;

using Android.Views;

namespace Lantedor.ScMobile.Android.Core
{
    /// <summary>
    /// Event data for drawer events.
    /// </summary>
    public class ActionBarDrawerEventArgs : EventArgs
    {
        /// <summary>
        /// Plain data. The values are whatever the raiser sets, with no checks.
        /// </summary>
        public View DrawerView { get; set; }
        public int NewState { get; set; }
        public float SlideOffset { get; set; }
    }
}
