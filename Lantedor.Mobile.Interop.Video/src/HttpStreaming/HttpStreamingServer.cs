/*
 * Accepts TCP connections on the configured port, optionally over TLS, and routes each HTTP
 * request under streaming/ to a handler type marked with HttpStreamingHandlerAttribute. The
 * expected order is Initialize (configuration, certificate, handlers), then Activate (ports,
 * message handlers, cleanup timer), then Start (listener). Each connection is registered in
 * m_pendingConnections, and a new HttpContext is created for each request; when a context closes,
 * its still-registered connection is read again for the next request. A timer drops disposed or
 * idle connections, and configuration messages can change limits, the certificate or the port at
 * run time.
 */
using System;
using System.Linq;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using Lantedor.Mobile.Common;
using Lantedor.Mobile.Common.Ccr;
using Lantedor.Mobile.Common.Configuration;
using Lantedor.Mobile.Common.Messages;
using Lantedor.Mobile.Common.Security;
using Lantedor.Mobile.Net.RestApi;
using Lantedor.Mobile.Net.SDL;

namespace Lantedor.Mobile.Interop.Video.HttpStreaming
{
    /// <summary>
    /// A simple multithreaded HTTP server for streaming media.
    /// </summary>
    public class HttpStreamingServer : WorkflowBase
    {
        #region Constructors
        
        /// <summary>
        /// Handler types are found by scanning the executing assembly here, but instances are only
        /// created later, in Initialize.
        /// </summary>
        public HttpStreamingServer()
            : base(LoggerName)
        {
            Initialize();

            GetTypeHandlersByReflection();
        }

        /// <summary>
        /// Uses the given handler types without scanning; each must still carry
        /// HttpStreamingHandlerAttribute, because GetHandlerUriTemplate indexes the first such
        /// attribute directly.
        /// </summary>
        internal HttpStreamingServer(Type[] typeHandles)
            : base(LoggerName)
        {
            Initialize();
            m_typeHandlers = typeHandles;
        }

        #endregion

        #region Finalizers
        /// <summary>
        /// On the finalizer path, Dispose(false) stops the listener and the timer but leaves
        /// pending connections alone.
        /// </summary>
        ~HttpStreamingServer()
        {
            Dispose(false);
        }

        #endregion

        #region Public const

        public const string DefaultServerName = "LantedorHttpStreamingServer";
        private const string LoggerName = "HttpStreamingServer";
        private const string BasicAuthHeader = "Basic ";

        #endregion

        #region Overridden methods

        /// <summary>
        /// Activates the specified ports
        /// </summary>
        /// <param name="ports">The IPortManager containing the ports and the MessageQueue.</param>
        public override void Activate(IPortManager ports)
        {
            if (ports == null)
            {
                throw new ArgumentNullException("ports");
            }

            // These ports are fetched only here, so sessions, logons, health updates and error
            // notifications cannot be posted before Activate has run.
            m_getSessionInfoByIdPort = ports.Get<GetMobileSessionInfoByIdAction>();
            m_updateHealthMonitorPort = ports.Get<UpdateHealthMonitor>();
            m_getLogOnRestApiPort = ports.Get<LogOnRestApiAction>();
            m_httpErrorNotificationPort = ports.Get<HttpErrorNotification>();

            // setup dispatching of fault messages from any nested dispatchers ..
            MessageDispatcher.ActivateHandler(ports.Queue, m_causalityPort, OnCausality);

            MessageDispatcher.ActivateExclusiveHandlers(ports.Queue,
                MessageHandler.Set(m_configChangedPort, OnConfigurationChanged),
                MessageHandler.Set(m_sslConfigChangedPort, OnSslConfigurationChanged));

            // Runs OnCleanup every 6000 ms, the first time after 6000 ms, so with the 12 s
            // ConnectionTimeout an idle connection is removed somewhere between 12 and about 18 s
            // after its last read.
            m_timer = new Timer(OnCleanup, null, 6000, 6000);

            // m_handlers and m_portManager are filled in Initialize, so this loop activates
            // nothing unless Initialize ran first.
            foreach (IStreamingHandler handler in m_handlers)
            {
                handler.Activate(m_portManager);
            }
        }

