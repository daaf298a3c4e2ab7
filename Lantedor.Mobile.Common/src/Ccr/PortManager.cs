using System;
using System.Collections.Generic;
using Lantedor.Mobile.Common.Configuration;

namespace Lantedor.Mobile.Common.Ccr
{
    /// <summary>Where the port manager runs: the service process, or a host domain (ASP.NET) inside it.</summary>
    public enum ProcessContext
    {
        Service,
        Host
    }

    /// <summary>The ports of the process, one per message type, and the queues their handlers run on.</summary>
    public interface IPortManager
    {
        MessageQueue Queue { get; }

        MessageQueue TimeConsumingQueue { get; set; }

        MessageQueue StreamingQueue { get; set; }

        ProcessContext Process { get; set; }

        /// <summary>Registers the port that receives the messages of type <typeparamref name="T"/>.</summary>
        void Add<T>(MessagePort<T> port);

        /// <summary>The port of the messages of type <typeparamref name="T"/> (created when nobody registered one).</summary>
        MessagePort<T> Get<T>();

        bool TryGet<T>(out MessagePort<T> port);

        /// <summary>The registered port of the messages of type <typeparamref name="T"/>, or null.</summary>
        MessagePort<T> TryGet<T>();
    }

    public class PortManager : MarshalByRefObject, IPortManager
    {
        private readonly Dictionary<Type, object> m_ports = new Dictionary<Type, object>();
        private MessageQueue m_timeConsumingQueue;
        private MessageQueue m_streamingQueue;

        public PortManager(MessageQueue queue)
        {
            if (queue == null)
            {
                throw new ArgumentNullException("queue");
            }
            Queue = queue;
            Process = ProcessContext.Service;
        }

        public MessageQueue Queue { get; private set; }

        public MessageQueue TimeConsumingQueue
        {
            get { return m_timeConsumingQueue ?? Queue; }
            set { m_timeConsumingQueue = value; }
        }

        public MessageQueue StreamingQueue
        {
            get { return m_streamingQueue ?? Queue; }
            set { m_streamingQueue = value; }
        }

        public ProcessContext Process { get; set; }

        public void Add<T>(MessagePort<T> port)
        {
            if (port == null)
            {
                throw new ArgumentNullException("port");
            }
            lock (m_ports)
            {
                object existing;
                if (m_ports.TryGetValue(typeof(T), out existing) && existing != port)
                {
                    throw new InvalidOperationException("A port is already registered for " + typeof(T).FullName);
                }
                m_ports[typeof(T)] = port;
            }
        }

        public MessagePort<T> Get<T>()
        {
            lock (m_ports)
            {
                object port;
                if (!m_ports.TryGetValue(typeof(T), out port))
                {
                    port = new MessagePort<T>();
                    m_ports.Add(typeof(T), port);
                }
                return (MessagePort<T>)port;
            }
        }

        public bool TryGet<T>(out MessagePort<T> port)
        {
            lock (m_ports)
            {
                object found;
                bool exists = m_ports.TryGetValue(typeof(T), out found);
                port = (MessagePort<T>)found;
                return exists;
            }
        }

        public MessagePort<T> TryGet<T>()
        {
            MessagePort<T> port;
            return TryGet(out port) ? port : null;
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }
    }

    /// <summary>A part of the server: configured, then wired to ports, then started and stopped.</summary>
    public abstract class WorkflowBase : IDisposable
    {
        protected WorkflowBase(string loggerName)
        {
            Logger = Lantedor.Diagnostics.Logging.GlobalLogManager.GetClassLogger(GetType());
            LoggerName = loggerName;
        }

        public string LoggerName { get; private set; }

        protected Lantedor.Diagnostics.Logging.ILogger Logger { get; private set; }

        protected bool Disposed { get; private set; }

        /// <summary>Reads the configuration and registers the ports this workflow receives on.</summary>
        public abstract void Initialize(IConfigurationManager config, IPortManager ports);

        /// <summary>Gets the ports this workflow posts to and activates its handlers.</summary>
        public abstract void Activate(IPortManager ports);

        public abstract void Start();

        public abstract void Stop();

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            Disposed = true;
        }
    }

    /// <summary>A piece of a workflow, given the workflow's configuration.</summary>
    public interface ISubWorkflow<TConfiguration>
    {
        void Initialize(TConfiguration config, IPortManager ports);

        void Activate(IPortManager ports);
    }

    /// <summary>Told when a configuration section changes.</summary>
    public interface IConfigChangedHandler<TConfiguration>
    {
        void OnConfigurationChanged(TConfiguration newConfig);
    }
}
