/*
 * Serves two optional over-the-air download folders, one for BlackBerry and one for Android, each
 * behind its own HttpListener, and hosts the ASP.NET web admin pages. It also answers monitor
 * logon, server state and session list requests that arrive as messages. The lifecycle order
 * matters: Initialize stores the configuration manager and registers the incoming ports, Activate
 * resolves the outgoing ports and binds the handlers, Start builds the folders, listeners and host
 * using what the first two stored, and Stop disposes everything. Both listeners share one accept
 * callback, which picks a folder by comparing the listener instance with the two listener fields.
 * Configuration changes compare old and new folder URLs to decide whether a listener is restarted,
 * started or stopped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.IO;
using System.Diagnostics;
using Lantedor.Mobile.Common.Security;
using Lantedor.Mobile.Common;
using Lantedor.Mobile.Common.Ccr;
using Lantedor.Mobile.Common.Configuration;
using Lantedor.Mobile.Common.Messages;
using Lantedor.Mobile.AspNetHost;
using Lantedor.Mobile.Net.SDL;
using Lantedor.Mobile.Common.AspNetMonitor;
using Lantedor.Mobile.Common.AspNetMonitor.CcrMessages;

namespace Lantedor.Mobile.Net.Web
{
    /// <summary>
    /// Class handling incoming web requests
    /// </summary>
    public class WebServer : WorkflowBase
    {
        /// <summary>
        /// Base logger name; the internal constructor appends a tag, so tag "Test" gives
        /// "WebServerTest".
        /// </summary>
        private const string LoggerName = "WebServer";

        /// <summary>
        /// Null whenever the BlackBerry OTA port is not being listened on; OnNewConnection routes
        /// requests by reference equality with this field.
        /// </summary>
        private HttpListener m_httpListenerBlackberry;
        /// <summary>
        /// Null whenever the Android OTA port is not being listened on; routing in OnNewConnection
        /// compares against this field.
        /// </summary>
        private HttpListener m_httpListenerAndroid;
        /// <summary>
        /// Created and started in Start, given new URLs by UpdateBlackberryVirtualFolder, and
        /// stopped in Dispose.
        /// </summary>
        private BlackberryVirtualFolder m_blackBerryFolder;
        private AndroidVirtualFolder m_androidFolder;
        /// <summary>
        /// Incoming ports for monitor logon, server state and REST API session requests; registered
        /// in Initialize and bound to handlers in Activate.
        /// </summary>
        private readonly WebServerPortSet m_webServerPortSet = new WebServerPortSet();
        /// <summary>
        /// Receives configuration updates once Initialize has registered it; OnConfigurationChanged
        /// handles them after Activate.
        /// </summary>
        private readonly MessagePort<WebServerConfiguration> m_webServerConfigurationPort = new MessagePort<WebServerConfiguration>();
        /// <summary>
        /// Reads total CPU usage across all processors; sampled in OnGetServerState.
        /// </summary>
        private PerformanceCounter m_cpuPerformance;
        private IConfigurationManager m_configManager;
        /// <summary>
        /// Created in Start and handed to the ASP.NET host; disposed only after the host is
        /// stopped.
        /// </summary>
        private CrossAppDomainTaskManager m_crossAppDomainTaskManager;
        private AspNetServerWebAdminHost m_aspNetHost;
        private IPortManager m_portManager;
        /// <summary>
        /// Outgoing request ports, resolved in Activate; Start and the handlers need Activate to
        /// have run first.
        /// </summary>
        private MessagePort<GetAllMobileSessionsAction> m_getAllSessionsPort;
        private MessagePort<GetMobileSessionsSummaryAction> m_getSessionsSummaryPort;
        private MessagePort<UpdateHealthMonitor> m_updateHealthMonitorPort;
        private MessagePort<InvalidCredentialNotification> m_invalidCredentialPort;
        /// <summary>
        /// Current configuration; OnConfigurationChanged compares against it before replacing it.
        /// </summary>
        private WebServerConfiguration m_configuration;
        
        /// <summary>
        /// Set to 10 * 1000 = 10000 by the constructor setup.
        /// </summary>
        internal int ConfigUpdateTimeout { get;set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public WebServer()
            : base(LoggerName)
        {
            // Runs the setup shared by both constructors.
            Initialize();
        }

        /// <summary>
        /// Lets a caller give this instance its own logger name by adding a suffix.
        /// </summary>
        internal WebServer(string loggerTag)
            : base(LoggerName + loggerTag)
        {
            Initialize();
        }

        /// <summary>
        /// Constructor-only setup, not to be confused with the workflow Initialize overload that
        /// takes configuration and ports.
        /// </summary>
        private void Initialize()
        {
            // The first NextValue on a fresh counter returns 0, so the first server state reported
            // can show 0% CPU.
            m_cpuPerformance = new PerformanceCounter { CategoryName = "Processor", CounterName = "% Processor Time", InstanceName = "_Total" };
            ConfigUpdateTimeout = 10 * 1000;
        }

        /// <summary>
        /// Destructor
        /// </summary>
        [DebuggerNonUserCode]
        ~WebServer()
        {
            // Passing false skips the managed cleanup below, so listeners, folders and host are
            // only released through an explicit Dispose or Stop.
            Dispose(false);
        }

        /// <summary>
        /// Dispose
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // The guard makes a second Dispose a no-op for this class's resources.
            if (Disposed == false)
            {
                if (disposing)
                {
                    // Stop HTTP listening
                    StopBlackberryHttpListener();
                    // Listeners are closed before the folders they hand requests to are stopped.
                    StopAndroidHttpListener();

                    // Unload folders will stop monitoring threads
                    if (m_blackBerryFolder != null)
                    {
                        m_blackBerryFolder.Stop();
                        m_blackBerryFolder = null;
                    }
                    if (m_androidFolder != null)
                    {
                        m_androidFolder.Stop();
                        m_androidFolder = null;
                    }

                    // Stop ASP.NET hosting
                    if (m_aspNetHost != null)
                    {
                        // The host is stopped before the task manager it was started with is
                        // disposed.
                        m_aspNetHost.Stop();
                        m_aspNetHost = null;
                    }
                    if (m_crossAppDomainTaskManager != null)
                    {
                        m_crossAppDomainTaskManager.Dispose();
                        m_crossAppDomainTaskManager = null;
                    }

                    // Dispose resources
                    if (m_cpuPerformance != null)
                    {
                        m_cpuPerformance.Dispose();
                        m_cpuPerformance = null;
                    }
                    // Dropping the port manager leaves any later handler call without a queue.
                    m_portManager = null;
                }
            }
            // The base class is disposed every time, even when this class's part already was.
            base.Dispose(disposing);
        }

        /// <summary>                
        /// Initializes the workflow 
        /// </summary>
        public override void Initialize(IConfigurationManager config, IPortManager ports)
        {
            // Any use of the configuration manager in Start depends on this argument being
            // non-null.
            if (config == null)
            {
                throw new ArgumentNullException("config");
            }
            // Reads the current configuration and registers the port that later updates are posted
            // to.
            m_configuration = config.GetAndRegister<WebServerConfiguration>(m_webServerConfigurationPort);
            m_configManager = config;
            m_webServerPortSet.Register(ports);


        }
        /// <summary>
        /// Activates the workflow.
        /// </summary>
        /// <param name="ports"></param>
        public override void Activate(IPortManager ports)
        {
            // Outgoing ports are resolved here, so Start must not run before Activate.
            m_getAllSessionsPort = ports.Get<GetAllMobileSessionsAction>();
            m_getSessionsSummaryPort = ports.Get<GetMobileSessionsSummaryAction>();
            m_updateHealthMonitorPort = ports.Get<UpdateHealthMonitor>();
            m_invalidCredentialPort = ports.Get<InvalidCredentialNotification>();

            m_portManager = ports;

            // Handlers are bound to the same queue that the timers and replies below use;
            // configuration updates are only handled once this has run.
            MessageDispatcher.ActivateExclusiveHandlers(
                m_portManager.Queue,
                MessageHandler.Set<MonitorLogonAction>(m_webServerPortSet.MonitorLogOn, OnMonitorLogon),
                MessageHandler.Set<GetServerStateAction>(m_webServerPortSet.GetServerState, OnGetServerState),
                MessageHandler.Set<GetRestApiSessionsCommand>(m_webServerPortSet.GetRestApiSessions, OnGetRestApiSessions),
                MessageHandler.Set<WebServerConfiguration>(m_webServerConfigurationPort, OnConfigurationChanged));
        }


        /// <summary>
        /// Starts the workflow
        /// </summary>
        public override void Start()
        {
            // Start after Stop or Dispose throws rather than rebuilding listeners on a disposed
            // instance.
            if (Disposed)
            {
                throw new ObjectDisposedException(GetType().Name);
            }

            // Load installation path
            var installationPath = m_configManager.InstallationDirectory;
            // Both folders are rooted at the installation directory.
            var workspacePath = m_configManager.InstallationDirectory;

            // Start folder monitoring
            m_blackBerryFolder = new BlackberryVirtualFolder(m_configuration.VirtualFolders.BlackberryOta, installationPath);
            m_blackBerryFolder.Start();
            m_androidFolder = new AndroidVirtualFolder(m_configuration.VirtualFolders.AndroidOta, workspacePath);
            m_androidFolder.Start();
           

            // Start HTTP listening
            if (m_configuration.VirtualFolders.BlackberryOta.ListeningPort)
            {
                // Port listening
                StartBlackberryHttpListener(m_configuration.VirtualFolders.BlackberryOta);
            }
            else
            {
                // Not listening
                m_updateHealthMonitorPort.Post(new UpdateHealthMonitor(new HealthData(HealthDataId.BlackberryListener, HealthState.Valid)));
            }

            // A listener turned off in configuration is reported Valid, so only a failed start
            // shows as Broken.
            if (m_configuration.VirtualFolders.AndroidOta.ListeningPort)
            {
                // Port listening
                StartAndroidHttpListener(m_configuration.VirtualFolders.AndroidOta);
            }
            else
            {
                // Not listening
                m_updateHealthMonitorPort.Post(new UpdateHealthMonitor(new HealthData(HealthDataId.AndroidListener, HealthState.Valid)));
            }
        

            //Setup Asp.Net Monitoring
            m_crossAppDomainTaskManager = new CrossAppDomainTaskManager(m_portManager);
            // The causality port must be active before the ASP.NET host is started with this
            // manager.
            m_crossAppDomainTaskManager.ActivateCausalityPort();


            // The server farm instance id is passed to the host as its server instance id.
            var serverFarmConfiguration = m_configManager.GetConfiguration<ServerFarmConfiguration>();
            var webAdminHostSettings = new AspNetHostSettings
            {
                InstallPath = m_configManager.InstallationDirectory,
                VirtualFolderConfig = m_configuration.VirtualFolders.Monitor,
                ServerInstanceId = serverFarmConfiguration.InstanceId
            };
            // The web admin pages always come from .\WebPages\WebAdmin relative to the working
            // directory, whatever physical path was configured.
            webAdminHostSettings.VirtualFolderConfig.PhysicalPath = Path.Combine(".", "WebPages", "WebAdmin");
            m_aspNetHost = AspNetServerBaseHost.CreateHost<AspNetServerWebAdminHost, AspAssemblyLoader.WebAdminStub>(webAdminHostSettings);
            // The host receives the task manager so ASP.NET monitoring can reach this workflow's
            // ports.
            m_aspNetHost.Start(m_crossAppDomainTaskManager);

           
        }

        /// <summary>
        /// Stops the workflow
        /// </summary>
        public override void Stop()
        {
            if (Disposed)
            {
                throw new ObjectDisposedException(GetType().Name);
            }
            // Stop disposes, so the workflow cannot be restarted and a second Stop throws
            // ObjectDisposedException.
            Dispose();
        }

        /// <summary>
        /// Opens the BlackBerry listener on the URL built from the configuration and starts
        /// accepting. Only HttpListenerException is caught: it marks the listener Broken with its
        /// message and clears the field, so later Stop calls are no-ops; any other exception
        /// reaches the caller.
        /// </summary>
        private void StartBlackberryHttpListener(VirtualFolderConfiguration config)
        {
            try
            {
                m_httpListenerBlackberry = new HttpListener();
                m_httpListenerBlackberry.Start();
                m_httpListenerBlackberry.AuthenticationSchemeSelectorDelegate += OnAuthenticationScheme;
                // HTTP listening
                var serverUrl = VirtualFolder.BuildServerUrl(config);
                m_httpListenerBlackberry.Prefixes.Add(serverUrl);
                // The listener itself is the async state, letting OnNewConnection tell which
                // listener completed.
                m_httpListenerBlackberry.BeginGetContext(OnNewConnection, m_httpListenerBlackberry);

                m_updateHealthMonitorPort.Post(new UpdateHealthMonitor(new HealthData(HealthDataId.BlackberryListener, HealthState.Valid)));

                Logger.TraceInformation("BB OTA Listening on {0}", serverUrl);
            }
            catch (HttpListenerException e)
            {
                // The error text from the exception is attached to the Broken health state.
                m_updateHealthMonitorPort.Post(new UpdateHealthMonitor(new HealthData(HealthDataId.BlackberryListener, HealthState.Broken, HttpListenerExceptionHelper.GetErrorMessage(e))));

                StopBlackberryHttpListener();

            }
        }
        /// <summary>
        /// Same steps as StartBlackberryHttpListener, reporting AndroidListener health instead.
        /// </summary>
        private void StartAndroidHttpListener(VirtualFolderConfiguration config)
        {
            try
            {
                m_httpListenerAndroid = new HttpListener();
                m_httpListenerAndroid.Start();
                m_httpListenerAndroid.AuthenticationSchemeSelectorDelegate += OnAuthenticationScheme;
                // HTTP listening
                var serverUrl = VirtualFolder.BuildServerUrl(config);
                m_httpListenerAndroid.Prefixes.Add(serverUrl);
                m_httpListenerAndroid.BeginGetContext(OnNewConnection, m_httpListenerAndroid);

                m_updateHealthMonitorPort.Post(new UpdateHealthMonitor(new HealthData(HealthDataId.AndroidListener, HealthState.Valid)));

                Logger.TraceInformation("Android OTA Listening on {0}", serverUrl);
            }
            catch (HttpListenerException e)
            {
                m_updateHealthMonitorPort.Post(new UpdateHealthMonitor(new HealthData(HealthDataId.AndroidListener, HealthState.Broken, HttpListenerExceptionHelper.GetErrorMessage(e))));

                StopAndroidHttpListener();

            }
        }

        /// <summary>
        /// Detaches the scheme selector, disposes the listener and clears the field, so a later
        /// call does nothing and no routing check matches the old listener.
        /// </summary>
        private void StopBlackberryHttpListener()
        {
            if (m_httpListenerBlackberry != null)
            {
                m_httpListenerBlackberry.AuthenticationSchemeSelectorDelegate -= OnAuthenticationScheme;
                ((IDisposable)m_httpListenerBlackberry).Dispose();
                m_httpListenerBlackberry = null;
            }
        }
        /// <summary>
        /// Same steps as StopBlackberryHttpListener for the Android listener.
        /// </summary>
        private void StopAndroidHttpListener()
        {
            if (m_httpListenerAndroid != null)
            {
                m_httpListenerAndroid.AuthenticationSchemeSelectorDelegate -= OnAuthenticationScheme;
                ((IDisposable)m_httpListenerAndroid).Dispose();
                m_httpListenerAndroid = null;
            }
        }

        /// <summary>
        /// Returning Anonymous means HttpListener asks no credentials itself on either listener.
        /// </summary>
        private static AuthenticationSchemes OnAuthenticationScheme(HttpListenerRequest request)
        {
            // Always delegate authentication to the asp.net host
            return AuthenticationSchemes.Anonymous;
        }

        /// <summary>
        /// Accept callback shared by both listeners. It re-arms the next accept before finishing
        /// this one, routes the request by comparing the listener with the two fields, and answers
        /// 500 when the listener matches neither or processing throws.
        /// </summary>
        internal void OnNewConnection(IAsyncResult asyncResult)
        {
            // Get delegate parameters
            var httpConnection = (HttpListener)asyncResult.AsyncState;

            // Stop here if not listening anymore
            if (httpConnection.IsListening == false)
            {
                // A disposed listener completes its pending accept with IsListening false;
                // returning here avoids calling EndGetContext on it.
                return;
            }

            // Stays null if EndGetContext throws, so the catch only answers when a request was
            // actually received.
            HttpListenerContext httpContext = null;

            try
            {
                // Accept new connections BEFORE processing to avoid missing connections if 2 or more arrive while processing first
                httpConnection.BeginGetContext(OnNewConnection, httpConnection); // Accept the next connection

                // Complete processing started by BeginGetContext
                httpContext = httpConnection.EndGetContext(asyncResult); // End the async operation

                // Reference comparison: after a restart the field holds the new listener, while
                // the old one is already closed and stopped by the check above.
                if (httpConnection.Equals(m_httpListenerBlackberry))
                {
                    // Handle request with the blackberry virtual folder
                    m_blackBerryFolder.HandleRequest(httpContext, m_portManager);
                }
                else if (httpConnection.Equals(m_httpListenerAndroid))
                {
                    // Handle request with the android virtual folder
                    m_androidFolder.HandleRequest(httpContext, m_portManager);
                }
                else
                {
                    // Server error
                    Logger.TraceError("WebServer unable to handle new connection to {0}.", httpContext.Request.Url != null ? httpContext.Request.Url.GetLeftPart(UriPartial.Path) : null);
                    // No folder owns this listener, so the client gets 500.
                    HttpListenerContextHelper.SendHttpError(httpContext, HttpStatusCode.InternalServerError);
                }
            }
            catch (Exception e)
            {
                Logger.TraceError(e, "Exception while receiving HTTP connection.");
                if (httpContext != null)
                {
                    // Any failure while handing the request to a folder also answers 500, as long
                    // as a context was received.
                    HttpListenerContextHelper.SendHttpError(httpContext, HttpStatusCode.InternalServerError);
                }
            }
        }

        /// <summary>
        /// Flattens a session for the REST API listing; session.User must not be null. A session
        /// without DeviceInfo gets empty strings, not nulls, in all six device fields.
        /// </summary>
        internal static RestApiSession Convert(Session session)
        {
            var restApiSession = new RestApiSession
                {
                    UserName = session.User.Name,
                    Id = session.Id,
                    ExpiresUtc = session.ExpiresUtc,
                    RemoteIP = session.EndpointCallerId
                };
            
            if (session.DeviceInfo == null)
            {
                restApiSession.DeviceType = string.Empty;
                restApiSession.Model = string.Empty;
                restApiSession.OSVersion = string.Empty;
                restApiSession.Token = string.Empty;
                restApiSession.SoftwareVersion = string.Empty;
                restApiSession.DeviceName = string.Empty;
            }
            else
            {
                // The device type enum is sent as its name text.
                restApiSession.DeviceType = session.DeviceInfo.DeviceType.ToString();
                restApiSession.Model = session.DeviceInfo.Model;
                restApiSession.OSVersion = session.DeviceInfo.OSVersion;
                restApiSession.Token = session.DeviceInfo.Token;
                restApiSession.SoftwareVersion = session.DeviceInfo.SoftwareVersion;
                restApiSession.DeviceName = session.DeviceInfo.Name;
            }
            return restApiSession;
        }

        /// <summary>
        /// Checks a web admin logon against the configured admin account: the name ignores case and
        /// the password uses IsEqualTo. Success posts a new session at once; failure posts the
        /// error only after a 2-second timer, and an invalid-credential notice is sent at once for
        /// WebAdmin.
        /// </summary>
        private void OnMonitorLogon(MonitorLogonAction action)
        {
            // An action that has already timed out gets no reply.
            if (action.Timeout)
            {
                return;
            }

            if (string.Compare(m_configuration.AdminAccount.Name, action.UserName, StringComparison.OrdinalIgnoreCase) == 0
                && m_configuration.AdminAccount.Password.IsEqualTo(action.Password))
            {
                // Format "N" gives 32 hex digits with no hyphens as the session id.
                var session = new MonitorSession(action.UserName, Guid.NewGuid().ToString("N"));
                action.PostResult(session);
                return;
            }

            // Post failure - AutoResetPort dedicated for MonitorLogonAction does not keep queued messages for more than 5 seconds so it cannot queue two logon failures
            MessageDispatcher.ActivateActionTimer(m_portManager.Queue, TimeSpan.FromSeconds(2), () => //Add small delay to make brute force more annoying
                action.PostFailure(new MonitorLogonException(new LanguageResourceInfo(25))));

            // This notice is posted before the delayed failure reaches the caller.
            m_invalidCredentialPort.Post(new InvalidCredentialNotification(action.UserName, SdlTarget.WebAdmin, action.Source));
        }

        /// <summary>
        /// Builds the server state in two steps: CPU is read now, and the reply waits for the
        /// session summary request to complete.
        /// </summary>
        private void OnGetServerState(GetServerStateAction action)
        {
            if (action.Timeout)
            {
                return;
            }

  
            var serverState = new ServerState
                {
                    CpuLevel = (int)Math.Round(m_cpuPerformance.NextValue()),
                };

            var request = new GetMobileSessionsSummaryAction();
            m_getSessionsSummaryPort.Post(request);
            // The reply to the caller is posted only when the summary reply arrives, from the port
            // manager queue.
            request.ActivateSingleChoice(
                m_portManager.Queue, 
                result =>
                    {
                        // A missing summary result counts as 0 sessions, not an error.
                        serverState.ApiSessionsCount = (request.Result != null)
                                                           ? request.Result.Count
                                                           : 0;
                        action.PostResult(serverState);
                    });
           

        }

        /// <summary>
        /// Asks for every mobile session and answers the command only when that request completes.
        /// </summary>
        private void OnGetRestApiSessions(GetRestApiSessionsCommand command)
        {
            if (command.Timeout)
            {
                return;
            }

            var request = new GetAllMobileSessionsAction();
            m_getAllSessionsPort.Post(request);

            request.ActivateSingleChoice(
                m_portManager.Queue, 
                success => OnGetAllSessionsCommandSucceeded(request, command));
            
        }


        /// <summary>
        /// Null result gives an empty array, so the caller always receives a RestApiSessions
        /// object.
        /// </summary>
        private static void OnGetAllSessionsCommandSucceeded(GetAllMobileSessionsAction request, GetRestApiSessionsCommand command)
        {
            if (request.Result != null)
            {
                // The projection runs when ToArray is called below.
                var restApiSessions = from dbSession in request.Result
                                      select Convert(dbSession);

                var result = new RestApiSessions(restApiSessions.ToArray());

                command.PostResult(result);
            }
            else
            {
                var restApiSessions = new RestApiSession[0];
                command.PostResult(new RestApiSessions(restApiSessions));
            }
        }

        /// <summary>
        /// Applies a new configuration: each OTA folder is compared with the stored values, the
        /// monitor folder goes to the ASP.NET host, then the stored configuration is replaced.
        /// </summary>
        private void OnConfigurationChanged(WebServerConfiguration newConfig)
        {
            UpdateBlackberryVirtualFolder(newConfig.VirtualFolders.BlackberryOta, m_configuration.VirtualFolders.BlackberryOta);
            UpdateAndroidVirtualFolder(newConfig.VirtualFolders.AndroidOta, m_configuration.VirtualFolders.AndroidOta);
            m_aspNetHost.OnConfigurationChanged(newConfig.VirtualFolders.Monitor);

            // Must follow the updates above, which read the old values from this field.
            m_configuration = newConfig;

            // Test hook: when set, it receives each configuration after it has been applied.
            if (UnitTestNotificationPort != null)
            {
                UnitTestNotificationPort.Post(newConfig);
            }
        }
        /// <summary>
        /// The folder gets the new configuration only when its URL changes. Listener action by old
        /// and new ListeningPort: on and on restarts only if the URL changed; on and off stops; off
        /// and on starts; off and off does nothing.
        /// </summary>
        private void UpdateBlackberryVirtualFolder(VirtualFolderConfiguration newConfig, VirtualFolderConfiguration oldConfig)
        {
            var newUrl = VirtualFolder.BuildServerUrl(newConfig);
            var oldUrl = VirtualFolder.BuildServerUrl(oldConfig);
            var urlModified = false;

            if (string.Compare(oldUrl, newUrl, StringComparison.OrdinalIgnoreCase) != 0)
            {
                m_blackBerryFolder.UpdateConfiguration(newConfig);
                urlModified = true;
            }

            // NOTE: If url is modified, we kill and restart listener; else we don't.
            if (oldConfig.ListeningPort && newConfig.ListeningPort)
            {
                // Stop before start so the old listener is released before the new one is opened.
                if (urlModified)
                {
                    StopBlackberryHttpListener();
                    StartBlackberryHttpListener(newConfig);
                }
                // No change to HTTP listening
            }
            else if (oldConfig.ListeningPort && !newConfig.ListeningPort)
            {
                // Stop listening
                StopBlackberryHttpListener();
            }
            else if (!oldConfig.ListeningPort && newConfig.ListeningPort)
            {
                // Start listening
                StartBlackberryHttpListener(newConfig);
            }
        }

        /// <summary>
        /// Same rules as UpdateBlackberryVirtualFolder, applied to the Android folder and listener.
        /// </summary>
        private void UpdateAndroidVirtualFolder(VirtualFolderConfiguration newConfig, VirtualFolderConfiguration oldConfig)
        {
            var newUrl = VirtualFolder.BuildServerUrl(newConfig);
            var oldUrl = VirtualFolder.BuildServerUrl(oldConfig);
            var urlModified = false;

            if (string.Compare(oldUrl, newUrl, StringComparison.OrdinalIgnoreCase) != 0)
            {
                m_androidFolder.UpdateConfiguration(newConfig);
                urlModified = true;
            }

            // NOTE: If url is modified, we kill and restart listener; else we don't.
            if (oldConfig.ListeningPort && newConfig.ListeningPort)
            {
                if (urlModified)
                {
                    StopAndroidHttpListener();
                    StartAndroidHttpListener(newConfig);
                }
                // No change to HTTP listening
            }
            else if (oldConfig.ListeningPort && !newConfig.ListeningPort)
            {
                // Stop listening
                StopAndroidHttpListener();
            }
            else if (!oldConfig.ListeningPort && newConfig.ListeningPort)
            {
                // Start listening
                StartAndroidHttpListener(newConfig);
            }
        }

        /// <summary>
        /// Null unless a test sets it; OnConfigurationChanged posts each applied configuration
        /// here.
        /// </summary>
        internal MessagePort<object> UnitTestNotificationPort { get; set; }
    }
}
