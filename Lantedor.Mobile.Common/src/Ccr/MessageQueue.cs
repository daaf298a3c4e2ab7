using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;

namespace Lantedor.Mobile.Common.Ccr
{
    /// <summary>
    /// A queue of handler tasks run by its own dispatcher threads. Handlers activated on ports run here.
    /// </summary>
    public sealed class MessageQueue : IDisposable
    {
        private readonly Queue<Task> m_tasks = new Queue<Task>();
        private readonly List<Thread> m_threads = new List<Thread>();
        private bool m_disposed;

        /// <summary>
        /// There are at least four threads: 2 processors give 4, and 8 processors give 8.
        /// </summary>
        public MessageQueue(string name)
            : this(name, Math.Max(4, Environment.ProcessorCount))
        {
        }

        /// <summary>
        /// A threadCount of zero or less starts no thread, and queued tasks then never run. The
        /// threads are background threads and do not keep the process alive.
        /// </summary>
        public MessageQueue(string name, int threadCount)
        {
            Name = name;
            for (int i = 0; i < threadCount; i++)
            {
                var thread = new Thread(Run)
                {
                    IsBackground = true,
                    Name = string.Format(CultureInfo.InvariantCulture, "{0} #{1}", name, i)
                };
                m_threads.Add(thread);
                thread.Start();
            }
        }

        public string Name { get; private set; }

        /// <summary>Raised when a handler throws outside of any causality.</summary>
        public event UnhandledExceptionEventHandler UnhandledException;

        public void ActivateExclusiveHandlers(params MessageHandler[] handlers)
        {
            MessageDispatcher.ActivateExclusiveHandlers(this, handlers);
        }

        /// <summary>
        /// Activates the exclusive handlers together with teardown handlers: all run one at a time, and once a
        /// teardown handler has run, every handler of the group is removed.
        /// </summary>
        public void ActivateTeardownExclusives(TeardownHandlers teardown, ExclusiveHandlers exclusive)
        {
            // Either argument may be null. With both null the group stays empty and nothing is
            // activated.
            var group = new ExclusiveGroup(this);
            if (exclusive != null)
            {
                foreach (MessageHandler handler in exclusive.Handlers)
                {
                    group.Add(handler.Attach(this, group, false));
                }
            }
            if (teardown != null)
            {
                foreach (MessageHandler handler in teardown.Handlers)
                {
                    group.Add(handler.Attach(this, group, true));
                }
            }
        }

        public void ActivateTimer(TimeSpan dueTime, MessagePort<DateTime> port)
        {
            MessageDispatcher.ActivateTimer(this, dueTime, port);
        }

        internal void Enqueue(Action action, Causality causality)
        {
            lock (m_tasks)
            {
                // After Dispose, new tasks are dropped without an error.
                if (m_disposed)
                {
                    return;
                }
                m_tasks.Enqueue(new Task(action, causality));
                Monitor.Pulse(m_tasks);
            }
        }

        private void Run()
        {
            while (true)
            {
                Task task;
                lock (m_tasks)
                {
                    // Waiting in a loop rechecks the state after every wake-up, since a woken
                    // thread may find the task already taken by another.
                    while (m_tasks.Count == 0 && !m_disposed)
                    {
                        Monitor.Wait(m_tasks);
                    }
                    // Once disposed, the threads exit without running what is left; Dispose has
                    // already cleared it.
                    if (m_disposed)
                    {
                        return;
                    }
                    task = m_tasks.Dequeue();
                }
                Execute(task.Action, task.Causality);
            }
        }

        internal void Execute(Action action, Causality causality)
        {
            // The previous causality is restored in finally. A nested Execute, as Drain makes for
            // each item, therefore leaves the outer value intact.
            Causality previous = Causality.Current;
            Causality.Current = causality;
            try
            {
                action();
            }
            catch (Exception ex)
            {
                // A handler's exception does not end the dispatcher thread. It goes to the
                // causality's ExceptionPort, or to UnhandledException when there is no causality.
                if (causality != null)
                {
                    causality.ExceptionPort.Post(ex);
                }
                else
                {
                    OnUnhandledException(ex);
                }
            }
            finally
            {
                Causality.Current = previous;
            }
        }