        /// <summary>
        /// Initializes this server with its specific ports on the receiver queue.
        /// </summary>
        /// <param name="config">Configuration manager.</param>
        /// <param name="ports">Valid port manager.</param>
        public override void Initialize(IConfigurationManager config, IPortManager ports)
        {
            if (config == null)
            {
                throw new ArgumentNullException("config");
            }

            if (ports == null)
            {
                throw new ArgumentNullException("ports");
            }

            // GetAndRegister also subscribes the change ports, which later deliver updated copies
            // to OnConfigurationChanged and OnSslConfigurationChanged.
            m_configuration = config.GetAndRegister<HttpStreamingConfiguration>(m_configChangedPort);
            m_sslConfig = config.GetAndRegister<SslCertificatesConfiguration>(m_sslConfigChangedPort);

            // Relies on m_sslConfig being assigned just above; without a thumbprint the
            // certificate is left null.
            SetCertificate();

            // These limits are static, so they apply to every streamer and are overwritten again
            // on each configuration change.
            VideoStreamerBase.VideoLimitInMinutes = m_configuration.VideoStreamingTimeline;
            FrameRateEnforcer.DefaultMaximumFramesPerSecond = m_configuration.MaximumFramesPerSecond;
            FailSafeEnforcer.MaximumNumberOfConcurrentVideoStreams = m_configuration.MaximumConcurrentVideoStreams;

            var serverFarmConfiguration = config.GetConfiguration<ServerFarmConfiguration>();
            // This id is handed to every HttpContext created in ProcessPendingHttpConnection.
            m_serverId = serverFarmConfiguration.InstanceId;

            m_portManager = ports;

            // Only ports 1 to 65534 pass these checks.
            if (m_configuration.Port <= 0)
            {
                throw new ArgumentException("Negative port " + m_configuration.Port);
            }
            else if (m_configuration.Port >= 65535)
            {
                throw new ArgumentException("Invalid port " + m_configuration.Port);
            }

            //Streaming handler init
            CreateStreamingHandlers();
            // Every handler receives the same configuration object; later changes reach only
            // handlers that implement IConfigChangedHandler.
            foreach (IStreamingHandler handler in m_handlers)
                handler.Initialize(m_configuration, m_portManager);
        }

        /// <summary>
        /// Start listening in asynchronously
        /// </summary>
        public override void Start()
        {
            try
            {
                // Listens on all local interfaces, with the largest possible backlog.
                m_tcpListener = new TcpListener(new IPEndPoint(IPAddress.Any, m_configuration.Port));
                m_tcpListener.Start(int.MaxValue);

                // Only one accept is outstanding at a time; OnNewTcpConnection queues the next
                // one.
                m_tcpListener.BeginAcceptTcpClient(OnNewTcpConnection, m_tcpListener);

                // Health is reported Ok only after the listener has started; a SocketException,
                // such as a port already in use, marks the web service Critical instead.
                m_updateHealthMonitorPort.Post(new UpdateHealthMonitor(
                             new HealthData(HealthDataId.WebService, HealthState.Ok)));

                Logger.TraceInformation("Listening on {0}", m_configuration.Port);
            }
            catch (SocketException e)
            {
                Logger.TraceError(e, "Error occurred while trying to listen to mobile video port");
                m_updateHealthMonitorPort.Post(new UpdateHealthMonitor(
                            new HealthData(HealthDataId.WebService, HealthState.Critical,
                            new LanguageResourceInfo(228, e.Message))));
            }
        }
        
        /// <summary>
        /// Stop listening in asynchronously
        /// </summary>
        public override void Stop()
        {
            // Stop is the same as Dispose: the listener, the pending connections and the timer are
            // all released.
            Dispose();
        }
        
        #endregion

        #region Protected methods

