using System;
using System.Reflection;
using Lantedor.Mobile.Common.Configuration;

namespace Lantedor.Mobile.Common.Ccr
{
    /// <summary>
    /// Carries requests from another application domain (the ASP.NET pages) to the server's ports. The request is
    /// copied across (it must be serializable), posted to the server's port of its type, and the answered copy is
    /// returned.
    /// </summary>
    public interface ICrossAppDomainTaskManager
    {
        /// <summary>Posts <paramref name="message"/> (an <see cref="ActionMessage{TResult,TError}"/>) in the server's domain, waits for its answer, and returns the answered message.</summary>
        object Execute(object message);

        /// <summary>Posts a notification in the server's domain.</summary>
        void Post(object message);
    }

    public sealed class CrossAppDomainTaskManager : MarshalByRefObject, ICrossAppDomainTaskManager, IDisposable
    {
        private readonly IPortManager m_ports;
        private readonly MessagePort<Exception> m_causalityPort = new MessagePort<Exception>();
        private bool m_disposed;

        public CrossAppDomainTaskManager(IPortManager ports)
        {
            if (ports == null)
            {
                throw new ArgumentNullException("ports");
            }
            m_ports = ports;
        }

        /// <summary>Logs the errors of the handlers run for requests of the other domain.</summary>
        public void ActivateCausalityPort()
        {
            MessageDispatcher.ActivateHandler(m_ports.Queue, m_causalityPort,
                ex => Lantedor.Diagnostics.Logging.GlobalLogManager.GetClassLogger(typeof(CrossAppDomainTaskManager)).TraceError(ex, "Error in a request of the ASP.NET domain"));
        }

        public object Execute(object message)
        {
            Post(message);
            message.GetType().GetMethod("WaitForAnswer", BindingFlags.Public | BindingFlags.Instance).Invoke(message, null);
            return message;
        }

        public void Post(object message)
        {
            if (m_disposed)
            {
                throw new ObjectDisposedException(GetType().Name);
            }
            if (message == null)
            {
                throw new ArgumentNullException("message");
            }
            using (new CausalityScope<object>(message.GetType().Name, m_causalityPort, message))
            {
                typeof(CrossAppDomainTaskManager).GetMethod("PostTyped", BindingFlags.NonPublic | BindingFlags.Instance)
                    .MakeGenericMethod(message.GetType()).Invoke(this, new[] { message });
            }
        }

        private void PostTyped<T>(T message)
        {
            m_ports.Get<T>().Post(message);
        }

        public void Dispose()
        {
            m_disposed = true;
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }
    }

    /// <summary>
    /// The server's configuration as seen from the ASP.NET domain: each section is read from the server's domain
    /// through the task manager.
    /// </summary>
    public class RemoteConfigurationManager : IRemoteConfigurationManager
    {
        private readonly IPortManager m_ports;
        private readonly ICrossAppDomainTaskManager m_taskManager;

        public RemoteConfigurationManager(IPortManager ports, ICrossAppDomainTaskManager taskManager, string installationDirectory)
        {
            m_ports = ports;
            m_taskManager = taskManager;
            InstallationDirectory = installationDirectory;
        }

        public string InstallationDirectory { get; private set; }

        public T GetConfiguration<T>() where T : class, new()
        {
            var answered = (GetConfigurationCommand)m_taskManager.Execute(new GetConfigurationCommand(typeof(T).AssemblyQualifiedName));
            return answered.Result as T ?? new T();
        }

        /// <summary>Changes are not followed across domains: the section as it is now.</summary>
        public T GetAndRegister<T>(MessagePort<T> changedPort) where T : class, new()
        {
            return GetConfiguration<T>();
        }
    }

    /// <summary>Asks the server's domain for a configuration section, by type name.</summary>
    [Serializable]
    public sealed class GetConfigurationCommand : CommandMessage<object>
    {
        public GetConfigurationCommand(string typeName)
        {
            TypeName = typeName;
        }

        public string TypeName { get; private set; }
    }
}
