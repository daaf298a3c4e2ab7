/*
 * Binds the phone list of Security Center entities to list-item views and turns taps into camera
 * selections on the view model's selector bus. The constructor subscribes to selection,
 * unselection, schedule-load-cancel and dirty-state events, and Dispose removes those
 * subscriptions. The dirty-state event only caches a flag. Select reads that flag and the primary
 * notification channel's state to decide whether to select at once, ask before discarding changes,
 * or do nothing. GetView reuses cached view holders and calls UpdateSecurityCenterEntityItem,
 * which reads the same channel state to show or hide the selected marker.
 */
using Android.App;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Lantedor.Mobile.Core.IoC;
using Lantedor.Mobile.Core.Messaging;
using Lantedor.ScMobile.Core.Common;
using Lantedor.ScMobile.Core.Entities;
using Lantedor.Sollarel.Android.Core;
using Lantedor.Sollarel.Android.Core.Notifications;
using Lantedor.Sollarel.Mobile.Core.Common;
using System;
using System.Linq;
using CameraSelectionProperties = Lantedor.Sollarel.Android.Core.CameraSelectionProperties;

namespace Lantedor.Sollarel.Android.Phone
{
    public class CameraBrowserAdapterPhone : EntityBrowserAdapter
    {
        protected MessageBusHandler<CameraScheduleLoadCanceledEvent> m_handlerCameraScheduleLoadCanceledEvent;
        protected MessageBusHandler<CameraSelectedEvent> m_handlerCameraSelected;
        protected MessageBusHandler<CameraUnselectedEvent> m_handlerCameraUnselectedEvent;
        protected MessageBusHandler<NotificationDirtyStateChanged> m_handlerNotificationDirtyStateChangedEvent;

        protected SubscriptionToken m_tokenCameraScheduleLoadCanceledEvent;
        protected SubscriptionToken m_tokenCameraSelected;
        protected SubscriptionToken m_tokenCameraUnselectedEvent;
        protected SubscriptionToken m_tokenDirtyStateChangedEvent;

        /// <summary>
        /// Last value reported by NotificationDirtyStateChanged; it stays false until the first
        /// such event arrives.
        /// </summary>
        private bool m_isInDirtyState;

        [Dependency]
        private INotificationChannelManager m_notificationChannelManager { get; set; }

        public CameraBrowserAdapterPhone(Activity context, IEntityBrowserViewModel viewModel, IEntityBrowser browser)
            : base(context, viewModel, browser, Resource.Layout.entitybrowser_listitem)
        {
            // The manager is resolved here from the container, so it is set before Select or
            // GetView can use it.
            m_notificationChannelManager = DependencyResolver.Container.Resolve<INotificationChannelManager>();

            // Selection, unselection and schedule-load-cancel all lead to the same refresh,
            // whichever event arrives.
            m_handlerCameraSelected = new MessageBusHandler<CameraSelectedEvent>(e => RefreshAfterSelectionUpdate());
            m_handlerCameraUnselectedEvent = new MessageBusHandler<CameraUnselectedEvent>(e => RefreshAfterSelectionUpdate());
            m_handlerCameraScheduleLoadCanceledEvent = new MessageBusHandler<CameraScheduleLoadCanceledEvent>(e => RefreshAfterSelectionUpdate());
            m_handlerNotificationDirtyStateChangedEvent = new MessageBusHandler<NotificationDirtyStateChanged>(OnDirtyStateChanged);

            m_tokenCameraSelected = m_viewModel.Selector.EventsBus.Subscribe(m_handlerCameraSelected);
            m_tokenCameraUnselectedEvent = m_viewModel.Selector.EventsBus.Subscribe(m_handlerCameraUnselectedEvent);
            m_tokenCameraScheduleLoadCanceledEvent = m_viewModel.Selector.EventsBus.Subscribe(m_handlerCameraScheduleLoadCanceledEvent);
            m_tokenDirtyStateChangedEvent = m_viewModel.Selector.EventsBus.Subscribe(m_handlerNotificationDirtyStateChangedEvent);
        }

        /// <summary>
        /// Unsubscribing is guarded by m_disposed, so a second Dispose call skips it but still
        /// reaches base.Dispose.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                // Each token is unsubscribed before it is disposed, so the bus is never left
                // holding a disposed token.
                m_viewModel.Selector.EventsBus.Unsubscribe<CameraSelectedEvent>(m_tokenCameraSelected);
                m_tokenCameraSelected.Dispose();

                m_viewModel.Selector.EventsBus.Unsubscribe<CameraScheduleLoadCanceledEvent>(m_tokenCameraScheduleLoadCanceledEvent);
                m_tokenCameraScheduleLoadCanceledEvent.Dispose();

                m_viewModel.Selector.EventsBus.Unsubscribe<CameraUnselectedEvent>(m_tokenCameraUnselectedEvent);
                m_tokenCameraUnselectedEvent.Dispose();

                m_viewModel.Selector.EventsBus.Unsubscribe<NotificationDirtyStateChanged>(m_tokenDirtyStateChangedEvent);
                m_tokenDirtyStateChangedEvent.Dispose();

                m_disposed = true;
            }

