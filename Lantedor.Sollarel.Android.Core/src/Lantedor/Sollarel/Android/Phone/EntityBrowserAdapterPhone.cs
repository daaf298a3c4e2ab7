/*
 * Fills a phone list with rows for user sites, client accounts and Security Center entities taken
 * from the view model's Items. GetView inflates a row or reuses a recycled one, finds or creates a
 * cached EntityViewHolder keyed by a random UUID stored in the view's tag, points the holder at
 * the item at that position, and dispatches on SollarelEntityType to one of three update methods.
 * Each update method resets the visibility, enabled state, text color and image size it relies on,
 * because a holder's views may still carry state from a row of another kind. Selection state is
 * read from the view model's Selector only when a Security Center row is drawn.
 */
using Android.App;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Lantedor.Mobile.Core.IoC;
using Lantedor.Mobile.Core.Messaging;
using Lantedor.Mobile.Core.Services;
using Lantedor.ScMobile.Core.Common;
using Lantedor.ScMobile.Core.Entities;
using Lantedor.Sollarel.Android.Core;
using Lantedor.Sollarel.Android.Core.Notifications;
using Lantedor.Sollarel.Mobile.Core.Common;
using System;
using System.Globalization;
using CameraSelectionProperties = Lantedor.Sollarel.Android.Core.CameraSelectionProperties;

namespace Lantedor.Sollarel.Android.Phone
{
    /// <summary>
    /// General phone list adapter for sites, client accounts and Security Center entities, each
    /// drawn by its own update method.
    /// </summary>
    public class EntityBrowserAdapterPhone : EntityBrowserAdapter
    {
        /// <summary>
        /// Only passes the shared list-item layout to the base; this adapter takes no bus
        /// subscriptions, so it has no Dispose override.
        /// </summary>
        public EntityBrowserAdapterPhone(Activity context, IEntityBrowserViewModel viewModel, IEntityBrowser browser)
            : base(context, viewModel, browser, Resource.Layout.entitybrowser_listitem)
        {
        }

        /// <summary>
        /// Row recycling and holder caching work as in CameraBrowserAdapterPhone; other item types
        /// leave the row unchanged.
        /// </summary>
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View itemView = convertView;
            EntityViewHolder viewHolder = null;
            // Passing parent with false lets the inflater apply the parent's layout parameters
            // without adding the row, which the list does itself.
            if (itemView is null) // if it's not recycled, initialize some attributes
            {
                itemView = m_context.LayoutInflater.Inflate(Resource.Layout.entitybrowser_listitem, parent, false);
            }

            if (itemView != null)
            {
                // The only tag this adapter sets is the UUID below, so a non-null tag is cast back
                // to a UUID.
                var itemUuid = itemView.Tag is null ? null : itemView.Tag.JavaCast<Java.Util.UUID>();
                if (itemUuid is null)
                {
                    itemUuid = Java.Util.UUID.RandomUUID();
                    itemView.Tag = itemUuid;
                }

                string itemUuidS = itemUuid.ToString();

                // One entry is added per new row view rather than per item, so a recycled row
                // always finds its holder here.
                if (m_viewHolders.ContainsKey(itemUuidS))
                {
                    viewHolder = m_viewHolders[itemUuidS];
                }
                else
                {
                    ImageView entityImageView = itemView.FindViewById<ImageView>(Resource.Id.EntityImage);
                    RelativeLayout entitySelectedView = itemView.FindViewById<RelativeLayout>(Resource.Id.EntitySelected);
                    TextView entityTextView = itemView.FindViewById<TextView>(Resource.Id.EntityText);
                    RelativeLayout itemlayout = itemView.FindViewById<RelativeLayout>(Resource.Id.EntityBrowserItemLayout);
                    View textAndImageLayout = itemView.FindViewById(Resource.Id.EntityBrowserImageAndText);
                    TextView playerModeTextView = itemView.FindViewById<TextView>(Resource.Id.PlayerModeTextView);
                    TextView bottomMessageTextView = itemView.FindViewById<TextView>(Resource.Id.BottomMessageTextView);
                    // The holder stores only the found views; the current item is assigned after
                    // this branch, on both the new and the cached path.
                    viewHolder = new EntityViewHolder(null, itemlayout, entityImageView, entitySelectedView, entityTextView, textAndImageLayout, playerModeTextView, bottomMessageTextView, this);
                    m_viewHolders.Add(itemUuidS, viewHolder);
                }
            }
            if (viewHolder != null)
            {
                // position must be a valid index into Items.
                ISollarelEntity item = m_viewModel.Items[position];
                viewHolder.Entity = item;

                if (item.SollarelEntityType == SollarelEntityType.SecurityCenterEntity)
                {
                    SollarelSecurityCenterEntity securityCenterEntity = (SollarelSecurityCenterEntity)item;
                    UpdateSecurityCenterEntityItem(securityCenterEntity.SecurityCenterEntity, viewHolder);
                }
                else if (item.SollarelEntityType == SollarelEntityType.UserSite)
                {
                    // The as cast gives null on a type mismatch, and the update method then throws
                    // NullReferenceException on first use.
                    UpdateSollarelUserSiteItem(item as SollarelUserSiteEntity, viewHolder);
                }
                else if (item.SollarelEntityType == SollarelEntityType.ClientAccount)
                {
                    UpdateSollarelClientAccountItem(item as SollarelClientAccountEntity, viewHolder);
                }
            }