        protected override void Dispose(bool disposing)
        {
            // The Disposed guard makes a second call skip this cleanup and go straight to the base
            // class.
            if (!Disposed)
            {
                if (m_tcpListener != null)
                {
                    m_tcpListener.Stop();
                    m_tcpListener = null;
                }

                // Pending connections are managed objects, so they are disposed only on an
                // explicit Dispose, never from the finalizer.
                if (disposing)
                {
                    // Dispose all pending connections
                    foreach (IHttpConnection c in m_pendingConnections.Values)
                    {
                        c.Dispose();
                    }

                    m_pendingConnections.Clear();
                }

                if (m_timer != null)
                {
                    m_timer.Dispose();
                    m_timer = null;
                }
            }

            base.Dispose(disposing);
        }

        #endregion

        #region Causalities

        /// <summary>
        /// Receives the faults posted to m_causalityPort; the active causality carries the
        /// request's HttpContext as its tag, so that request is answered with a 500.
        /// </summary>
        private void OnCausality(Exception error)
        {
            Logger.TraceError(error);

            var causality = MessageDispatcher.GetActiveCausality<HttpContext>();
            if (causality != null)
            {
                Logger.TraceError("  ..Causality: " + causality.Name);

                causality.Tag.SendHttpError(HttpStatusCode.InternalServerError);
            }
        }

        // Causality port
        private readonly MessagePort<Exception> m_causalityPort = new MessagePort<Exception>();

        #endregion

        #region Cleanups
        /// <summary>
        /// Removes every pending connection that is disposed, or that waits for request bytes with
        /// a last read older than ConnectionTimeout. With the 12 s default, a waiting connection
        /// last read 15 s ago is removed, while one read 5 s ago stays.
        /// </summary>
        private void OnCleanup(object notUsed)
        {
            // Clean up Pending Connections
            DateTime minTimeForTimeout = DateTime.Now - ConnectionTimeout;
            // Expired connections are collected first and removed in a second loop, outside the
            // enumeration of the dictionary.
            var expiredConnections = new List<IHttpConnection>();
            foreach (IHttpConnection conn in m_pendingConnections.Values)
            {
                // A connection that is not waiting for request bytes is kept, however long ago it
                // last read.
                if (conn.Disposed)
                {
                    expiredConnections.Add(conn);
                }
                else if (conn.WaitingForRequestBytes && conn.LastReadTime <= minTimeForTimeout)
                {
                    expiredConnections.Add(conn);
                }
            }

            foreach (IHttpConnection conn in expiredConnections)
            {
                Logger.TraceDebug("Remove expired context");
                RemovePendingHttpConnection(conn);
            }
        }
        #endregion

        #region Configuration Change

        /// <summary>
        /// Supports new configuration of the HTTP server while it is running.
        /// </summary>
        /// <param name="newConfig">New HTTP service configuration.</param>
        private void OnConfigurationChanged(HttpStreamingConfiguration newConfig)
        {
            // The static limits are applied on every change, even when the rest of the
            // configuration is unchanged.
            VideoStreamerBase.VideoLimitInMinutes = newConfig.VideoStreamingTimeline;
            FrameRateEnforcer.DefaultMaximumFramesPerSecond = newConfig.MaximumFramesPerSecond;
            FailSafeEnforcer.MaximumNumberOfConcurrentVideoStreams = newConfig.MaximumConcurrentVideoStreams;

            // Compared against the still-current configuration, so handlers are told about a
            // change only when the two differ.
            if (!m_configuration.Equals(newConfig))
            {
                foreach (IStreamingHandler handler in m_handlers)
                {
                    var changeableHandler = handler as IConfigChangedHandler<HttpStreamingConfiguration>;
                    if (changeableHandler != null)
                    {
                        changeableHandler.OnConfigurationChanged(newConfig);
                    }
                }
            }

            bool changePort = false;

            // A new port needs a new listener. The old one is stopped and nulled, which also makes
            // its pending accept callback return early in OnNewTcpConnection.
            if (m_configuration.Port != newConfig.Port)
            {
                changePort = true;
                // Stop the TCP listener and kill all pending connections
                if (m_tcpListener != null)
                {
                    m_tcpListener.Stop();
                    m_tcpListener = null;
                }

                foreach (IHttpConnection conn in m_pendingConnections.Values)
                {
                    conn.Dispose();
                }
                m_pendingConnections.Clear();
            }

            // Must be assigned before Start, which reads the port from m_configuration.
            m_configuration = newConfig;

            if (changePort)
            {
                Start();
            }

            // Each configuration is echoed to this port only after all of the changes above have
            // been applied.
            if (UnitTestNotificationPort != null)
            {
                UnitTestNotificationPort.Post(newConfig);
            }
        }

