/*
 * Message types for a notification schedule list, sent over the internal message bus: a row's
 * enable switch changing, a row being selected, and a dirty flag changing. Each one is read-only
 * after construction and passes its sender to InternalMessage.
 */
namespace Lantedor.Sollarel.Android.Core
{
    using System;

    using global::Android.Graphics;
    using global::Android.Widget;

    using Lantedor.Mobile.Core.Messaging;
    using Lantedor.Sollarel.Android.Core;
    using Lantedor.Sollarel.Mobile.Core.Common.Notifications;

    public class ScheduleStateChangedEvent : InternalMessage
    {
        public bool IsEnabled
        {
            get;
            private set;
        }

        public int Position 
        {
            get; 
            private set;
        }

        /// <summary>
        /// Both values are stored as given; Position is not range-checked.
        /// </summary>
        public ScheduleStateChangedEvent(object sender, bool isEnabled, int position) 
            : base(sender)
        {
            this.IsEnabled = isEnabled;
            this.Position = position;
        }
    }

    public class ScheduleSelectedEvent : InternalMessage
    {
        public int Position
        {
            get;
            private set;
        }

        public NotificationSchedule Schedule
        {
            get;
            private set;
        }

        public ScheduleSelectedEvent(object sender, NotificationSchedule schedule, int position)
            : base(sender)
        {
            // A schedule is required, while Position is not validated.
            if (schedule == null)
            {
                throw new ArgumentNullException(nameof(schedule));
            }

            this.Schedule = schedule;
            this.Position = position;
        }
    }

    public class NotificationDirtyStateChanged : InternalMessage
    {
        public bool IsInDirtyState
        {
            get; 
            private set;
        }

        public NotificationDirtyStateChanged(object sender, bool isInDirtyState)
            : base (sender)
        {
            this.IsInDirtyState = isInDirtyState;
        }
    }
}
