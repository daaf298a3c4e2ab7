/*
 * Hosts the web admin side of the server inside an ASP.NET application domain. Start(manager)
 * builds two message queues, a port manager bound to them and a remote configuration manager. The
 * private Start then publishes these in the domain data, starts the virtual folder and opens an
 * HttpListener on the URL built from the normalized configuration. OnNewConnection hands each
 * accepted request to the virtual folder together with the port manager. ChangeUrl adds the new
 * prefix at once and removes the old one with a one-shot timer, and Stop tears everything down and
 * unloads the domain.
 */
using Lantedor.Mobile.Common;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Lantedor.Mobile.Net.Web;
using Lantedor.Mobile.Net;
using Lantedor.Mobile.Common.Ccr;
using Lantedor.Mobile.Common.Configuration;

namespace Lantedor.Mobile.AspNetHost
{
    /// <summary>
    /// Represents the host of the Asp.Net environment for the webadmin part of hte host http server
    /// </summary>
    public class AspNetServerWebAdminHost : AspNetServerBaseHost, IAspNetServerConfiguration
    {
        /// <summary>
        /// Shortcut file looked up in the installation directory; UpdateWebAdminUrlLink rewrites it
        /// when it is there but never creates it.
        /// </summary>
        private const string WebAdminUrlLinkFileName = "GSC Mobile Admin Tool.url";
        private HttpListener m_httpListener;
        private ICrossAppDomainTaskManager m_crossAppDomainTaskManager;
        private AspNetHandlerVirtualFolder m_virtualFolder;
        /// <summary>
        /// Both queues are created in the public Start and disposed in Stop; the port manager is
        /// built on the main queue and gets the second one as its TimeConsumingQueue.
        /// </summary>
        private MessageQueue m_mainQueue;
        private MessageQueue m_timeConsumingQueue;
        private IPortManager m_portManager;
        private IRemoteConfigurationManager m_remoteConfigurationManager;
        #region Public Methods

        /// <summary>
        /// Gets the instance of the singleton.
        /// </summary>
        public static IAspNetServerConfiguration Instance { get; private set; }

        /// <summary>
        /// Starts the specified cross app domain task manager.
        /// </summary>
        /// <param name="crossAppDomainTaskManager">The cross app domain task manager.</param>
        /// <exception cref="System.ArgumentNullException">crossAppDomainTaskManager</exception>
        public void Start(ICrossAppDomainTaskManager crossAppDomainTaskManager)
        {
            if (crossAppDomainTaskManager == null)
            {
                throw new ArgumentNullException("crossAppDomainTaskManager");
            }
            m_crossAppDomainTaskManager = crossAppDomainTaskManager;

            // The order matters: the queues must exist before the port manager that takes the main
            // queue in its constructor, and the port manager before the remote configuration
            // manager that is built on it.
            m_mainQueue = new MessageQueue("AspMain");
            m_timeConsumingQueue = new MessageQueue("AspTimeConsuming");

            m_portManager = new PortManager(m_mainQueue)
            {
                TimeConsumingQueue = m_timeConsumingQueue,
                Process = ProcessContext.Host,
            };

            m_remoteConfigurationManager = new RemoteConfigurationManager(m_portManager, m_crossAppDomainTaskManager, AssemblyResolutionPath);

            // The private overload relies on all four fields set above, since it publishes them in
            // the domain data and hands the port manager to each request.
            Start();
        }

        #endregion
        /// <summary>
        /// Starts this host object
        /// </summary>
        private void Start()
        {
            // Each object is stored in the current AppDomain under the loader's variable names, so
            // it can be read back with GetData anywhere in this domain.
            Thread.GetDomain().SetData(AspAssemblyLoader.AppDomainVariables.CcrPortManager, m_portManager);
            Thread.GetDomain().SetData(AspAssemblyLoader.AppDomainVariables.RemoteConfigurationManager, m_remoteConfigurationManager);
            Thread.GetDomain().SetData(AspAssemblyLoader.AppDomainVariables.DefaultAspNetTaskManagerName, m_crossAppDomainTaskManager);
            Thread.GetDomain().SetData(AspAssemblyLoader.AppDomainVariables.DefaultInstallDirName, AssemblyResolutionPath);

            m_virtualFolder = new AspNetHandlerVirtualFolder(NormalizedConfiguration, AssemblyResolutionPath, this);

            // The virtual folder is started before the listener exists, so no request can reach it
            // before it is ready.
            m_virtualFolder.Start();

            string listeningUrl = VirtualFolder.BuildServerUrl(NormalizedConfiguration);

            m_httpListener = new HttpListener();
            m_httpListener.Start();
            // The prefix is added after Start; HttpListener accepts prefix changes while
            // listening, which ChangeUrl also relies on.
            m_httpListener.Prefixes.Add(listeningUrl);

            //
            // Set up callback for new requests
            //
            m_httpListener.BeginGetContext(OnNewConnection, m_httpListener);

            UpdateWebAdminUrlLink(listeningUrl);

            // Instance is set only after the listener is running, so it stays unset if any earlier
            // step throws.
            Instance = this;

            GlobalManager.Logger.TraceInformation("ASP.Net App started on {0}", listeningUrl);
        }


        private void UpdateWebAdminUrlLink(string listeningUrl)
        {
            string fullFileName = Path.Combine(m_remoteConfigurationManager.InstallationDirectory, WebAdminUrlLinkFileName);
            // Only update the file if it already exists.
            if (File.Exists(fullFileName))
            {
                try
                {
                    StringBuilder sb = new StringBuilder();
                    sb.AppendLine("[InternetShortcut]");
                    // If using + (meaning all interfaces, add the loop back url (IE doesn't work with the + sign.
                    string replacedListeningUrl = listeningUrl.Replace("/+", "/localhost");
                    string url = String.Format(CultureInfo.InvariantCulture, "URL={0}main", replacedListeningUrl);
                    sb.AppendLine(url);
                    File.WriteAllBytes(fullFileName, Encoding.UTF8.GetBytes(sb.ToString()));
                }
                catch (Exception ex)
                {
                    // Failures are only logged, so a locked or read-only shortcut does not stop
                    // the host from starting or changing URL.
                    GlobalManager.Logger.TraceInformation("Error while saving the url link file. {0}", ex);
                }
            }
        }

