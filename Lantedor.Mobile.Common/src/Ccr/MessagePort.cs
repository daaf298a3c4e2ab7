using System;
using System.Collections.Generic;

namespace Lantedor.Mobile.Common.Ccr
{
    /// <summary>Something that takes the messages of a port.</summary>
    internal interface IReceiver
    {
        void Detach();
    }

    /// <summary>
    /// A port: messages posted to it go to the receivers attached to it (each message to the first receiver that
    /// takes it); when no receiver takes a message, it waits in the port until one does.
    /// </summary>
    public class MessagePort<T>
    {
        private readonly object m_sync = new object();
        private readonly LinkedList<KeyValuePair<T, Causality>> m_items = new LinkedList<KeyValuePair<T, Causality>>();
        private readonly List<Receiver> m_receivers = new List<Receiver>();

        public void Post(T item)
        {
            Causality causality = Causality.Current;
            Receiver[] receivers;
            lock (m_sync)
            {
                receivers = m_receivers.ToArray();
                if (receivers.Length == 0)
                {
                    m_items.AddLast(new KeyValuePair<T, Causality>(item, causality));
                    return;
                }
            }
            foreach (Receiver receiver in receivers)
            {
                if (receiver.TryTake(item, causality))
                {
                    return;
                }
            }
            lock (m_sync)
            {
                m_items.AddLast(new KeyValuePair<T, Causality>(item, causality));
            }
        }

        /// <summary>Number of messages waiting in the port.</summary>
        public int ItemCount
        {
            get { lock (m_sync) { return m_items.Count; } }
        }

        /// <summary>A handler running <paramref name="handler"/> for each message of this port.</summary>
        public MessageHandler Set(Action<T> handler)
        {
            return MessageHandler.Set(this, handler);
        }

        internal void Attach(Receiver receiver)
        {
            var waiting = new List<KeyValuePair<T, Causality>>();
            lock (m_sync)
            {
                m_receivers.Add(receiver);
                waiting.AddRange(m_items);
                m_items.Clear();
            }
            foreach (KeyValuePair<T, Causality> item in waiting)
            {
                if (!receiver.TryTake(item.Key, item.Value))
                {
                    Requeue(item);
                }
            }
        }

        private void Requeue(KeyValuePair<T, Causality> item)
        {
            lock (m_sync)
            {
                m_items.AddLast(item);
            }
        }

        internal void Detach(Receiver receiver)
        {
            lock (m_sync)
            {
                m_receivers.Remove(receiver);
            }
        }

        /// <summary>Takes messages of the port; <see cref="TryTake"/> returns false to leave a message to others.</summary>
        internal abstract class Receiver : IReceiver
        {
            protected Receiver(MessagePort<T> port)
            {
                Port = port;
            }

            protected MessagePort<T> Port { get; private set; }

            public abstract bool TryTake(T item, Causality causality);

            public void Detach()
            {
                Port.Detach(this);
            }
        }

        /// <summary>Runs a handler on a queue for every message (concurrently, or inside an exclusive group).</summary>
        internal sealed class HandlerReceiver : Receiver
        {
            private readonly Action<T> m_handler;
            private readonly MessageQueue m_queue;
            private readonly ExclusiveGroup m_group;
            private readonly bool m_teardown;

            public HandlerReceiver(MessagePort<T> port, Action<T> handler, MessageQueue queue, ExclusiveGroup group, bool teardown)
                : base(port)
            {
                m_handler = handler;
                m_queue = queue;
                m_group = group;
                m_teardown = teardown;
            }

            public override bool TryTake(T item, Causality causality)
            {
                if (m_group == null)
                {
                    m_queue.Enqueue(() => m_handler(item), causality);
                    return true;
                }
                if (m_group.IsTornDown)
                {
                    return false;
                }
                if (m_teardown)
                {
                    m_group.Schedule(() =>
                    {
                        m_group.TearDown();
                        m_handler(item);
                    }, causality);
                }
                else
                {
                    m_group.Schedule(() => m_handler(item), causality);
                }
                return true;
            }
        }

        /// <summary>Runs a handler for the first message only, then leaves the port.</summary>
        internal sealed class OnceReceiver : Receiver
        {
            private readonly Action<T> m_handler;
            private readonly MessageQueue m_queue;
            private int m_taken;

            public OnceReceiver(MessagePort<T> port, Action<T> handler, MessageQueue queue)
                : base(port)
            {
                m_handler = handler;
                m_queue = queue;
            }

            public override bool TryTake(T item, Causality causality)
            {
                if (System.Threading.Interlocked.Exchange(ref m_taken, 1) != 0)
                {
                    return false;
                }
                Detach();
                m_queue.Enqueue(() => m_handler(item), causality);
                return true;
            }
        }
    }
}
