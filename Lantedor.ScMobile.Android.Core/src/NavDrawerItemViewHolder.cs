using System;

using Android.Widget;

using Java.Lang;

using Object = Java.Lang.Object;

namespace Lantedor.ScMobile.Android.Core
{
    /// <summary>
    /// Simple object containing references to the Views inside <see cref="DrawerFragment"/> items.
    /// </summary>
    /// <remarks>Used to avoid call to 'findViewId' each time scrolling occurs in the drawer</remarks>
    public class NavDrawerItemViewHolder : Object
    {
        /// <summary>
        /// Textview showing the value of the Drawer item counter.
        /// </summary>
        public TextView CounterText { get; set; }
        /// <summary>
        /// ImageView showing the Drawer item icon.
        /// </summary>
        public ImageView IconView { get; set; }
        /// <summary>
        /// TextView showing the Drawer item label.
        /// </summary>
        public TextView ItemText { get; set; }

        /// <summary>
        /// Initializes the reference to the view elements in the drawer
        /// </summary>
        public NavDrawerItemViewHolder(TextView itemText, ImageView iconView, TextView counterText)
        {
            // All three views are required. A layout without one of these ids makes FindViewById
            // return null, and construction throws.
            if (itemText == null)
            {
                throw new ArgumentNullException(nameof(itemText));
            }

            if (iconView == null)
            {
                throw new ArgumentNullException(nameof(iconView));
            }

            if (counterText == null)
            {
                throw new ArgumentNullException(nameof(counterText));
            }

            ItemText = itemText;
            IconView = iconView;
            CounterText = counterText;
        }
    }
}