        /// <summary>
        /// Supports new configuration of the HTTP server certificate while it is running.
        /// </summary>
        /// <param name="newConfig">New HTTP service ssl certificate configuration.</param>
        private void OnSslConfigurationChanged(SslCertificatesConfiguration newConfig)
        {
            // m_sslConfig is replaced before SetCertificate runs, because that method reads the
            // thumbprint from the field. Nothing is reloaded when the previous configuration was
            // null or the thumbprint is unchanged.
            SslCertificatesConfiguration previousConfig = m_sslConfig;
            m_sslConfig = newConfig;

            // Reload the certificate at each change ...
            if (previousConfig != null && previousConfig.CertificateThumbprint != newConfig.CertificateThumbprint)
            {
                // if we already have a certificate, reload it with the new parameters ...
                SetCertificate();
            }

            if (UnitTestNotificationPort != null)
            {
                UnitTestNotificationPort.Post(newConfig);
            }
        }

        #endregion 

        #region Event handlers

        private void OnHttpContextReady(object contextObject)
        {
            // Reached from RequestAsyncReadEnded once the request of this context has been read
            // successfully.
            HttpContext context = (HttpContext)contextObject;

            // Ticks divided by 10 gives a timestamp in microseconds for this trace line.
            Trace.TraceInformation("ConnId: " + context.ConnectionId +
                                    " OnHttpContextReady " +
                                    context.Request.Url + "  " + DateTime.Now.Ticks / 10);

            // Opens a causality named after the URL, with the context as its tag; faults that
            // reach m_causalityPort under it are answered by OnCausality.
            using (
                var causality = new CausalityScope<HttpContext>(context.Request.Url.ToString(), m_causalityPort, context))
            {
                // When this context closes, ContextClosedEvent posts any error notification and
                // starts reading the connection's next request.
                context.Closed += ContextClosedEvent;

                // Matched against the streaming/ templates registered in CreateStreamingHandlers;
                // without a match, control falls through to the 404 below.
                UriTemplateMatch result = m_uriTemplates.MatchSingle(context.Request.Url);
                if (result != null)
                {
                    // Mono's MatchSingle leaves Data null: the handler is then found by the matched template.
                    var handler = (IStreamingHandler)(result.Data ?? m_uriTemplates.KeyValuePairs.First(pair => pair.Key == result.Template).Value);

                    // Handlers that need a session run only after ValidateSession resolves one;
                    // the other handlers get a null session.
                    if (handler.SessionRequired)
                    {
                        ValidateSession(context, result, handler);
                    }
                    else
                    {
                        handler.OnProcess(context, result, null);
                    }

                    // Returning here means only unmatched requests reach the 404.
                    return;
                }
            }

            Logger.TraceWarning("The requested Rest command was not found: " + context.Request.Url);
            context.SendHttpError(HttpStatusCode.NotFound);
        }

        private void OnNewTcpConnection(IAsyncResult asyncResult)
        {
            // Callbacks from a listener that was stopped or replaced, by Dispose or a port change,
            // are ignored, because m_tcpListener no longer points to it.
            var listener = (TcpListener)asyncResult.AsyncState;
            if (listener != m_tcpListener)
            {
                return;
            }

            try
            {
                Logger.TraceDebug("New Tcp Connection ");
                // The next accept is queued before EndAcceptTcpClient, so a failure while
                // completing this accept does not stop later clients from being accepted.
                listener.BeginAcceptTcpClient(OnNewTcpConnection, listener);
                TcpClient client = listener.EndAcceptTcpClient(asyncResult);
                // The TLS handshake and request handling run on a pool thread, which keeps the
                // accept callback short.
                ThreadPool.QueueUserWorkItem(HandleTcpClient, client);
            }
            catch (Exception e)
            {
                Logger.TraceWarning(e, "Exception while receiving HTTP connection.");
            }
        }

