using System;
using System.Threading;

namespace Lantedor.Mobile.Common.Ccr
{
    /// <summary>Activates handlers and timers on message queues.</summary>
    public static class MessageDispatcher
    {
        private static readonly System.Collections.Generic.HashSet<Timer> s_timers = new System.Collections.Generic.HashSet<Timer>();

        /// <summary>Runs <paramref name="handler"/> on <paramref name="queue"/> for every message of the port, concurrently.</summary>
        public static void ActivateHandler<T>(MessageQueue queue, MessagePort<T> port, Action<T> handler)
        {
            MessageHandler.Set(port, handler).Attach(queue, null, false);
        }

        public static void ActivateHandlers(MessageQueue queue, params MessageHandler[] handlers)
        {
            foreach (MessageHandler handler in handlers)
            {
                handler.Attach(queue, null, false);
            }
        }

        /// <summary>Runs <paramref name="handler"/> on <paramref name="queue"/> for the first message of the port only.</summary>
        public static void OneCallHandler<T>(MessageQueue queue, MessagePort<T> port, Action<T> handler)
        {
            MessageHandler.OneCallHandler(port, handler).Attach(queue, null, false);
        }

        /// <summary>The handlers run one at a time with regard to each other.</summary>
        public static void ActivateExclusiveHandlers(MessageQueue queue, params MessageHandler[] handlers)
        {
            var group = new ExclusiveGroup(queue);
            foreach (MessageHandler handler in handlers)
            {
                group.Add(handler.Attach(queue, group, false));
            }
        }

        /// <summary>Posts the current time to <paramref name="port"/> once, after <paramref name="dueTime"/>.</summary>
        public static void ActivateTimer(MessageQueue queue, TimeSpan dueTime, MessagePort<DateTime> port)
        {
            Causality causality = Causality.Current;
            StartTimer(dueTime, () => queue.Enqueue(() => port.Post(DateTime.Now), causality));
        }

        /// <summary>Runs <paramref name="action"/> on <paramref name="queue"/> once, after <paramref name="dueTime"/>.</summary>
        public static void ActivateActionTimer(MessageQueue queue, TimeSpan dueTime, Action action)
        {
            Causality causality = Causality.Current;
            StartTimer(dueTime, () => queue.Enqueue(action, causality));
        }

        internal static void StartTimer(TimeSpan dueTime, Action elapsed)
        {
            Timer timer = null;
            timer = new Timer(state =>
            {
                lock (s_timers)
                {
                    s_timers.Remove(timer);
                }
                timer.Dispose();
                elapsed();
            });
            lock (s_timers)
            {
                // Held here until it fires, so the timer is not collected before.
                s_timers.Add(timer);
            }
            timer.Change(dueTime < TimeSpan.Zero ? TimeSpan.Zero : dueTime, System.Threading.Timeout.InfiniteTimeSpan);
        }

        /// <summary>The causality of the running handler when it has a tag of type <typeparamref name="T"/>.</summary>
        public static CausalityScope<T> GetActiveCausality<T>()
        {
            return Causality.Current as CausalityScope<T>;
        }

        public static Causality GetActiveCausality()
        {
            return Causality.Current;
        }

        /// <summary>Messages posted after this call no longer carry the running handler's causality.</summary>
        public static void ClearCausality()
        {
            Causality.Current = null;
        }
    }
}
