using Lantedor.Mobile.Core.Extensions;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Support.V4.Content;
using Android.Views;
using Android.Widget;
using Lantedor.Mobile.Core.Data;
using Lantedor.Mobile.Core.IoC;
using Lantedor.ScMobile.Core.Common;
using Lantedor.Sollarel.Mobile.Core.Authentication.V2;
using Lantedor.Sollarel.Mobile.Core.Common.Notifications;
using Java.Lang;
using Java.Util;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lantedor.Sollarel.Android.Core
{
    /// <summary>
    /// ListView adapter to handle notification schedules.
    /// </summary>
    public class ScheduleBrowserAdapter : ArrayAdapter<NotificationSchedule>, IScheduleActionManager
    {
        #region Properties

        public ISollarelAuthenticationProvider AuthenticatorProvider { get; set; }

        /// <summary>
        /// The count comes from the view model's list, not from the ArrayAdapter's internal copy,
        /// so the two can differ once base.Clear has run.
        /// </summary>
        public override int Count => m_viewModel.ScheduleModels.Count();

        [Lantedor.Mobile.Core.IoC.Dependency]
        public IPersistentStore PersistentStore { get; set; }

        public NotificationsSettingsViewModel ViewModel => m_viewModel;
        #endregion

        #region Members

        protected Activity m_context;
        protected Dictionary<string, ScheduleViewHolder> m_viewHolders = new Dictionary<string, ScheduleViewHolder>();
        protected bool m_disposed;
        protected NotificationsSettingsViewModel m_viewModel;
        #endregion

        #region Constructors / Destructors

        /// <summary>
        /// Initializes a new instance of <see cref="ScheduleBrowserAdapter"/>
        /// </summary>
        /// <example>
        ///  This sample shows how to call the ScheduleBrowserAdapter constructor.
        /// <code>
        /// AdapterView cameraListView = FindViewById<AdapterView>(Resource.Id.ListViewCameras);  
        /// cameraListView.OnItemClickListener = this; 
        /// m_adapter = new ScheduleBrowserAdapter(this, m_viewModel);
        /// cameraListView.Adapter = m_adapter;
        ///</code>
        /// </example>
        public ScheduleBrowserAdapter(Activity context, NotificationsSettingsViewModel viewModel) : base(context, Resource.Layout.schedulebrowser_listitem, viewModel.ScheduleModels)
        {
            if (context == null)
                throw new ArgumentNullException(nameof(context));
            if (viewModel == null)
                throw new ArgumentNullException(nameof(viewModel));

            m_context = context;
            m_viewModel = viewModel;
            // These two are resolved straight from the container, which sets them whether or not
            // property injection ran.
            PersistentStore = DependencyResolver.Container.Resolve<IPersistentStore>();
            AuthenticatorProvider = DependencyResolver.Container.Resolve<ISollarelAuthenticationProvider>();
        }
        #endregion

        #region Methods
        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="disposing"><see langword="true"/> to release both managed and unmanaged resources; <see langword="false"/> to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if (disposing)
                {
                    // Holders are disposed only when disposing is true; the dictionary is emptied
                    // in both cases so Dispose can run once without touching them again.
                    m_viewHolders.ForEach(kvp =>
                    {
                        kvp.Value.Dispose();
                    });
                }

                m_viewModel = null;
                m_viewHolders.Clear();
                m_disposed = true;
            }
            // The base dispose is called every time, even when this adapter has already released
            // its own state.
            base.Dispose(disposing);
        }

        /// <summary>
        /// Removes all candidates from the adapter.
        /// </summary>
        public override void Clear()
        {
            // The holders are disposed and dropped before the base list is cleared, so no holder
            // outlives the rows it was bound to.
            m_viewHolders.ForEach(kvp =>
            {
                kvp.Value.Dispose();
            });

            m_viewHolders.Clear();

            base.Clear();
        }

        /// <summary>
        /// The id is just the position, so it does not follow a schedule when the list is
        /// reordered.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }


        /// <summary>
        /// <para>
        /// Get a View that displays the data at the specified position in the data set.
        /// You can either create a View programmatically or inflate one from an XML layout.
        /// When you chooses to inflate a View from an XML layout, it's a common pattern to
        /// use convertView if it is non-null and valid for reuse.
        /// </para>
        /// </summary>
        /// <remarks>
        /// An Android-defined UUID instance, this is used to check whether the android item object was already managed by this
        /// list adaptater. When view is reused due to performance reason, this uuid help to check if data stored in the item object
        /// is still valid. Doing so, item view content needs not be updated using randomly allowing smooth tweaks.
        /// </remarks>
        /// <param name="position"> the position of the item within the adapter's data set of the item whose view we want.</param>
        /// <param name="convertView"> the old view to reuse, if possible.</param>
        /// <param name="parent"> the parent that this view will eventually be attached to</param>
        /// <returns>The View corresponding to the data at the specified position.</returns>
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View view = convertView;
            ScheduleViewHolder model = null;

            if (view == null)
            {
                view = m_context.LayoutInflater.Inflate(Resource.Layout.schedulebrowser_listitem, parent, false);
            }

            if (view != null)
            {
                UUID uuid = null;
                // The view's tag holds a UUID that keys this adapter's holder dictionary, so a
                // recycled row finds its existing holder instead of looking up its child views
                // again.
                if (view.Tag != null)
                    uuid = view.Tag.JavaCast<UUID>();

                // A newly inflated view has no tag yet, so it gets a random UUID and a new holder;
                // the dictionary grows by one entry per distinct view, not per position.
                if (uuid == null)
                {
                    uuid = UUID.RandomUUID();
                    view.Tag = uuid;
                }

                string key_viewHolder = uuid.ToString();

                if (m_viewHolders.ContainsKey(key_viewHolder))
                {
                    model = m_viewHolders[key_viewHolder];
                }
                else
                {
                    var m_scheduleTextView = view.FindViewById<TextView>(Resource.Id.ScheduleTextView);
                    var schedulebrowser_ImageAndText = view.FindViewById<RelativeLayout>(Resource.Id.ScheduleBrowserImageAndText);
                    var m_bottomMessageTextView = view.FindViewById<TextView>(Resource.Id.BottomMessageTextView);
                    var m_switchScheduleState = view.FindViewById<Switch>(Resource.Id.SwitchScheduleState);

                    model = new ScheduleViewHolder(null, schedulebrowser_ImageAndText, m_scheduleTextView, m_bottomMessageTextView, m_switchScheduleState, this);

                    m_viewHolders.Add(key_viewHolder, model);
                }
            }

            if (model != null)
            {
                // Each row is rebound in full here because the holder is keyed by the view, not
                // the position, so a recycled view still carries the previous row's schedule,
                // texts, colours and switch state.
                NotificationSchedule schedule = m_viewModel.ScheduleModels[position];
                model.Schedule = schedule;
                model.ScheduleTextView.Text = $"{schedule.StartTime} - {schedule.EndTime}";
                model.BottomMessageTextView.Text = DateTimeFormat.GetDaysOfWeekFormatted(schedule.Days);

                // The text is drawn at full strength only when the schedule is enabled and
                // notifications are not always on; in every other case it uses the 40 percent
                // shade.
                var stateIdColor = (schedule.IsEnabled && !m_viewModel.AlwaysEnabled) ? Resource.Color.lantedor_mobile_lightgray_100Percent : Resource.Color.lantedor_mobile_lightgray_40Percent;
                var stateColorRef = ContextCompat.GetColor(m_context, stateIdColor);
                model.ScheduleTextView.SetTextColor(new Color(stateColorRef));

                // When notifications are always on, the switch is greyed out but still shows the
                // schedule's own IsEnabled value.
                if (m_viewModel.AlwaysEnabled)
                {
                    model.SwitchScheduleState.Enabled = false;
                }
                else
                {
                    model.SwitchScheduleState.Enabled = true;
                }

                model.BottomMessageTextView.SetTextColor(new Color(stateColorRef));

                model.Position = position;
                // Checked is set after Position and Schedule, so anything the holder does when the
                // switch changes already sees this row's data.
                model.SwitchScheduleState.Checked = schedule.IsEnabled;
            }

            return view;
        }

        public void ModifyScheduleState(bool isEnabled, int position)
        {
            // The adapter only publishes the change; the handler on the bus applies it to the
            // schedule.
            m_viewModel.RequestsBus.Publish(new ScheduleStateChangedEvent(this, isEnabled, position));
        }

        public void Select(NotificationSchedule schedule, int position)
        {
            // A null schedule is ignored, so no selection event is ever published with a null
            // schedule.
            if (schedule == null)
                return;
            m_viewModel.RequestsBus.Publish(new ScheduleSelectedEvent(this, schedule, position));
        }
        #endregion
    }
}
