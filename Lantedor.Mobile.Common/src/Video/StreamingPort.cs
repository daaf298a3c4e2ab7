using System;
using System.Collections.Generic;

namespace Lantedor.Mobile.Common.Ccr
{
    /// <summary>Posted on <see cref="StreamingPort{T}.DataNotificationPort"/> when data waits for the consumer.</summary>
    public sealed class DataAvailable
    {
        public static readonly DataAvailable Instance = new DataAvailable();
    }

    /// <summary>
    /// A port for a stream of data read by one slow consumer: it keeps only the newest item, and
    /// notifies the consumer once, then again only after <see cref="ReadyForMoreData"/>.
    /// </summary>
    public class StreamingPort<T>
    {
        private readonly object m_sync = new object();
        private bool m_hasData;
        private T m_latest;
        private bool m_consumerBusy;

        public StreamingPort()
        {
            DataNotificationPort = new MessagePort<DataAvailable>();
        }

        public MessagePort<DataAvailable> DataNotificationPort { get; private set; }

        /// <summary>A closed port refuses new data.</summary>
        public bool Closed { get; set; }

        public bool IsEmpty
        {
            get { lock (m_sync) { return !m_hasData; } }
        }

        /// <summary>Replaces the waiting item; false when the port is closed.</summary>
        public bool Post(T item)
        {
            bool notify;
            lock (m_sync)
            {
                if (Closed)
                {
                    return false;
                }
                m_latest = item;
                m_hasData = true;
                notify = !m_consumerBusy;
                m_consumerBusy = true;
            }
            if (notify)
            {
                DataNotificationPort.Post(DataAvailable.Instance);
            }
            return true;
        }

        /// <summary>Takes the newest item (default when none).</summary>
        public T GetLatestData()
        {
            lock (m_sync)
            {
                T item = m_latest;
                m_latest = default(T);
                m_hasData = false;
                return item;
            }
        }

        /// <summary>The consumer is done with its item: notify it again if more data came meanwhile.</summary>
        public void ReadyForMoreData()
        {
            bool notify;
            lock (m_sync)
            {
                notify = m_hasData && !Closed;
                m_consumerBusy = notify;
            }
            if (notify)
            {
                DataNotificationPort.Post(DataAvailable.Instance);
            }
        }
    }

    /// <summary>
    /// What an iterator handler yields to wait for an answer: the iterator resumes once the
    /// request is answered or has timed out.
    /// </summary>
    public sealed class MessageTask
    {
        private static readonly MessageQueue s_continuationQueue = new MessageQueue("MessageTask");
        private readonly Action<MessageQueue, Action<object>> m_activate;

        /// <param name="activate">Runs its action on the queue once the awaited request is answered or timed out (e.g. ActionMessage.ActivateSingleChoice).</param>
        public MessageTask(Action<MessageQueue, Action<object>> activate)
        {
            m_activate = activate;
        }

        /// <summary>Steps <paramref name="iterator"/> until it yields a task, and again when that task completes.</summary>
        public static void Run(IEnumerator<MessageTask> iterator)
        {
            while (iterator.MoveNext())
            {
                MessageTask task = iterator.Current;
                if (task != null)
                {
                    task.m_activate(s_continuationQueue, answer => Run(iterator));
                    return;
                }
            }
            iterator.Dispose();
        }
    }
}
