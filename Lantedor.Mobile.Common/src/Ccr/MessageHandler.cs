using System;

namespace Lantedor.Mobile.Common.Ccr
{
    /// <summary>A handler bound to a port, activated later on a queue by <see cref="MessageDispatcher"/>.</summary>
    public abstract class MessageHandler
    {
        public static MessageHandler Set<T>(MessagePort<T> port, Action<T> handler)
        {
            if (port == null)
            {
                throw new ArgumentNullException("port");
            }
            if (handler == null)
            {
                throw new ArgumentNullException("handler");
            }
            return new PortHandler<T>(port, handler);
        }

        /// <summary>A handler that runs once, for the first message of the port.</summary>
        public static MessageHandler OneCallHandler<T>(MessagePort<T> port, Action<T> handler)
        {
            return new PortHandler<T>(port, handler) { Once = true };
        }

        /// <summary>A handler whose steps run as an iterator: it goes on after each task it yields completes.</summary>
        public static MessageHandler Iterator<T>(MessagePort<T> port, Func<T, System.Collections.Generic.IEnumerator<MessageTask>> handler)
        {
            return Set(port, item => MessageTask.Run(handler(item)));
        }

        internal abstract IReceiver Attach(MessageQueue queue, ExclusiveGroup group, bool teardown);

        private sealed class PortHandler<T> : MessageHandler
        {
            private readonly MessagePort<T> m_port;
            private readonly Action<T> m_handler;

            public PortHandler(MessagePort<T> port, Action<T> handler)
            {
                m_port = port;
                m_handler = handler;
            }

            public bool Once { get; set; }

            internal override IReceiver Attach(MessageQueue queue, ExclusiveGroup group, bool teardown)
            {
                MessagePort<T>.Receiver receiver = Once && group == null
                    ? (MessagePort<T>.Receiver)new MessagePort<T>.OnceReceiver(m_port, m_handler, queue)
                    : new MessagePort<T>.HandlerReceiver(m_port, m_handler, queue, group, teardown || Once);
                m_port.Attach(receiver);
                return receiver;
            }
        }
    }

    /// <summary>Handlers that run one at a time.</summary>
    public class ExclusiveHandlers
    {
        public ExclusiveHandlers(params MessageHandler[] handlers)
        {
            Handlers = handlers ?? new MessageHandler[0];
        }

        public MessageHandler[] Handlers { get; private set; }
    }

    /// <summary>Handlers that run exclusively and remove their whole group once run.</summary>
    public class TeardownHandlers
    {
        public TeardownHandlers(params MessageHandler[] handlers)
        {
            Handlers = handlers ?? new MessageHandler[0];
        }

        public MessageHandler[] Handlers { get; private set; }
    }

    /// <summary>The value posted for "no value".</summary>
    [Serializable]
    public sealed class EmptyValue
    {
        public static readonly EmptyValue SharedInstance = new EmptyValue();
    }

    /// <summary>The result of an action that has nothing to return.</summary>
    [Serializable]
    public sealed class ActionDone
    {
        public static readonly ActionDone Instance = new ActionDone();
    }

    /// <summary>Given to the timeout branch of a choice when no answer came in time.</summary>
    [Serializable]
    public sealed class Timeout
    {
        public Timeout(TimeSpan delay)
        {
            Delay = delay;
        }

        public TimeSpan Delay { get; private set; }
    }
}