            return itemView;
        }

        private void UpdateSollarelUserSiteItem(SollarelUserSiteEntity userSite, EntityViewHolder viewHolder)
        {
            // Site rows never show the selected mark and always show the role line, undoing
            // whatever a Security Center row left on this holder.
            viewHolder.SelectorView.Visibility = ViewStates.Gone;
            viewHolder.BottomMessageTextView.Visibility = ViewStates.Visible;
            viewHolder.EntityTextView.Text = userSite.AccountName;

            var userSiteTextColor = Resource.Color.lantedor_mobile_lightgray_100Percent;
            Color textColor = m_context.Resources.GetColor(userSiteTextColor);
            viewHolder.EntityTextView.SetTextColor(textColor);
            // Site icons come from the resolved IWhiteLabelProvider rather than fixed drawable
            // resources; it is resolved again on every call.
            IWhiteLabelProvider whiteLabelProvider = DependencyResolver.Container.Resolve<IWhiteLabelProvider>();
            viewHolder.EntityTextView.Enabled = true;
            viewHolder.BottomMessageTextView.Enabled = true;
            // Inactive wins over suspended: an inactive and suspended site shows the inactive icon
            // and keeps its text enabled.
            if (!userSite.IsActive)
            {
                viewHolder.EntityImageView.SetImageDrawable(whiteLabelProvider.Drawables.SiteInactive);
            }
            else if (userSite.IsAccountSuspended)
            {
                viewHolder.EntityImageView.SetImageDrawable(whiteLabelProvider.Drawables.SiteSuspended);
                // Disabled text marks a suspended site; other sites re-enable it above.
                viewHolder.EntityTextView.Enabled = false;
                viewHolder.BottomMessageTextView.Enabled = false;
            }
            else
            {
                viewHolder.EntityImageView.SetImageDrawable(whiteLabelProvider.Drawables.Site);
            }

            // Site icons are 48 dp, client accounts 32 dp and Security Center entities 56 dp; each
            // update sets its size because rows are shared.
            int imageLayoutSize = ScreenUtils.ConvertToPixels(48);
            viewHolder.EntityImageView.LayoutParameters = new RelativeLayout.LayoutParams(imageLayoutSize, imageLayoutSize);

            // Only the Integrator role gets the integrator title; every other role value shows the
            // user title.
            if (userSite.UserRole == SollarelUserRole.Integrator)
            {
                viewHolder.BottomMessageTextView.Text = m_context.GetString(Resource.String.LabelIntegratorRoleTitle);
            }
            else
            {
                viewHolder.BottomMessageTextView.Text = m_context.GetString(Resource.String.LabelUserRoleTitle);
            }
        }

        private void UpdateSollarelClientAccountItem(SollarelClientAccountEntity clientAccount, EntityViewHolder viewHolder)
        {
            // Client account rows also hide the selected mark and show the camera count line.
            viewHolder.SelectorView.Visibility = ViewStates.Gone;
            viewHolder.BottomMessageTextView.Visibility = ViewStates.Visible;

            viewHolder.EntityTextView.Text = clientAccount.AccountName;

            var userSiteTextColor = Resource.Color.lantedor_mobile_lightgray_100Percent;
            Color textColor = m_context.Resources.GetColor(userSiteTextColor);
            viewHolder.EntityTextView.SetTextColor(textColor);

            viewHolder.EntityTextView.Enabled = true;
            viewHolder.BottomMessageTextView.Enabled = true;
            // An account accessible by its parent gets the accessible icon with enabled text;
            // otherwise the private icon is shown and both text views are disabled.
            if (clientAccount.IsAccessibleByParentAccount)
            {
                viewHolder.EntityImageView.SetImageResource(Resource.Drawable.client_account_accessible);
            }
            else
            {
                viewHolder.EntityImageView.SetImageResource(Resource.Drawable.client_account_private);
                viewHolder.EntityTextView.Enabled = false;
                viewHolder.BottomMessageTextView.Enabled = false;
            }

            var imageLayoutSize = ScreenUtils.ConvertToPixels(32);
            viewHolder.EntityImageView.LayoutParameters = new RelativeLayout.LayoutParams(imageLayoutSize, imageLayoutSize);

            // The resource is used as a composite format string with the count as argument 0; a
            // placeholder index above 0 would make string.Format throw FormatException.
            string cameraCountFormat = m_context.GetString(Resource.String.LabelCameraCount);
            // InvariantCulture keeps the number unlocalized, so a count of 1200 shows as "1200"
            // under every locale's digit rules.
            viewHolder.BottomMessageTextView.Text = string.Format(CultureInfo.InvariantCulture, cameraCountFormat, clientAccount.CameraCount);
            // The bottom line gets the same light gray as the title here, while site rows leave
            // the bottom line's color unchanged.
            viewHolder.BottomMessageTextView.SetTextColor(textColor);
        }