        private void OnUnhandledExceptionConcurrencyContext(object sender, UnhandledExceptionEventArgs e)
        {
            UnhandledException("OnUnhandledException [CCR Context]", sender, e);
        }

        /// <summary>
        /// Logs the exception when the payload is one, otherwise only the context text, and then
        /// calls DebuggerHelper.Break.
        /// </summary>
        private void UnhandledException(string context, object sender, UnhandledExceptionEventArgs e)
        {
            Exception exception = e.ExceptionObject as Exception;
            if (exception != null)
            {
                GlobalManager.Logger.TraceError(exception, context);
            }
            else
            {
                GlobalManager.Logger.TraceError(context);
            }

            DebuggerHelper.Break();
        }

        public void Stop()
        {
            GlobalManager.Logger.TraceInformation("Stopping ASP.Net App");

            // Closing under the m_timers lock keeps a pending OnRemoveListenerPrefix from touching
            // the listener while it is closed and set to null.
            lock (m_timers)
            {
                if (m_httpListener != null)
                {
                    m_httpListener.Close();
                    m_httpListener = null;
                }
            }

            // Clears the domain entry published in Start, so later GetData calls for the task
            // manager see null.
            Thread.GetDomain().SetData(AspAssemblyLoader.AppDomainVariables.DefaultAspNetTaskManagerName, null);
            m_crossAppDomainTaskManager = null;

            GlobalManager.Logger.TraceInformation("Dispose CCR Queue Main");
            if (m_mainQueue != null)
            {
                // The same handler is detached from both queues before each is disposed.
                m_mainQueue.UnhandledException -= OnUnhandledExceptionConcurrencyContext;
                m_mainQueue.Dispose();
                m_mainQueue = null;
            }

            GlobalManager.Logger.TraceInformation("Dispose CCR Queue time consuming");
            if (m_timeConsumingQueue != null)
            {
                m_timeConsumingQueue.UnhandledException -= OnUnhandledExceptionConcurrencyContext;
                m_timeConsumingQueue.Dispose();
                m_timeConsumingQueue = null;
            }

            m_portManager = null;
            m_remoteConfigurationManager = null;
            System.Web.HttpRuntime.UnloadAppDomain();
            GlobalManager.Logger.TraceInformation("ASP.Net App stopped");

            ReleaseStub();
        }

        public void OnConfigurationChanged(VirtualFolderConfiguration newConfig)
        {
            m_virtualFolder.UpdateConfiguration(newConfig);
        }
   
        private void OnRemoveListenerPrefix(object state)
        {
            lock (m_timers)
            {
                // Every ChangeUrl timer has the same 2000 ms delay, so the one firing is taken to
                // be the oldest entry at index 0, which is disposed and dropped here.
                m_timers[0].Dispose();
                m_timers.RemoveAt(0);
                string url = (string)state;

                // The listener may already be gone if Stop ran before the timer fired.
                if (m_httpListener != null)
                {
                    m_httpListener.Prefixes.Remove(url);
                }
            }
        }

        private void OnNewConnection(IAsyncResult asyncResult)
        {
            HttpListener listener = (HttpListener)asyncResult.AsyncState;
            // A callback that arrives after the listener stopped returns without ending the wait
            // or posting a new one, which ends the accept loop.
            if (!listener.IsListening)
            {
                return;
            }

            HttpListenerContext context = null;

            try
            {
                // The next accept is posted before this request is ended and handled, so new
                // requests can be accepted while HandleRequest runs.
                listener.BeginGetContext(OnNewConnection, listener);

                context = listener.EndGetContext(asyncResult);
                m_virtualFolder.HandleRequest(context, m_portManager);
            }
            catch (HttpListenerException e)
            {
                // Listener errors are logged as warnings and no response is sent; any other
                // failure is logged as an error and answered with a 500.
                GlobalManager.Logger.TraceWarning(e, "HttpListenerException while receiving HTTP connection.");
            }
            catch (Exception e)
            {
                GlobalManager.Logger.TraceError(e, "Exception while receiving HTTP connection.");
                HttpListenerContextHelper.SendHttpError(context, HttpStatusCode.InternalServerError);
            }
        }

        public void ChangeUrl(VirtualFolderConfiguration newConfig)
        {
            string oldPrefix = null;
            // Keeps the last prefix in the collection; with the single prefix added by Start, that
            // is the current URL.
            foreach (string prefix in m_httpListener.Prefixes)
            {
                oldPrefix = prefix;
            }

            string newPrefix = VirtualFolder.BuildServerUrl(newConfig);

            m_httpListener.Prefixes.Add(newPrefix);
            UpdateWebAdminUrlLink(newPrefix);

            lock (m_timers)
            {
                // One-shot timer: the old prefix is removed after 2000 ms, so both URLs are served
                // during that time, and the Infinite period stops it from repeating.
                m_timers.Add(new Timer(OnRemoveListenerPrefix, oldPrefix, 2000, System.Threading.Timeout.Infinite));
            }
        }

        /// <summary>
        /// Pending prefix-removal timers; the list is also the lock that keeps Stop and
        /// OnRemoveListenerPrefix from using the listener at the same time.
        /// </summary>
        private readonly List<Timer> m_timers = new List<Timer>();
    }
}