        private void OnUnhandledException(Exception ex)
        {
            // The handler is copied to a local, so a subscriber removed on another thread between
            // the check and the call cannot leave a null delegate.
            UnhandledExceptionEventHandler handler = UnhandledException;
            if (handler != null)
            {
                handler(this, new UnhandledExceptionEventArgs(ex, false));
            }
            else
            {
                Console.Error.WriteLine("Unhandled exception in queue {0}: {1}", Name, ex);
            }
        }

        public void Dispose()
        {
            // Dispose does not join the threads, so a task already running finishes after Dispose
            // returns. PulseAll wakes every waiting thread so that each sees m_disposed and exits.
            // Calling Dispose twice does no harm.
            lock (m_tasks)
            {
                m_disposed = true;
                m_tasks.Clear();
                Monitor.PulseAll(m_tasks);
            }
        }

        private struct Task
        {
            public readonly Action Action;
            public readonly Causality Causality;

            public Task(Action action, Causality causality)
            {
                Action = action;
                Causality = causality;
            }
        }
    }

    /// <summary>Runs the handlers of one group one at a time, in arrival order.</summary>
    internal sealed class ExclusiveGroup
    {
        private readonly MessageQueue m_queue;
        private readonly Queue<KeyValuePair<Action, Causality>> m_pending = new Queue<KeyValuePair<Action, Causality>>();
        private readonly List<IReceiver> m_receivers = new List<IReceiver>();
        private bool m_running;
        private bool m_tornDown;

        public ExclusiveGroup(MessageQueue queue)
        {
            m_queue = queue;
        }

        public void Add(IReceiver receiver)
        {
            lock (m_pending)
            {
                m_receivers.Add(receiver);
            }
        }

        public bool IsTornDown
        {
            get { lock (m_pending) { return m_tornDown; } }
        }

        public void Schedule(Action action, Causality causality)
        {
            lock (m_pending)
            {
                // Items scheduled after teardown are dropped.
                if (m_tornDown)
                {
                    return;
                }
                m_pending.Enqueue(new KeyValuePair<Action, Causality>(action, causality));
                // Only the call that finds the group idle queues Drain. m_running stays true until
                // Drain sees an empty queue under this same lock, so an item added meanwhile is
                // either taken by that Drain or starts a new one.
                if (m_running)
                {
                    return;
                }
                m_running = true;
            }
            // Drain is queued outside the group lock and with a null causality. Each pending item
            // carries its own causality, which Drain passes to Execute.
            m_queue.Enqueue(Drain, null);
        }

        public void TearDown()
        {
            List<IReceiver> receivers;
            lock (m_pending)
            {
                m_tornDown = true;
                m_pending.Clear();
                // The receivers are copied and then detached outside the lock, so Detach never
                // runs while the lock is held. An item Drain has already dequeued still runs.
                receivers = new List<IReceiver>(m_receivers);
                m_receivers.Clear();
            }
            foreach (IReceiver receiver in receivers)
            {
                receiver.Detach();
            }
        }

        private void Drain()
        {
            while (true)
            {
                KeyValuePair<Action, Causality> next;
                lock (m_pending)
                {
                    // This is checked before every item, so teardown stops the drain between items
                    // instead of after the queue empties.
                    if (m_pending.Count == 0 || m_tornDown)
                    {
                        m_running = false;
                        return;
                    }
                    next = m_pending.Dequeue();
                }
                // The item runs inline on this dispatcher thread, which keeps the group's items
                // one at a time and in arrival order.
                m_queue.Execute(next.Key, next.Value);
            }
        }
    }
}