        private void HandleTcpClient(object client)
        {
            var tcpClient = client as TcpClient;

            if (tcpClient == null)
                return;

            try
            {
                // UseSsl is read for each connection, so a configuration change affects only
                // clients accepted afterwards.
                if (m_configuration.UseSsl)
                {
                    // Secure connection ...

                    // check if we have a certificate available ...
                    if (m_certificate == null)
                    {
                        // This is only logged; the handshake below is still attempted with the
                        // null certificate.
                        Logger.TraceWarning("Recieved a request while in mode ssl and no certificate was set");
                    }

                    var sslStream = new SslStream(tcpClient.GetStream(), false);

                    try
                    {
                        SecureHttpConnection sslConnection;

                        // No client certificate is required, only TLS 1.2 is offered, and
                        // certificate revocation is checked.
                        sslStream.AuthenticateAsServer(
                            m_certificate, false, SslProtocols.Tls12, true); // specific settings as needed per server ...

                        sslConnection = new SecureHttpConnection(tcpClient, sslStream);

                        ProcessPendingHttpConnection(sslConnection);
                    }
                    catch (AuthenticationException)
                    {
                        // A failed handshake closes both the TLS stream and the socket, without
                        // logging.
                        sslStream.Close();
                        tcpClient.Close();
                    }
                }
                else
                {
                    // "non secure" connection ...
                    var connection = new HttpConnection(tcpClient);
                    
                    ProcessPendingHttpConnection(connection);
                }
            }
            catch (IOException ioe)
            {
                // I/O errors are logged as warnings and anything else as errors; both paths close
                // the client and ignore a Close that fails.
                Logger.TraceWarning(ioe, "Exception while receiving HTTP connection.");
                try
                {
                    tcpClient.Close();
                }
                catch
                {
                    // Ignore
                }
            }
            catch (Exception e)
            {
                Logger.TraceError(e, "Exception while receiving HTTP connection.");
                try
                {
                    tcpClient.Close();
                }
                catch
                {
                    // Ignore
                }
            }
        }

        private void OnPendingConnectionFromCloseEvent(object connection)
        {
            // Reads the next request of an already registered connection after its context closed,
            // unless the connection was disposed in the meantime.
            var conn = (IHttpConnection)connection;
            if (conn == null || conn.Disposed)
            {
                return;
            }

            ProcessPendingHttpConnection(conn);
        }

        #endregion

        #region Streaming handlers

        private static UriTemplate GetHandlerUriTemplate(Type handlerType)
        {
            // Takes the first HttpStreamingHandlerAttribute of the type; for example, a
            // RequestTemplate of "video/{id}" yields the template "streaming/video/{id}".
            var handlerAttribute =
                (HttpStreamingHandlerAttribute)
                handlerType.GetCustomAttributes(typeof(HttpStreamingHandlerAttribute), false)[0];

            return new UriTemplate("streaming/" + handlerAttribute.RequestTemplate);
        }

        private void GetTypeHandlersByReflection()
        {
            var handlersList = new List<Type>();

            //Reads all the HttpStreamingHandler attributes of the current assembly
            foreach (Type type in Assembly.GetExecutingAssembly().GetTypes())
            {
                // Only types carrying exactly one such attribute, not counting inherited ones, are
                // kept; whether they implement IStreamingHandler is checked later, in
                // CreateStreamingHandlers.
                object[] handlerAttributes = type.GetCustomAttributes(typeof(HttpStreamingHandlerAttribute), false);
                if (handlerAttributes.Length == 1)
                {
                    handlersList.Add(type);
                }
            }

            m_typeHandlers = handlersList.ToArray();
        }