            base.Dispose(disposing);
        }

        private void OnDirtyStateChanged(NotificationDirtyStateChanged dirtyStateChanged)
        {
            m_isInDirtyState = dirtyStateChanged.IsInDirtyState;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View itemView = convertView;
            EntityViewHolder viewHolder = null;
            // A null convertView means Android has no recycled row to reuse, so a new one is
            // inflated without attaching it to the parent.
            if (itemView is null) // if it's not recycled, initialize some attributes
            {
                itemView = m_context.LayoutInflater.Inflate(Resource.Layout.entitybrowser_listitem, parent, false);
            }

            if (itemView != null)
            {
                // The Tag of a row holds a UUID that keys m_viewHolders, so FindViewById runs once
                // per inflated row rather than on every bind.
                var itemUuid = itemView.Tag is null ? null : itemView.Tag.JavaCast<Java.Util.UUID>();
                if (itemUuid is null)
                {
                    // A row with no Tag gets a fresh UUID and therefore a new view holder.
                    itemUuid = Java.Util.UUID.RandomUUID();
                    itemView.Tag = itemUuid;
                }

                string itemUuidS = itemUuid.ToString();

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

                    viewHolder = new EntityViewHolder(null, itemlayout, entityImageView, entitySelectedView, entityTextView, textAndImageLayout, playerModeTextView, bottomMessageTextView, this);
                    m_viewHolders.Add(itemUuidS, viewHolder);
                }
            }

            if (viewHolder != null)
            {
                // Only SecurityCenterEntity items are drawn, so a row bound to any other entity
                // type keeps whatever its recycled view last showed.
                ISollarelEntity item = m_viewModel.Items[position];
                viewHolder.Entity = item;

                if (item.SollarelEntityType == SollarelEntityType.SecurityCenterEntity)
                {
                    SollarelSecurityCenterEntity securityCenterEntity = (SollarelSecurityCenterEntity)item;
                    UpdateSecurityCenterEntityItem(securityCenterEntity.SecurityCenterEntity, viewHolder);
                }
            }

            return itemView;
        }

        /// <summary>
        /// Other entity types throw NotImplementedException. Null is ignored, as is an entity the
        /// selector refuses through CanSelect.
        /// </summary>
        public override void Select(ISollarelEntity sollarelEntity)
        {
            if (sollarelEntity == null)
            {
                return;
            }

            if (sollarelEntity.SollarelEntityType == SollarelEntityType.SecurityCenterEntity)
            {
                SollarelSecurityCenterEntity securityCenterEntityItem = sollarelEntity as SollarelSecurityCenterEntity;
                if (securityCenterEntityItem != null && m_viewModel.Selector.CanSelect(securityCenterEntityItem.SecurityCenterEntity))
                {
                    var selectionProperties = new CameraSelectionProperties(securityCenterEntityItem.SecurityCenterEntity, true, DateTime.MinValue, m_viewModel.CurrentMobileConnectionId);
                    // If the primary notification channel is disabled, neither branch below runs
                    // and the tap has no effect.
                    bool isPrimaryChannelEnabled = m_notificationChannelManager.IsNotificationChannelEnabled(Application.Context, NotificationsHelper.PrimaryChannel);

                    // Cases: something is already selected, the state is dirty and the channel is
                    // on, so ask first; Yes selects and No does nothing. Nothing is selected, or
                    // the state is clean, and the channel is on, so select at once.
                    if (m_viewModel.Selector.SelectedItems.Any() && m_isInDirtyState && isPrimaryChannelEnabled)
                    {
                        MessageBox.Create(this.Context, Resource.String.QuestionDiscardChanges, Resource.Drawable.warning, Resource.String.LabelYesButton, (object sender, global::Android.Content.DialogClickEventArgs e) => m_viewModel.Selector.SelectItem(selectionProperties),
                        Resource.String.LabelNoButton, (object sender, global::Android.Content.DialogClickEventArgs e) => { }).Show();
                    }
                    else if (isPrimaryChannelEnabled)
                    {
                        m_viewModel.Selector.SelectItem(selectionProperties);
                    }
                }
            }
            else
            {
                throw new NotImplementedException();
            }
        }

        private void UpdateSecurityCenterEntityItem(IEntity item, EntityViewHolder viewHolder)
        {
            // Each field is reset on every bind because the holder may belong to a recycled row
            // that last showed another entity.
            viewHolder.BottomMessageTextView.Visibility = ViewStates.Gone;
            viewHolder.EntityTextView.Text = item.Name;
            // The holder's current bitmap is passed in with the entity Guid. A null result means
            // the entity's type icon is shown instead.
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
            viewHolder.PlayerModeTextView.Text = Application.Context.GetString(Resource.String.LabelSelected);

            bool isPrimaryChannelEnabled = m_notificationChannelManager.IsNotificationChannelEnabled(Application.Context, NotificationsHelper.PrimaryChannel);
            // The selected marker appears only when the entity's Guid is in SelectedItems and the
            // primary channel is enabled, the same condition Select needs before it will select.
            viewHolder.SelectorView.Visibility = m_viewModel.Selector.SelectedItems.ContainsKey(item.Guid) && isPrimaryChannelEnabled ? ViewStates.Visible : ViewStates.Gone;

            // The colour is reset to light gray first so that a recycled row that last showed an
            // offline entity does not stay red.
            var itemTextColor = Resource.Color.lantedor_mobile_lightgray_100Percent;
            Color textColor = m_context.Resources.GetColor(itemTextColor);
            viewHolder.EntityTextView.SetTextColor(textColor);
            // Only entities that implement IEntityCanFallOffline and report offline are drawn in
            // red; all others keep light gray.
            if (item is IEntityCanFallOffline canFallOffline && !canFallOffline.IsOnline)
            {
                var offLineResource = Resource.Color.lantedor_mobile_red_100Percent;
                Color offLineColor = m_context.Resources.GetColor(offLineResource);
                viewHolder.EntityTextView.SetTextColor(offLineColor);
            }
        }
    }
}
