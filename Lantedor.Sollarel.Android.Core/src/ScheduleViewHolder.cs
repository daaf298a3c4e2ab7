/*
 * Binds one schedule row's views to an IScheduleActionManager. A click on the row layout calls
 * Select with the current Schedule and Position, and a click on the switch calls
 * ModifyScheduleState with the switch's checked value and Position. Schedule and Position stay
 * settable so the holder can be pointed at another row without building a new one. Dispose unhooks
 * both click handlers, disposes the four views and drops the manager, after which clicks do
 * nothing.
 */
namespace Lantedor.Sollarel.Android.Core
{
    using System;

    using global::Android.Views;
    using global::Android.Widget;

    using Lantedor.Mobile.Core.Messaging;
    using Lantedor.Sollarel.Android.Core;
    using Lantedor.Sollarel.Mobile.Core.Common.Notifications;

    public class ScheduleViewHolder : IDisposable
    {
        public IScheduleActionManager ActionsManager
        {
            get;
            private set;
        }

        public TextView BottomMessageTextView
        {
            get;
            private set;
        }

        public RelativeLayout ItemLayout
        {
            get;
            private set;
        }

        /// <summary>
        /// Read at click time, so the value most recently assigned is the one reported to the
        /// manager.
        /// </summary>
        public int Position
        {
            get;
            set;
        }

        public NotificationSchedule Schedule
        {
            get;
            set;
        }

        public TextView ScheduleTextView
        {
            get;
            private set;
        }

        public Switch SwitchScheduleState
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets a value indicating whether this instance has been disposed.
        /// </summary>
        private bool m_disposed;

        /// <summary>
        /// Initializes a new instance of the <see cref="ScheduleViewHolder"/> class.
        /// </summary>
        /// <param name="scheduleModel">The schedule model.</param>
        /// <param name="itemLayout">The item layout.</param>
        /// <param name="itemText">The item text.</param>
        /// <param name="bottomMessageTextView">The bottom message view.</param>
        /// <param name="switchScheduleState">The switch schedule state.</param>
        /// <param name="actionManager">The action manager.</param>
        public ScheduleViewHolder(
            NotificationSchedule scheduleModel,
            RelativeLayout itemLayout,
            TextView itemText,
            TextView bottomMessageTextView,
            Switch switchScheduleState,
            IScheduleActionManager actionManager)
        {
            // Every view and the manager are required; scheduleModel may be null and is passed to
            // Select unchanged.
            if (itemLayout == null)
            {
                throw new ArgumentNullException(nameof(itemLayout));
            }

            if (itemText == null)
            {
                throw new ArgumentNullException(nameof(itemText));
            }

            if (bottomMessageTextView == null)
            {
                throw new ArgumentNullException(nameof(bottomMessageTextView));
            }

            if (switchScheduleState == null)
            {
                throw new ArgumentNullException(nameof(switchScheduleState));
            }

            if (actionManager == null)
            {
                throw new ArgumentNullException("actionsManager");
            }

            this.Schedule = scheduleModel;
            this.ItemLayout = itemLayout;
            this.ScheduleTextView = itemText;
            this.BottomMessageTextView = bottomMessageTextView;
            // These click handlers are attached here and removed in Dispose; views handed to a
            // second holder without disposing the first would report clicks to both.
            this.ItemLayout.Click += this.OnItemLayoutClick;
            this.ActionsManager = actionManager;
            this.SwitchScheduleState = switchScheduleState;
            this.SwitchScheduleState.Click += this.SwitchScheduleStateOnClick;
        }

        /// <summary>
        /// Disposes this instance.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            // The finalizer is suppressed because the managed cleanup has already run.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes under control of dispose pattern.
        /// </summary>
        /// <param name="disposing">
        /// if set to <c>true</c> disposing.
        /// </param>
        protected void Dispose(bool disposing)
        {
            // Repeat calls do nothing.
            if (!this.m_disposed)
            {
                if (disposing)
                {
                    // Each property is nulled before its view is disposed, so a click handler that
                    // fires during teardown sees null and returns.
                    var itemLayout = this.ItemLayout;
                    this.ItemLayout = null;
                    // The Handle check skips views whose Java peer has already been released.
                    if (itemLayout != null && itemLayout.Handle != IntPtr.Zero)
                    {
                        itemLayout.Click -= this.OnItemLayoutClick;
                        itemLayout.Dispose();
                    }

                    var scheduleTextView = this.ScheduleTextView;
                    this.ScheduleTextView = null;
                    if (scheduleTextView != null && scheduleTextView.Handle != IntPtr.Zero)
                    {
                        scheduleTextView.Dispose();
                    }

                    var bottomMessageTextView = this.BottomMessageTextView;
                    this.BottomMessageTextView = null;
                    if (bottomMessageTextView != null && bottomMessageTextView.Handle != IntPtr.Zero)
                    {
                        bottomMessageTextView.Dispose();
                    }

                    var switchScheduleState = this.SwitchScheduleState;
                    this.SwitchScheduleState = null;
                    if (switchScheduleState != null && switchScheduleState.Handle != IntPtr.Zero)
                    {
                        switchScheduleState.Click -= this.SwitchScheduleStateOnClick;
                        switchScheduleState.Dispose();
                    }
                }

                // Runs on both the Dispose and finalizer paths, so the handlers find no manager
                // afterward.
                this.ActionsManager = null;

                this.m_disposed = true;
            }
        }

        ~ScheduleViewHolder()
        {
            // The finalizer touches no views, because other managed objects may already have been
            // finalized.
            this.Dispose(false);
        }

        public void OnItemLayoutClick(object sender, EventArgs args)
        {
            var manager = this.ActionsManager;
            var layout = this.ItemLayout;
            // The checks ignore clicks that arrive after Dispose or after the layout's Java peer
            // is gone.
            if (manager != null && layout != null && layout.Handle != IntPtr.Zero)
            {
                this.ActionsManager.Select(this.Schedule, this.Position);
            }
        }

        private void SwitchScheduleStateOnCheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            var manager = this.ActionsManager;
            var switchSchedule = this.SwitchScheduleState;
            if (manager != null && switchSchedule != null && switchSchedule.Handle != IntPtr.Zero)
            {
                this.ActionsManager.ModifyScheduleState(e.IsChecked, this.Position);
            }
        }

        private void SwitchScheduleStateOnClick(object sender, EventArgs e)
        {
            var manager = this.ActionsManager;
            var switchSchedule = this.SwitchScheduleState;
            if (manager != null && switchSchedule != null && switchSchedule.Handle != IntPtr.Zero)
            {
                // Sends the switch's checked state after the click has toggled it, together with
                // the holder's current Position.
                this.ActionsManager.ModifyScheduleState(this.SwitchScheduleState.Checked, this.Position);
            }
        }
    }
}