        private void CreateStreamingHandlers()
        {
            Logger.TraceDebug("Creating http streaming handlers");

            //Instantiates the Rest. Handlers and gathers all the uritemplates
            foreach (Type t in m_typeHandlers)
            {
                var uriTemplate = GetHandlerUriTemplate(t);
                // Activator.CreateInstance needs a public parameterless constructor on the handler
                // type.
                var handlerInstance = Activator.CreateInstance(t);

                var kvp = new KeyValuePair<UriTemplate, object>(uriTemplate, handlerInstance);
                var streamingHandler = handlerInstance as IStreamingHandler;
                // Types that do not implement IStreamingHandler are instantiated but neither kept
                // nor given a route.
                if (streamingHandler != null)
                {
                    m_handlers.Add(streamingHandler);
                    m_uriTemplates.KeyValuePairs.Add(kvp);
                }
            }

            // Replaces the placeholder base address set at construction with one that carries the
            // configured port.
            var uri = new Uri(string.Format(CultureInfo.InvariantCulture, "http://localhost:{0}/",
                                m_configuration.Port),
                              UriKind.Absolute);
            m_uriTemplates.BaseAddress = uri;
        }

        /// <summary>
        /// Resolves a session from a Basic or SessionId Authorization header, or, when the header
        /// is missing, from a SessionId query parameter. The handler runs only inside the success
        /// callback of the posted logon or session action.
        /// </summary>
        private void ValidateSession(HttpContext context, UriTemplateMatch result, IStreamingHandler handler)
        {
            try
            {
                // They must be using some authorization type
                const string headerName = "Authorization";
                string authHeader = context.Request.Headers[headerName];

                string sessionId = string.Empty;
                if (string.IsNullOrEmpty(authHeader))
                {
                    NameValueCollection query = context.Request.Query;
                    // Try the url QueryString Parameter SessionId
                    if (query["SessionId"] != null)
                    {
                        sessionId = query["SessionId"];
                    }
                        // or fail
                    else
                    {
                        // Add the response back for the client to know the next step and tell him who to contact
                        context.Response.Headers.Add("WWW-Authenticate", "Basic Realm=\"Lantedor\"");
                        context.SendHttpError(HttpStatusCode.Unauthorized);
                        return;
                    }
                }
                else if (authHeader.StartsWith(BasicAuthHeader, StringComparison.OrdinalIgnoreCase))
                {
                    // We found a basic mean
                    // Taking off the header Basic
                    var authHeaderString = authHeader.Substring(BasicAuthHeader.Length);

                    // Decode base64
                    var byteBuffer = Convert.FromBase64String(authHeaderString);

                    // Get it back into a string format
                    var ascii = new ASCIIEncoding();
                    // The decoded credentials are read as ASCII text.
                    string asciiString = ascii.GetString(byteBuffer);

                    // split the user name and password ...
                    string[] login = asciiString.Split(new[] { ':' }, 2);

                    // The split above makes at most two parts at the first colon, so "user:pa:ss"
                    // gives the user "user" and the password "pa:ss".
                    string user = login[0];
                    string password = login[1];

                    // use basic auth to start a session ...
                    var requestLogon = new LogOnRestApiAction(user, new PasswordString(password, false), "HttpStreaming");
                    // The logon result is awaited through ActivateChoice on the port manager's
                    // queue: success hands the new session to the handler, error answers 401 and
                    // timeout answers 503.
                    m_getLogOnRestApiPort.Post(requestLogon);
                   
                    requestLogon.ActivateChoice(m_portManager.Queue, success =>
                    {    // Valid session, proceed with request
                        handler.OnProcess(context, result, requestLogon.Result.SessionInfo);
                    }, error =>
                    {   // Invalid session, halt request
                        context.SendHttpError(HttpStatusCode.Unauthorized);

                    }, timeout =>
                    {
                        // Timeout and Internal Server Error cases
                        context.SendHttpError(HttpStatusCode.ServiceUnavailable);
                    });

                    // Returning here keeps the SessionId lookup below from also being started.
                    return;
                }

                // Validate the session
                if (string.IsNullOrEmpty(sessionId))
                {
                    // Reached only when a header is present but is not Basic; for example,
                    // "SessionId abc" leaves sessionId as "abc".
                    if (!authHeader.StartsWith("SessionId ", StringComparison.OrdinalIgnoreCase))
                    {
                        context.SendHttpError(HttpStatusCode.Unauthorized);
                        return;
                    }

                    sessionId = authHeader.Substring("SessionId ".Length);
                }

                // The lookup carries the caller id from the context; on success the handler gets
                // the returned session info, an error answers 401 and a timeout answers 503.
                var requestById = new GetMobileSessionInfoByIdAction(sessionId, context.CallerId);
                m_getSessionInfoByIdPort.Post(requestById);

                requestById.ActivateChoice(m_portManager.Queue, success =>
                {   // Valid session, proceed with request
                    handler.OnProcess(context, result, requestById.Result);
                }, error =>
                {   // Invalid session, halt request
                    context.SendHttpError(HttpStatusCode.Unauthorized);

                }, timeout =>
                {
                    // Timeout and Internal Server Error cases
                    context.SendHttpError(HttpStatusCode.ServiceUnavailable);
                });
            }
            catch (Exception ex)
            {
                // Any failure while reading the credentials, such as invalid Base64, is logged and
                // answered with 401.
                Logger.TraceError("HttpStreamingserver.ValidateSession", ex);
                context.SendHttpError(HttpStatusCode.Unauthorized);
            }
        }
        #endregion

