using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Web;
using System.Web.Hosting;
using AspAssemblyLoader;
using Lantedor.Mobile.Net;
using Lantedor.Mobile.Common.Configuration;
using Lantedor.Mobile.Common.Ccr;
using Lantedor.Mobile.Common;
using Lantedor.Mobile.Net.Web;


namespace Lantedor.Mobile.AspNetHost
{
    /// <summary>
    /// Represents AspNet server settings
    /// </summary>
    public class AspNetHostSettings
    {
        /// <summary>
        /// Gets or sets the virtual folder config.
        /// </summary>
        public VirtualFolderConfiguration VirtualFolderConfig { get; set; }

        /// <summary>
        /// Gets or sets the install path.
        /// </summary>
        public string InstallPath { get; set; }

        /// <summary>
        /// Gets or sets the server instance id.
        /// </summary>
        public string ServerInstanceId { get; set; }
    }

    /// <summary>
    /// Base class for <see cref="AspNetServerWebClientHost"/>
    /// </summary>
    public abstract class AspNetServerBaseHost : MarshalByRefObject, IAspNetServerHost, IAspNetPaths
    {
        #region Construction / Destruction

        /// <summary>
        /// Initializes a new instance of the <see cref="AspNetServerBaseHost"/> class.
        /// </summary>
        protected AspNetServerBaseHost()
        {
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Gets Server instance id.
        /// </summary>
        public string ServerInstanceId
        {
            get; set;
        }
    
        /// <summary>
        /// Creates the AspNetServerWebClientHost object
        /// </summary>
        /// <typeparam name="TAspNetServer">Type of server created</typeparam>
        /// <typeparam name="TStub">Stub type</typeparam>
        /// <param name="hostSettings">The settings of the AspNetServer.</param>
        /// <returns>The aspnet server host</returns>
        /// <exception cref="ArgumentNullException">If <paramref name="hostSettings"/> is null</exception>
        /// <exception cref="ArgumentException">If <paramref name="hostSettings.VirtualFolderConfig"/> is null</exception>
        /// <exception cref="ArgumentException">If <paramref name="hostSettings.VirtualFolderConfig.PhysicalPath"/> is null</exception>
        /// <exception cref="ArgumentException">If <paramref name="hostSettings.VirtualFolderConfig.BaseUri"/> is null</exception>
        /// <exception cref="ArgumentException">If <paramref name="hostSettings.InstallPath"/> is null</exception> 
        public static TAspNetServer CreateHost<TAspNetServer, TStub>(AspNetHostSettings hostSettings) where TAspNetServer : AspNetServerBaseHost where TStub : Stub
        {
            if (hostSettings == null)
            {
                throw new ArgumentNullException("hostSettings");
            }

            if (hostSettings.VirtualFolderConfig == null)
            {
                throw new ArgumentException("VirtuaFolderConfig is not valid");
            }
            
            if (string.IsNullOrEmpty(hostSettings.VirtualFolderConfig.PhysicalPath))
            {
                throw new ArgumentException("PhysicalPath is not valid");
            }
            
            if (string.IsNullOrEmpty(hostSettings.VirtualFolderConfig.BaseUri))
            {
                throw new ArgumentException("VirtualPath is not valid");
            }
           
            if (string.IsNullOrEmpty(hostSettings.InstallPath))
            {
                throw new ArgumentException("InstallPath  is not valid");
            }

            // Normalize in configuration
            var config = VirtualFolder.NormalizeConfiguration(hostSettings.VirtualFolderConfig, hostSettings.InstallPath);
            GlobalManager.Logger.TraceInformation("Creating Asp.net host");

            // Copy log configuration file to ASP.NET
            CopyLogConfigurationFile(config.PhysicalPath, hostSettings.InstallPath);

            // Copy web client manager specific files
            if (typeof(TAspNetServer) == typeof(AspNetServerWebClientHost))
            {
                // Copy the Mobile Server configuration file
                CopyMobileServerGConfigFile(config.PhysicalPath, hostSettings.InstallPath);

                // Copy console.xap file to WebClientManager physical path
                CopyFile("console.xap", config.PhysicalPath, hostSettings.InstallPath);
            }

            // The trailing slash is removed for the ASP.NET virtual path, e.g. "/app/" becomes
            // "/app". A BaseUri of "/" gives "", the application root.
            string procBaseUri = config.BaseUri.Substring(0, config.BaseUri.Length - 1);
            
            // CreateApplicationHost creates the stub in a separate ASP.NET AppDomain. The objects
            // returned from it are proxies across that domain boundary.
            s_stubLoader =
                (Stub) ApplicationHost.CreateApplicationHost(typeof(TStub), procBaseUri, config.PhysicalPath);

            // The stub is started before Create, with the install path as the argument.
            s_stubLoader.Start(hostSettings.InstallPath);

            // The host is created inside the ASP.NET domain, so the properties set below are
            // assigned through remoting.
            TAspNetServer result = (TAspNetServer) (s_stubLoader.Create(typeof (TAspNetServer)));
            result.NormalizedConfiguration = config;
            result.VirtualPath = procBaseUri;
            result.AssemblyResolutionPath = hostSettings.InstallPath;
            result.ServerInstanceId = hostSettings.ServerInstanceId;
            return result;
        }

        /// <summary>
        /// Copy a file to ASP.NET folder.
        /// </summary>
        /// <param name="fileName">The file name.</param>
        /// <param name="normalizedPhysicalPath">The ASP.NET physical path.</param>
        /// <param name="installPath">The install path.</param>
        private static void CopyFile(string fileName, string normalizedPhysicalPath, string installPath)
        {
            try
            {
                // Copy failures are only logged, so host creation continues without the file.
                string sourceFilePath = Path.Combine(installPath, fileName);
                string destinationFilePath = Path.Combine(normalizedPhysicalPath, fileName);

                if (File.Exists(sourceFilePath))
                {
                    File.Copy(sourceFilePath, destinationFilePath, true);
                    // Attributes are reset so a read-only source does not leave a read-only copy
                    // that would block the next overwrite.
                    File.SetAttributes(destinationFilePath, FileAttributes.Normal);
                }
            }
            catch (Exception ex)
            {
                GlobalManager.Logger.TraceWarning(ex, "Cannot copy {0} in ASP.NET folder", fileName);
            }
        }

        /// <summary>
        /// Copies the log configuration file to ASP.NET
        /// </summary>
        /// <param name="normalizedPhysicalPath">The ASP.NET physical path.</param>
        /// <param name="installPath">The install path.</param>
        private static void CopyLogConfigurationFile(string normalizedPhysicalPath, string installPath)
        {
            CopyFile("LogTargets.gconfig", normalizedPhysicalPath, installPath);
        }

        /// <summary>
        /// The root of the install path is tried first, then the "ConfigurationFiles" subfolder. If
        /// neither exists, CopyFile silently copies nothing.
        /// </summary>
        private static void CopyMobileServerGConfigFile(string normalizedPhysicalPath, string installPath)
        {
            string sourceFilePath = Path.Combine(installPath, "Lantedor.Mobile.Server.exe.gconfig");

            if (!File.Exists(sourceFilePath))
            {
                installPath = Path.Combine(installPath, "ConfigurationFiles");
            }

            CopyFile("Lantedor.Mobile.Server.exe.gconfig", normalizedPhysicalPath, installPath);
        }

        /// <summary>
        /// Initializes lifetime service to return null.
        /// </summary>
        /// <returns>Returns null</returns>
        public override object InitializeLifetimeService()
        {
            // A null lease keeps this remoted host alive for the life of the domain instead of
            // being collected after the default lease expires.
            return null; // live forever
        }

        /// <summary>
        /// Determines whether [is virtual path app path] [the specified path].
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns>
        /// 	<c>true</c> if [is virtual path app path] [the specified path]; otherwise, <c>false</c>.
        /// </returns>
        public bool IsVirtualPathAppPath(string path)
        {
            if (path == null)
            {
                return false;
            }

            // VirtualPath has no trailing slash and NormalizedVirtualPath has one, so both forms
            // count as the app path. The normalized one is compared case-sensitively against the
            // lowered input.
            path = CultureInfo.InvariantCulture.TextInfo.ToLower(path);
            return path == CultureInfo.InvariantCulture.TextInfo.ToLower(VirtualPath) || path == NormalizedVirtualPath;
        }

        /// <summary>
        /// Determines whether [is virtual path in app] [the specified path].
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns>
        /// 	Returns true if the path in the application bellow.
        /// </returns>
        public bool IsVirtualPathInApp(string path)
        {
            if (path == null)
            {
                return false;
            }

            path = CultureInfo.InvariantCulture.TextInfo.ToLower(path);
            // Because NormalizedVirtualPath ends in "/", a sibling such as "/app2" does not count
            // as inside "/app/".
            if (path.StartsWith(NormalizedVirtualPath, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            if (path == CultureInfo.InvariantCulture.TextInfo.ToLower(VirtualPath))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Process an AspNet request.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <exception cref="ArgumentNullException">If <paramref name="request"/> is null</exception>
        public void Process(AspNetWebRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException("request");
            }

            var worker = new AspNetWorker(request, this);
            // The request runs through HttpRuntime in this (ASP.NET) domain; the worker ties it
            // back to this host.
            HttpRuntime.ProcessRequest(worker);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Releases the stub.
        /// </summary>
        protected internal static void ReleaseStub()
        {
            // The stub is dropped only after the app domain unload has been requested in Stop.
            s_stubLoader = null;
        }

        #endregion

        #region Private members
        private static Stub s_stubLoader = null;
        #endregion

        #region Attachable Properties

        /// <summary>
        /// Gets Assembly resolution path.
        /// </summary>
        public string AssemblyResolutionPath
        {
            get;
            private set;
        }

        /// <summary>
        /// The normalized physical path of the ASP.NET application
        /// </summary>
        public string NormalizedPhysicalPath
        {
            get { return NormalizedConfiguration.PhysicalPath; }
        }

        /// <summary>
        /// The normalized virtual path of the ASP.NET application
        /// </summary>
        /// <remarks>
        /// No resources started outside this path will be visible to the ASP.NET application
        /// </remarks>
        public string NormalizedVirtualPath
        {
            get { return NormalizedConfiguration.BaseUri; }
        }

        /// <summary>
        /// The virtual path of the ASP.NET application
        /// </summary>
        public string VirtualPath
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the hosts's configuration.
        /// </summary>
        internal VirtualFolderConfiguration NormalizedConfiguration { get; private set; }
        #endregion

        /// <summary>
        /// Gets the stub loader instance.
        /// </summary>
        public static Stub StubLoader
        {
            get { return s_stubLoader; }
        }
    }

    /// <summary>
    /// Encapsulates WebClientManager object in ASPNET 
    /// </summary>
    public class AspNetServerWebClientHost : AspNetServerBaseHost
    {
        #region Construction / Destruction

        /// <summary>
        /// Initializes a new instance of the <see cref="AspNetServerWebClientHost"/> class.
        /// </summary>
        public AspNetServerWebClientHost()
        {
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Starts the HTTP server.
        /// </summary>
        /// <param name="portManager">The port manager.</param>
        /// <param name="remoteConfigurationManager">The remote configuration manager.</param>
        public void Start(IPortManager portManager, IConfigurationManager remoteConfigurationManager)
        {
            if (portManager == null)
            {
                throw new ArgumentNullException("portManager");
            }

            if (remoteConfigurationManager == null)
            {
                throw new ArgumentNullException("remoteConfigurationManager");
            }

            // Initialize the request router
            m_requestRouter = new RequestRouter(remoteConfigurationManager.GetConfiguration<ServerFarmConfiguration>().InstanceId);

            m_portManager = portManager;
            m_remoteConfigurationManager = remoteConfigurationManager;
            Start();
        }

        #endregion

        #region Action methods

        private void Start()
        {
            // Set the context    
            AppDomain.CurrentDomain.SetData(AspAssemblyLoader.AppDomainVariables.CcrPortManager, m_portManager);
            AppDomain.CurrentDomain.SetData(AspAssemblyLoader.AppDomainVariables.RemoteConfigurationManager, m_remoteConfigurationManager);
            AppDomain.CurrentDomain.SetData(AspAssemblyLoader.AppDomainVariables.DefaultInstallDirName, AssemblyResolutionPath);

            // Create the virtual web server
            m_virtualFolder = new AspNetHandlerVirtualFolder(NormalizedConfiguration, AssemblyResolutionPath, this);
            m_virtualFolder.Start();

            //Start the listener if needed
            if (NormalizedConfiguration.ListeningPort)
            {
                StartHttpListener(VirtualFolder.BuildServerUrl(NormalizedConfiguration));
            }
            else
            {
                m_portManager.Get<UpdateHealthMonitor>().Post(new UpdateHealthMonitor(
                    new HealthData(HealthDataId.ManagerHttpListener, HealthState.Ok)));
            }
        }

        /// <summary>
        /// Stops the server.
        /// </summary>
        public void Stop()
        {
            GlobalManager.Logger.TraceInformation("Stopping ASP.Net App");

            // Stop the listener
            StopHttpListener();

            // Release CCR port Manager 
            AppDomain.CurrentDomain.SetData(AppDomainVariables.DefaultAspNetTaskManagerName, null);
            m_portManager = null;
            m_remoteConfigurationManager = null;
            // Unload the ASP.NET application
            HttpRuntime.UnloadAppDomain();

            GlobalManager.Logger.TraceInformation("ASP.Net App stopped");
            ReleaseStub();
        }

        /// <summary>
        /// Called when on configuration changed.
        /// </summary>
        /// <param name="newConfig">The new config.</param>
        public void OnConfigurationChanged(VirtualFolderConfiguration newConfig)
        {
            // Verify if the configuration changed
            if (newConfig.Port != NormalizedConfiguration.Port ||
                newConfig.UseSsl != NormalizedConfiguration.UseSsl ||
                newConfig.ListeningPort != NormalizedConfiguration.ListeningPort)
            {
                // Restart the listener
                bool wasListening = NormalizedConfiguration.ListeningPort;

                NormalizedConfiguration.Port = newConfig.Port;
                NormalizedConfiguration.UseSsl = newConfig.UseSsl;
                NormalizedConfiguration.ListeningPort = newConfig.ListeningPort;

                // A running listener is fully replaced, because its prefix cannot be changed in
                // place here.
                if (wasListening && newConfig.ListeningPort)
                {
                    StopHttpListener();
                    StartHttpListener(VirtualFolder.BuildServerUrl(NormalizedConfiguration));
                }
                else if (!wasListening && newConfig.ListeningPort)
                {
                    StartHttpListener(VirtualFolder.BuildServerUrl(NormalizedConfiguration));
                }
                else if (wasListening && !newConfig.ListeningPort)
                {
                    StopHttpListener();
                }
            }
        }

        #endregion

        #region HttpListener methods

        /// <summary>
        /// Starts the HTTP listener.
        /// </summary>
        /// <param name="url">The URL.</param>
        private void StartHttpListener(string url)
        {
            try
            {
                m_httpListener = new HttpListener();
                // Start is called before the prefix is added. A failing Add throws after the
                // listener is already running, and the catch then disposes it.
                m_httpListener.Start();
                m_httpListener.Prefixes.Add(url);
                m_httpListener.BeginGetContext(OnNewConnection, m_httpListener);
                m_portManager.Get<UpdateHealthMonitor>().Post(new UpdateHealthMonitor(
                    new HealthData(HealthDataId.ManagerHttpListener, HealthState.Ok)));

                GlobalManager.Logger.TraceInformation("ASP.Net Web Client Listening on {0}", url);
            }
            catch (HttpListenerException ex)
            {
                GlobalManager.Logger.TraceWarning("Http Listener Exception " + ex);
                m_portManager.Get<UpdateHealthMonitor>().Post(new UpdateHealthMonitor(
                    new HealthData(HealthDataId.ManagerHttpListener, HealthState.Failed, ex.GetErrorMessage() )));
                // On any failure, health is reported as Failed and the half-started listener is
                // released, so m_httpListener is null again.
                StopHttpListener();
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Listening Exception " + ex);
                m_portManager.Get<UpdateHealthMonitor>().Post(new UpdateHealthMonitor(
                    new HealthData(HealthDataId.ManagerHttpListener, HealthState.Failed, new LanguageResourceInfo(228, ex.Message))));
                StopHttpListener();
            }
        }

        /// <summary>
        /// Stops the HTTP listener.
        /// </summary>
        private void StopHttpListener()
        {
            if (m_httpListener != null)
            {
                GlobalManager.Logger.TraceDebug("Stop Http Listener");
                ((IDisposable)m_httpListener).Dispose();
                m_httpListener = null;
            }
        }

        #endregion

        #region IHttpContext methods

        /// <summary>
        /// Called when a new connection arrives
        /// </summary>
        /// <param name="asyncResult">The async result.</param>
        private void OnNewConnection(IAsyncResult asyncResult)
        {
            HttpListener lHttpListener = (HttpListener)asyncResult.AsyncState;

            // Discard the connection if not listening
            if (lHttpListener.IsListening == false)
            {
                return;
            }

            HttpListenerContext context = null;
            try
            {
                // Wait for the next connection
                lHttpListener.BeginGetContext(OnNewConnection, lHttpListener);
                context = lHttpListener.EndGetContext(asyncResult);
                
                // The router gets the first chance; the folder handles the request only when the
                // router returns false.
                if (m_requestRouter.HandleRequest(m_portManager, context, NormalizedConfiguration.UseSsl, NormalizedConfiguration.Port) == false)
                {               
                    // Handle the request
                    m_virtualFolder.HandleRequest(context, m_portManager);
                }
            }
            catch (HttpListenerException ex)
            {
                GlobalManager.Logger.TraceWarning(ex, "HttpListenerException while receiving HTTP connection.");
            }
            catch(Exception ex)
            {
                GlobalManager.Logger.TraceError(ex, "Exception while receiving HTTP connection.");
                // If EndGetContext itself threw, context is still null here.
                if (context != null)
                {
                    context.SendHttpError(HttpStatusCode.InternalServerError);
                }
            }
        }

        #endregion

        #region Private members

        private HttpListener m_httpListener;
        private AspNetHandlerVirtualFolder m_virtualFolder;
        private IPortManager m_portManager;
        private IConfigurationManager m_remoteConfigurationManager;
        private RequestRouter m_requestRouter;

        #endregion
    }
}
