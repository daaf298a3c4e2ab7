using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Lantedor.Diagnostics.Logging;
using Lantedor.Mobile.Common.Ccr;
using Lantedor.Mobile.Common.Configuration;
using Lantedor.Mobile.Net;
using Lantedor.Mobile.Net.RestApi;
using Lantedor.Mobile.Net.SDL;
using Lantedor.Mobile.Net.Web;

namespace Lantedor.Mobile.Server
{
    /// <summary>
    /// The mobile server: the message queues, the ports, the configuration, and every workflow, initialized, then
    /// activated, then started.
    /// </summary>
    public sealed class ServerHost : IDisposable
    {
        private readonly ILogger m_logger = GlobalLogManager.GetClassLogger(typeof(ServerHost));
        private readonly List<WorkflowBase> m_workflows = new List<WorkflowBase>();
        private MessageQueue m_queue;
        private MessageQueue m_timeConsumingQueue;

        /// <param name="configurationFile">The server's configuration file; its folder is the installation folder.</param>
        public ServerHost(string configurationFile)
        {
            // Resolved against the current directory first, so the installation folder handed to
            // the configuration manager is an absolute path even when only a bare file name is
            // given.
            string fullPath = Path.GetFullPath(configurationFile);
            Configuration = new XmlConfigurationManager(fullPath, Path.GetDirectoryName(fullPath));
        }

        public XmlConfigurationManager Configuration { get; private set; }

        public IPortManager Ports { get; private set; }

        public SecurityCenterWorkflow SecurityCenter { get; private set; }

        public DeviceManagerWorkflow DeviceManager { get; private set; }

        public SessionStoreWorkflow Sessions { get; private set; }

        public void Start()
        {
            m_queue = new MessageQueue("Main");
            m_timeConsumingQueue = new MessageQueue("TimeConsuming");
            // A handler's exception is logged here. An exception object that is not an Exception
            // is logged with a null exception.
            m_queue.UnhandledException += (sender, e) => m_logger.TraceError(e.ExceptionObject as Exception, "Unhandled exception in a handler");
            // Every workflow shares the main queue through Ports. LicenseWorkflow and
            // ApplePushMessageWorkflow put their handlers on the time-consuming queue instead,
            // because they block.
            Ports = new PortManager(m_queue) { TimeConsumingQueue = m_timeConsumingQueue };

            var serverConfiguration = Configuration.GetConfiguration<MobileServerConfiguration>();
            SecurityCenter = new SecurityCenterWorkflow();
            DeviceManager = new DeviceManagerWorkflow();
            Sessions = new SessionStoreWorkflow();
            var androidPush = new AndroidPushMessageWorkflow();
            // An absent or empty setting leaves the workflow's own address unchanged.
            if (!string.IsNullOrEmpty(serverConfiguration.AndroidPushAddress))
            {
                androidPush.GCMServerAddress = serverConfiguration.AndroidPushAddress;
            }

            // The order matters twice. Start runs in this order, and Stop runs in reverse, so
            // HealthMonitorWorkflow starts first and stops last.
            m_workflows.AddRange(new WorkflowBase[]
            {
                new HealthMonitorWorkflow(),
                Sessions,
                SecurityCenter,
                DeviceManager,
                new LoadBalancerWorkflow(),
                new LicenseWorkflow(),
                new VideoSupportWorkflow(),
                new ApplePushMessageWorkflow(),
                new SdlWorkflow(),
                new SslWorkflow(),
                androidPush,
                new FeedbackConnectionWorkflow(),
                new Lantedor.Mobile.Interop.Video.VideoWorkflow(),
                new Lantedor.Mobile.Interop.Video.HttpStreaming.HttpStreamingServer(),
                new RestApiWorkflow(),
                new WebServer()
            });

            // Every workflow adds its ports in Initialize, and Activate fetches other workflows'
            // ports with ports.Get. So all Initialize calls must finish before any Activate. For
            // example, SessionStore gets the licence port that LicenseWorkflow, later in the list,
            // adds.
            foreach (WorkflowBase workflow in m_workflows)
            {
                workflow.Initialize(Configuration, Ports);
            }
            foreach (WorkflowBase workflow in m_workflows)
            {
                workflow.Activate(Ports);
            }
            foreach (WorkflowBase workflow in m_workflows)
            {
                m_logger.TraceInformation("Starting {0}", workflow.GetType().Name);
                workflow.Start();
            }
            m_logger.TraceInformation("Mobile server started");
        }

        public void Stop()
        {
            // One workflow's failure to stop is logged and does not keep the others from stopping.
            foreach (WorkflowBase workflow in Enumerable.Reverse(m_workflows))
            {
                try
                {
                    workflow.Stop();
                }
                catch (Exception ex)
                {
                    m_logger.TraceWarning(ex, "Error stopping {0}", workflow.GetType().Name);
                }
            }
            // Cleared so that a second Stop, such as Dispose after Stop, stops nothing twice.
            m_workflows.Clear();
            // Both queues are created together in Start, so m_queue stands for both. The check
            // keeps Stop before Start, or a repeated Stop, from disposing them again.
            if (m_queue != null)
            {
                m_queue.Dispose();
                m_timeConsumingQueue.Dispose();
                m_queue = null;
            }
        }

        public void Dispose()
        {
            Stop();
        }
    }
}