        #region Http Contexts
        private void ContextClosedEvent(HttpContext context)
        {
            // The response status decides whether an error notification is posted, together with
            // the raw URL and the client host.
            var statusCode = (HttpStatusCode)context.Response.StatusCode;
            if (HttpErrorNotification.IsPostNeeded(statusCode))
            {
                m_httpErrorNotificationPort.Post(new HttpErrorNotification(statusCode, context.Request.RawUrl, context.Request.UserHostName));
            }
            // A connection that is still registered is read again for its next request; one
            // already removed by cleanup or disposal is not.
            if (m_pendingConnections.ContainsKey(context.ConnectionId))
            {
                OnPendingConnectionFromCloseEvent(m_pendingConnections[context.ConnectionId]);
            }
        }

        private void RequestAsyncReadEnded(HttpContext context, bool success)
        {
            Logger.TraceDebug("RequestAsyncReadEnded");
            // Unsubscribes first, so this context reports the end of its read only once.
            context.RequestAsyncReadEnded -= RequestAsyncReadEnded;
            if (!success)
            {
                // A failed read closes the context instead of dispatching it to a handler.
                context.Close();
                return;
            }

            OnHttpContextReady(context);
        }
        #endregion

        #region Http Connections

        private void RemovePendingHttpConnection(IHttpConnection connection)
        {
            // The connection is disposed whether or not it was still registered.
            if (m_pendingConnections.ContainsKey(connection.Id))
            {
                IHttpConnection conn;
                m_pendingConnections.TryRemove(connection.Id, out conn);
            }

            if (!connection.Disposed)
            {
                connection.Dispose();
            }
        }

        /// <summary>
        /// Processes a pending TCP connection in order to receive a new data
        /// NOTE: This method can only be used for HttpConnection that are created by
        /// HttpServer and were not closed.
        /// </summary>
        /// <param name="connection"></param>
        private void ProcessPendingHttpConnection(IHttpConnection connection)
        {
            // Registering is idempotent, so a reused connection keeps its single entry while a
            // fresh HttpContext is created for every request.
            AddPendingConnection(connection);

            Logger.TraceDebug("Pending connection create context");

            HttpContext context = new HttpContext(connection, m_serverId);
            context.RequestAsyncReadEnded += RequestAsyncReadEnded;

            // The read completes asynchronously and ends in RequestAsyncReadEnded for this
            // context.
            connection.AsyncReadRequest(context);
        }

        private void AddPendingConnection(IHttpConnection connection)
        {
            // An existing entry with the same Id is kept, not replaced.
            if (!m_pendingConnections.ContainsKey(connection.Id))
            {
                m_pendingConnections.TryAdd(connection.Id, connection);
            }
        }
        #endregion

        #region Helper methods

        private void Initialize()
        {
            // Default idle limit used by OnCleanup; the internal ConnectionTimeout setter can
            // change it.
            ConnectionTimeout = TimeSpan.FromSeconds(12);
        }

