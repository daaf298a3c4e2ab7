/*
 * Hosts every video sub-workflow and hands it the configuration. Construction collects, by
 * reflection, the concrete classes in this assembly that implement IVideoSubWorkflow, and
 * Initialize instantiates them. Initialize then registers for three configuration types and passes
 * each sub-workflow the SDK master and the current values. Activate then wires the change ports,
 * and each change is forwarded to sub-workflows implementing the matching IConfigChangedHandler.
 * Initialize must precede Activate, because Activate walks the sub-workflow array that Initialize
 * builds. Stop disposes the sub-workflows and the connection, and Initialize can rebuild them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Lantedor.Diagnostics.Logging;
using Lantedor.Mobile.Common.Ccr;
using Lantedor.Mobile.Common.Configuration;
using Lantedor.Mobile.Common.Messages;
using Lantedor.Mobile.Interop.SecurityCenter;

namespace Lantedor.Mobile.Interop.Video
{
    /// <summary>
    /// The video workflow instanciates sub-workflows and delegates responsibilities
    /// to them.
    /// </summary>
    /// <remarks>
    /// This is the workflow used by the web server, no need to dispose the
    /// associated SdkMaster since it's a per process global.
    /// </remarks>
    public sealed class VideoWorkflow : WorkflowBase
    {
        /// <summary>
        /// Name handed to the base class for its logger.
        /// </summary>
        const string LoggerName = "VideoWorkflow";

        #region Constructors

        /// <summary>
        /// Passing null makes the other constructor create a VideoSecurityCenterWorkflow as the
        /// connection.
        /// </summary>
        public VideoWorkflow() : this(null)
        {
        }
        #endregion

        /// <summary>
        /// Takes an injected connection; a null falls back to a new VideoSecurityCenterWorkflow.
        /// </summary>
        internal VideoWorkflow(ISecurityCenterDirectoryConnection connection)
            : base(LoggerName)
        {
            this.m_sdkConnection = connection ?? new VideoSecurityCenterWorkflow();
            // GetTypes runs once here, but the Where filter is deferred and is re-evaluated on
            // each enumeration of SubWorkflowTypes. Interfaces and abstract classes are excluded
            // so that Activator.CreateInstance can build each result.
            this.SubWorkflowTypes = typeof(VideoWorkflow).Assembly.GetTypes().Where(assemblyType => typeof(IVideoSubWorkflow).IsAssignableFrom(assemblyType) 
                && assemblyType.IsClass && !assemblyType.IsAbstract);
        }

        #region Fields

        /// <summary>
        /// Owned by this workflow: Stop disposes it and clears it to null.
        /// </summary>
        private ISecurityCenterDirectoryConnection m_sdkConnection;
        /// <summary>
        /// Last values received; each change handler compares against them to decide whether to
        /// forward.
        /// </summary>
        private HttpStreamingConfiguration m_httpStreamingConfiguration;
        private IVideoSubWorkflow[] m_subWorkflows;
        private SecurityCenterConfiguration m_securityCenterConfiguration;
        private SecurityCenterOptions m_securityCenterOptions;

        #region Ccr Ports

        /// <summary>
        /// Registered with the configuration manager in Initialize; messages are handled on the
        /// queue from Activate onward.
        /// </summary>
        private readonly MessagePort<HttpStreamingConfiguration> m_httpStreamingConfigurationChangedPort = new MessagePort<HttpStreamingConfiguration>();
        private readonly MessagePort<SecurityCenterConfiguration> m_securityCenterConfigChangedPort = new MessagePort<SecurityCenterConfiguration>();
        private readonly MessagePort<SecurityCenterOptions> m_securityCenterOptionsChangedPort = new MessagePort<SecurityCenterOptions>();
        #endregion
        #endregion

        #region Properties
        /// <summary>
        /// Holds a lazy query; its internal setter lets the set of sub-workflow types be replaced
        /// before Initialize.
        /// </summary>
        internal IEnumerable<Type> SubWorkflowTypes { get; set; }

        /// <summary>
        /// Instance to pass back unittest the configuration. This cannot be a messagequeue or a port since the unittest
        /// is single threaded. 
        /// </summary>
        internal MessagePort<Object> UnitTestNotificationPort { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Forwards only when the new value differs from the stored one, but always stores it and
        /// posts it to the notification port. Requires Initialize to have stored a non-null value,
        /// because Equals is called on it.
        /// </summary>
        private void OnHttpStreamingConfigurationChanged(HttpStreamingConfiguration newConfig)
        {
            if(!this.m_httpStreamingConfiguration.Equals(newConfig))
            {
                foreach(var subWorkflow in this.m_subWorkflows)
                {
                    var changedHandler = subWorkflow as IConfigChangedHandler<HttpStreamingConfiguration>;
                    if(changedHandler != null)
                    {
                        changedHandler.OnConfigurationChanged(newConfig);
                    }
                }
            }

            this.m_httpStreamingConfiguration = newConfig;

            if (this.UnitTestNotificationPort != null)
            {
                this.UnitTestNotificationPort.Post(newConfig);
            }
        }

        /// <summary>
        /// Unlike the other two handlers, this one first passes the new value to the SDK
        /// connection, then to the sub-workflows.
        /// </summary>
        private void OnSecurityCenterConfigurationChanged(SecurityCenterConfiguration newConfig)
        {
            if (!this.m_securityCenterConfiguration.Equals(newConfig))
            {
                this.m_sdkConnection.OnConfigurationChanged(newConfig);
                foreach (var subWorkflow in this.m_subWorkflows)
                {
                    var changedHandler = subWorkflow as IConfigChangedHandler<SecurityCenterConfiguration>;
                    if (changedHandler != null)
                    {
                        changedHandler.OnConfigurationChanged(newConfig);
                    }
                }
            }

            this.m_securityCenterConfiguration = newConfig;

            if (this.UnitTestNotificationPort != null)
            {
                this.UnitTestNotificationPort.Post(newConfig);
            }
        }

        /// <summary>
        /// Same compare, forward, store and notify sequence as the streaming-configuration handler.
        /// </summary>
        private void OnSecurityCenterOptionsChanged(SecurityCenterOptions newConfig)
        {
            if (!this.m_securityCenterOptions.Equals(newConfig))
            {
                foreach (var subWorkflow in this.m_subWorkflows)
                {
                    var changedHandler = subWorkflow as IConfigChangedHandler<SecurityCenterOptions>;
                    if (changedHandler != null)
                    {
                        changedHandler.OnConfigurationChanged(newConfig);
                    }
                }
            }

            this.m_securityCenterOptions = newConfig;

            if (this.UnitTestNotificationPort != null)
            {
                this.UnitTestNotificationPort.Post(newConfig);
            }
        }

        /// <summary>
        /// Clean up the static resources held by the mediaplayer
        /// </summary>
        public static void Cleanup()
        {
            // Failures are logged as warnings and not rethrown, so cleanup never throws to its
            // caller.
            try
            {
                Lantedor.Sdk.Media.MediaPlayer.CleanUpStaticResources();
            }
            catch (Exception ex)
            {
                GlobalLogManager.GetClassLogger(typeof(VideoWorkflow)).TraceWarning(ex, "Exception from media play clean up static resources");
            }
        }
        #endregion

        #region WorkflowBase Members

        /// <summary>
        /// Initiate the activate and the subscription of the connection manager port the security center.  
        /// </summary>
        public override void Activate(IPortManager ports)
        {
            // Activation order is the connection, then each sub-workflow, then the three change
            // handlers; m_subWorkflows must already be built by Initialize.
            this.m_sdkConnection.Activate(ports);

            foreach (IVideoSubWorkflow workflow in this.m_subWorkflows)
            {
                workflow.Activate(ports);
            }

            MessageDispatcher.ActivateExclusiveHandlers(ports.Queue,
                MessageHandler.Set(this.m_securityCenterConfigChangedPort, OnSecurityCenterConfigurationChanged));

            MessageDispatcher.ActivateExclusiveHandlers(ports.Queue,
                MessageHandler.Set(this.m_securityCenterOptionsChangedPort, OnSecurityCenterOptionsChanged));

            MessageDispatcher.ActivateExclusiveHandlers(ports.Queue,
                MessageHandler.Set(this.m_httpStreamingConfigurationChangedPort, OnHttpStreamingConfigurationChanged));
        }

        /// <summary>
        /// Initiate connection manager
        /// </summary>
        public override void Initialize(IConfigurationManager config, IPortManager ports)
        {
            // GetAndRegister returns the current value and registers the port, which later
            // receives each changed value.
            this.m_securityCenterConfiguration = config.GetAndRegister<SecurityCenterConfiguration>(this.m_securityCenterConfigChangedPort);
            this.m_securityCenterOptions = config.GetAndRegister<SecurityCenterOptions>(this.m_securityCenterOptionsChangedPort);
            this.m_httpStreamingConfiguration = config.GetAndRegister<HttpStreamingConfiguration>(this.m_httpStreamingConfigurationChangedPort);

            // Recreates the connection if a previous Stop cleared it, so the workflow can be
            // initialized again.
            this.m_sdkConnection = this.m_sdkConnection ?? new VideoSecurityCenterWorkflow();
            // Must run before the sub-workflows are initialized, since they receive this
            // connection's SdkMaster.
            this.m_sdkConnection.Initialize(this.m_securityCenterConfiguration, ports);

            int index = 0;
            // Count() and the foreach each enumerate the same type array, so the array size
            // matches the number of types created. CreateInstance needs a parameterless
            // constructor on each type.
            this.m_subWorkflows = new IVideoSubWorkflow[this.SubWorkflowTypes.Count()];
            foreach (Type type in this.SubWorkflowTypes)
            {
                this.m_subWorkflows[index++] = (IVideoSubWorkflow)Activator.CreateInstance(type);
            }

            {
                // Read once and not registered, so later server-farm changes are not forwarded.
                var serverFarmConfiguration = config.GetConfiguration<ServerFarmConfiguration>();
                foreach (IVideoSubWorkflow workflow in this.m_subWorkflows)
                {
                    workflow.Initialize(this.m_sdkConnection.SdkMaster, ports, config.InstallationDirectory,
                        serverFarmConfiguration);
                }

                // The initial options and streaming configuration are pushed through the same
                // handler interfaces used for later changes. The SecurityCenterConfiguration value
                // is not pushed this way at start-up.
                foreach (IVideoSubWorkflow subWorkflow in this.m_subWorkflows)
                {
                    var changedHandler = subWorkflow as IConfigChangedHandler<SecurityCenterOptions>;
                    if (changedHandler != null)
                    {
                        changedHandler.OnConfigurationChanged(this.m_securityCenterOptions);
                    }
                }

                foreach (IVideoSubWorkflow subWorkflow in this.m_subWorkflows)
                {
                    var changedHandler = subWorkflow as IConfigChangedHandler<HttpStreamingConfiguration>;
                    if (changedHandler != null)
                    {
                        changedHandler.OnConfigurationChanged(this.m_httpStreamingConfiguration);
                    }
                }
            }
            
        }

        /// <summary>
        /// Start the connection manager 
        /// </summary>
        public override void Start()
        {
        }

        /// <summary>
        /// Stop the connection manager 
        /// </summary>
        public override void Stop()
        {
            // Only sub-workflows that implement IDisposable are disposed; the array is then
            // cleared, so Initialize must run again before Activate.
            foreach (IVideoSubWorkflow workflow in this.m_subWorkflows)
            {
                var disposable = workflow as IDisposable;
                if (disposable != null)
                {
                    disposable.Dispose();
                }
            }

            this.m_subWorkflows = null;

            // The null check lets Stop run a second time; Initialize creates a new connection.
            if (this.m_sdkConnection != null)
            {
                // dispose sdmaster
                this.m_sdkConnection.Dispose();
                this.m_sdkConnection = null;
            }

            // message queue must not be disposed since the service may be reactivated
            base.Dispose();
        }
        #endregion
    }
}