        private void UpdateSecurityCenterEntityItem(IEntity item, EntityViewHolder viewHolder)
        {
            // Security Center rows hide the bottom line and re-enable both text views, which a
            // suspended site or private account row may have disabled.
            viewHolder.BottomMessageTextView.Visibility = ViewStates.Gone;

            viewHolder.EntityTextView.Text = item.Name;
            viewHolder.EntityTextView.Enabled = true;
            viewHolder.BottomMessageTextView.Enabled = true;
            // The holder's previous bitmap is passed in, and a non-null result is stored back on
            // the holder so the next redraw of this row passes it again.
            var thumbnail = GetThumbnail(item.Guid, viewHolder.ThumbnailBitmap);
            if (thumbnail != null)
            {
                viewHolder.ThumbnailBitmap = thumbnail;
                viewHolder.EntityImageView.SetImageBitmap(thumbnail);
            }
            else
            {
                int imageResourceId = item.GetIconResourceId();
                viewHolder.EntityImageView.SetImageResource(imageResourceId);
            }

            int size = ScreenUtils.ConvertToPixels(56);
            viewHolder.EntityImageView.LayoutParameters = new RelativeLayout.LayoutParams(size, size);
            // Runs after the thumbnail lookup because the description depends on whether a
            // thumbnail was found.
            SetContentDescription(viewHolder, item, thumbnail);

            // Live or playback is read from the stored selection; a non-camera selection shows
            // Playback, and an unselected row keeps its old label but has the selector hidden.
            if (m_viewModel.Selector.SelectedItems.TryGetValue(item.Guid, out IEntitySelectionProperties selectionProperties))
            {
                // The && binds tighter than ?:, so Live needs both a CameraSelectionProperties and
                // IsLive true; for example, a camera selected with IsLive false shows Playback.
                viewHolder.PlayerModeTextView.Text = selectionProperties is CameraSelectionProperties cameraSelectionProperties  // Player mode
                    && cameraSelectionProperties.IsLive ? Application.Context.GetString(Resource.String.LabelLive) : Application.Context.GetString(Resource.String.LabelPlayback);
            }

            // The mark shows whenever the entity's Guid is a key in SelectedItems; no notification
            // channel state is checked here.
            viewHolder.SelectorView.Visibility = m_viewModel.Selector.SelectedItems.ContainsKey(item.Guid) ? ViewStates.Visible : ViewStates.Gone;

            // Reset to light gray first, because a recycled row may still be red from an offline
            // entity.
            var itemTextColor = Resource.Color.lantedor_mobile_lightgray_100Percent;
            Color textColor = m_context.Resources.GetColor(itemTextColor);
            viewHolder.EntityTextView.SetTextColor(textColor);
            // Only entities implementing IEntityCanFallOffline with IsOnline false turn red; every
            // other entity stays light gray.
            if (item is IEntityCanFallOffline canFallOffline && !canFallOffline.IsOnline)
            {
                var offLineResource = Resource.Color.lantedor_mobile_red_100Percent;
                Color offLineColor = m_context.Resources.GetColor(offLineResource);
                viewHolder.EntityTextView.SetTextColor(offLineColor);
            }
        }

        /// <summary>
        /// The description notes whether a thumbnail is shown so accessibility services describe
        /// what is on screen.
        /// </summary>
        private static void SetContentDescription(EntityViewHolder viewHolder, IEntity item, Bitmap thumbnail)
        {
            // The builder gets the entity and a flag for whether a thumbnail bitmap was found
            // rather than the bitmap itself.
            viewHolder.EntityImageView.ContentDescription = ContentDescriptionBuilder.From(entity: item, hasThumbnail: thumbnail != null);
        }
    }
}
