using System;
using System.Collections.Generic;
using System.Globalization;

using Android.Content;
using Android.Views;
using Android.Widget;

using Java.Lang;

using Object = Java.Lang.Object;

namespace Lantedor.ScMobile.Android.Core
{
    /// <summary>
    /// Drawer item adapter, used to fill the drawer view.
    /// </summary>
    public class NavDrawerListAdapter : BaseAdapter
    {
        /// <summary>
        /// The list is kept by reference, so later changes to it show up in Count and in the rows.
        /// </summary>
        private readonly Context m_context;
        private readonly IList<NavDrawerItem> m_items;

        /// <summary>
        /// Initializes a new instance of the <see cref="NavDrawerListAdapter" /> class.
        /// </summary>
        /// <param name="context">The activity context.</param>
        /// <param name="navDrawerItems">The drawer items.</param>
        public NavDrawerListAdapter(Context context, IList<NavDrawerItem> navDrawerItems)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            if (navDrawerItems == null)
            {
                throw new ArgumentNullException(nameof(navDrawerItems));
            }

            m_context = context;
            m_items = navDrawerItems;
        }

        public override int Count
        {
            get { return m_items.Count; }
        }

        /// <summary>
        /// Get the title of the NavDrawerItem at a given position.
        /// </summary>
        /// <param name="position">Position within the list.</param>
        /// <returns>The title of the item.</returns>
        public override Object GetItem(int position)
        {
            // This returns a Java string holding the title, not the NavDrawerItem. Callers that
            // need the item must index their own list.
            return new Java.Lang.String(m_items[position].Title);
        }

        public override long GetItemId(int position)
        {
            // Ids are positions, so an id names a slot, not a particular item.
            return position;
        }

        /// <summary>
        /// Get and inflate the drawer items using Views in the linear layout.
        /// </summary>
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View view = convertView;
            NavDrawerItemViewHolder holder = null;

            // A recycled view reuses the holder stored in its Tag. A new view is inflated with no
            // parent and gets its holder attached. If the Tag is not a holder, the view is
            // returned without being bound.
            if (view == null)
            {
                var inflater = (LayoutInflater)m_context.GetSystemService(Context.LayoutInflaterService);
                view = inflater.Inflate(Resource.Layout.drawer_item, null);

                if (view != null)
                {
                    TextView itemText = view.FindViewById<TextView>(Resource.Id.DrawerItemTitle);
                    ImageView iconView = view.FindViewById<ImageView>(Resource.Id.DrawerItemIcon);
                    TextView counterText = view.FindViewById<TextView>(Resource.Id.DrawerCounter);

                    holder = new NavDrawerItemViewHolder(itemText, iconView, counterText);
                    view.Tag = holder;
                }
            }
            else
            {
                holder = view.Tag as NavDrawerItemViewHolder;
            }

            if (holder != null)
            {
                NavDrawerItem item = m_items[position];
                holder.ItemText.Text = item.Title;
                // The counter text is always written, even when it will be hidden.
                holder.CounterText.Text = item.Count.ToString(CultureInfo.InvariantCulture);
                holder.IconView.SetImageResource(item.Icon);

                // Visibility is set in both branches because a recycled row may carry the state of
                // the item it showed before.
                if (!item.CounterVisible)
                {
                    holder.CounterText.Visibility = ViewStates.Gone;
                }
                else
                {
                    holder.CounterText.Visibility = ViewStates.Visible;
                }
            }

            return view;
        }
    }
}