        /// <summary>
        /// Sets the certificate we are going to use when authenticating for header based connections.
        /// </summary>
        private void SetCertificate()
        {
            // load the certificate ...
            if (m_sslConfig == null || string.IsNullOrEmpty(m_sslConfig.CertificateThumbprint))
            {
                // No thumbprint -> no certificate, lost without one ...
                m_certificate = null;
                return;
            }

            // open the "local machine / personal" store & load the certificate ...
            var store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
            try
            {
                // Searches the LocalMachine personal store by thumbprint; passing false for
                // validOnly also returns certificates that would fail validation.
                store.Open(OpenFlags.ReadOnly);

                X509Certificate2Collection certs = store.Certificates.Find(
                    X509FindType.FindByThumbprint, m_sslConfig.CertificateThumbprint, false);

                // When nothing matches, or the store cannot be opened, m_certificate keeps its
                // previous value.
                if (certs.Count > 0)
                {
                    // Found the certificate, assign it for later use
                    m_certificate = certs[0];
                }
            }
            catch (Exception e)
            {
                Logger.TraceError(e, "Error opening certificate store and loading certificate");
            }
            finally
            {
                // The store is closed whether or not the lookup succeeded.
                store.Close();
            }
        }
        #endregion

        #region Event Ports
        /// <summary>
        /// Receives each configuration the server has applied; it stays unused while null.
        /// </summary>
        internal static MessagePort<object> UnitTestNotificationPort { get; set; }
        #endregion

        #region Ports
       
        #region Calling Ports


        private MessagePort<LogOnRestApiAction> m_getLogOnRestApiPort;

        private MessagePort<GetMobileSessionInfoByIdAction> m_getSessionInfoByIdPort;
        
        #endregion

        #region Notificatins ports
        private MessagePort<HttpErrorNotification> m_httpErrorNotificationPort;
        
        private MessagePort<UpdateHealthMonitor> m_updateHealthMonitorPort;
        
        #endregion

        #region Configuration port
        // Configuration Changed Port
        private readonly MessagePort<HttpStreamingConfiguration> m_configChangedPort = new MessagePort<HttpStreamingConfiguration>();

        private readonly MessagePort<SslCertificatesConfiguration> m_sslConfigChangedPort = new MessagePort<SslCertificatesConfiguration>();
                                                                                             
        #endregion

        #endregion

        #region Private members
        
        #region Constants

        /// <summary>
        /// How long a connection may wait for request bytes before OnCleanup removes it.
        /// </summary>
        internal TimeSpan ConnectionTimeout { get; set; }

        #endregion

        #region Private readonly and events

        // Mono's UriTemplateTable() leaves KeyValuePairs null: a base address is given here and replaced once the port is known.
        private readonly UriTemplateTable m_uriTemplates = new UriTemplateTable(new Uri("http://localhost/"));
        /// <summary>
        /// Filled by CreateStreamingHandlers, which registers each handler's template in
        /// m_uriTemplates at the same time.
        /// </summary>
        private readonly List<IStreamingHandler> m_handlers = new List<IStreamingHandler>();

        // HTTP connections connected but not receiving data
        private readonly ConcurrentDictionary<string, IHttpConnection> m_pendingConnections = new ConcurrentDictionary<string, IHttpConnection>();
        
        /// <summary>
        /// Returns the live list, not a copy.
        /// </summary>
        internal List<IStreamingHandler> Handlers
        {
            get
            {
                return m_handlers;
            }
        }

        /// <summary>
        /// Returns a snapshot copy, so callers can iterate over it while connections are added or
        /// removed.
        /// </summary>
        internal List<IHttpConnection> PendingConnections
        {
            get
            {
                return new List<IHttpConnection>(m_pendingConnections.Values);
            }
        }

        #endregion

        #region member variables


        // SSL Certificate
        private X509Certificate2 m_certificate;

        // Configuration member
        private HttpStreamingConfiguration m_configuration;

        //Timer 
        private Timer m_timer;
        
        // Port manager
        private IPortManager m_portManager;

        // SSL configuration member
        private SslCertificatesConfiguration m_sslConfig;

        // The listener and its arguments used to poll for new connections
        private TcpListener m_tcpListener;

        //List of defined StreamingHandlers
        private Type[] m_typeHandlers;
        /// <summary>
        /// Instance id from the server farm configuration, passed to each HttpContext.
        /// </summary>
        private string m_serverId;
        #endregion

        #endregion
    }
}
