/*
 * Serves HTTP requests under the "Video/" prefix of the configured port and hands each one to a
 * handler object. The constructor collects the types in this assembly that carry
 * WebHttpStreamingHandlerAttribute. Initialize reads the configuration, checks the port, creates
 * one handler per type, maps each handler's template in a UriTemplateTable and initializes it;
 * Activate wires ports, message handlers and the handlers; Start creates the RequestRouter and
 * opens the listener. For each request, the router gets the first chance, then the template table,
 * and session-bound handlers run only after an asynchronous session lookup. Configuration changes
 * restart the listener and reach the handlers.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Web;
using Lantedor.Mobile.Common;
using Lantedor.Mobile.Common.Ccr;
using Lantedor.Mobile.Common.Configuration;
using Lantedor.Mobile.Common.Messages;
using Lantedor.Mobile.Common.Messages.Web;
using Lantedor.Mobile.Net;
using Lantedor.Mobile.Net.RestApi;
using Lantedor.Mobile.Net.SDL;
using Lantedor.Mobile.Resources;
using Lantedor.Mobile.Interop.Video.HttpStreaming;


namespace Lantedor.Mobile.Interop.Video.WebHttpStreaming
{
    /// <summary>
    /// This HTTP Handler is used to return a video stream in MJPEG/H264 format over HTTP/HTTPS.
    /// </summary>
    public sealed class WebHttpStreamingServer : WorkflowBase
    {
        /// <summary>
        /// When set, receives each new WebClientConfiguration after OnWebClientConfigChange has
        /// applied it.
        /// </summary>
        internal static MessagePort<object> UnitTestNotificationPort { get; set; }
        internal static int VideoStreamingPort;

        private const string LoggerName = "WebHttpStreamingServer";

        private string m_serverId;

        /// <summary>
        /// Exceptions raised inside the CausalityScope opened per request arrive here; OnCausality
        /// answers 500 to the request tagged on the active causality.
        /// </summary>
        private readonly MessagePort<Exception> m_causalityPort = new MessagePort<Exception>();
        /// <summary>
        /// Same instances that are stored as values in m_uriTemplates, so handler lookup,
        /// activation, config propagation and disposal all reach the same objects.
        /// </summary>
        private readonly List<IWebStreamingHandler> m_handlers = new List<IWebStreamingHandler>();

        /// <summary>
        /// Filled by the constructor with the types that carry exactly one
        /// WebHttpStreamingHandlerAttribute; CreateStreamingHandlers instantiates them.
        /// </summary>
        private Type[] m_typeHandlers;

        /// <summary>
        /// Current configuration, read in Initialize; its VirtualFolder gives the SSL flag, port
        /// and whether to listen at all.
        /// </summary>
        private WebClientConfiguration m_webClientConfig;
        private readonly MessagePort<WebClientConfiguration> m_webClientConfigPort =
            new MessagePort<WebClientConfiguration>();

        /// <summary>
        /// Compared with each incoming configuration, so unchanged values are not pushed to the
        /// handlers.
        /// </summary>
        private HttpStreamingConfiguration m_httpStreamingConfiguration;
        private readonly MessagePort<HttpStreamingConfiguration> m_httpStreamingConfigChangedPort =
            new MessagePort<HttpStreamingConfiguration>();

        // Mono's UriTemplateTable() leaves KeyValuePairs null: a base address is given here and replaced once the port is known.
        private readonly UriTemplateTable m_uriTemplates = new UriTemplateTable(new Uri("http://localhost/"));

        /// <summary>
        /// Makes Dispose run its work once; later calls do nothing.
        /// </summary>
        private bool m_disposed;

        private MessagePort<HttpErrorNotification> m_httpErrorNotificationPort;
        private MessagePort<GetWebSessionInfoByIdAction> m_getWebSessionInfoByIdPort;
        private HttpListener m_httpListener;
        private MessagePort<UpdateHealthMonitor> m_updateHealthMonitorPort;

        /// <summary>
        /// Kept from Initialize for the request router and as the queue that session lookup replies
        /// run on.
        /// </summary>
        private IPortManager m_portManager;

        /// <summary>
        /// Created in Start; every request is offered to it before template matching.
        /// </summary>
        private RequestRouter m_requestRouter;

        internal Type[] SubWorkflowTypes { get; set; }

        public WebHttpStreamingServer()
            : base(LoggerName)
        {
            // Discovery runs here so the types are known before Initialize creates the handlers.
            GetTypeHandlersByReflection();
        }

        /// <summary>
        /// Stops the listener first so no new request is dispatched, then disposes each handler
        /// that implements IDisposable and empties the list.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if (disposing)
                {
                    StopHttpListener();

                    foreach (IWebStreamingHandler handler in m_handlers)
                    {
                        var disposable = handler as IDisposable;
                        if (disposable != null)
                        {
                            disposable.Dispose();
                        }
                    }
                    m_handlers.Clear();
                }

                m_disposed = true;
                base.Dispose(disposing);
            }
        }

        private void OnCausality(Exception error)
        {
            // Logs the error, then answers 500 only when a causality tagged with an
            // HttpListenerContext is active; otherwise the error is only logged.
            Logger.TraceError(error);
            DebuggerHelper.Break();
            var activeCausality = MessageDispatcher.GetActiveCausality<HttpListenerContext>();
            if (activeCausality != null)
            {
                Logger.TraceInformation("  ..Causality: " + activeCausality.Name);
                SendHttpErrorAndPostNotification(activeCausality.Tag, HttpStatusCode.InternalServerError);
            }
        }

        private void OnWebClientConfigChange(WebClientConfiguration newConfig)
        {
            // Reads the old configuration before replacing it: old on and new on restarts the
            // listener on the new port or scheme, on to off only stops it, and off to on only
            // starts it.
            bool needToRestart = m_webClientConfig.VirtualFolder.ListeningPort;
            // Must be assigned before StartHttpListener, which builds its URL from this field.
            m_webClientConfig = newConfig;
            if (needToRestart)
            {
                StopHttpListener();
            }

            if (newConfig.VirtualFolder.ListeningPort)
            {
                StartHttpListener();
            }

            // Handlers see the new web client configuration only after the listener is in its new
            // state.
            foreach (IWebStreamingHandler handler in m_handlers)
            {
                IConfigChangedHandler<WebClientConfiguration> configChangedHandler = handler as IConfigChangedHandler<WebClientConfiguration>;
                if (configChangedHandler != null)
                {
                    configChangedHandler.OnConfigurationChanged(newConfig);
                }
            }

            if (UnitTestNotificationPort != null)
            {
                UnitTestNotificationPort.Post(newConfig);
            }
        }

        private void OnConfigurationChanged(HttpStreamingConfiguration newConfig)
        {
            // Equal configurations are dropped, so repeated notifications do not reach the
            // handlers; when it differs, handlers are told before the field is updated.
            if (m_httpStreamingConfiguration.Equals(newConfig) == false)
            {
                //Propagates the message on every stream handlers
                foreach (IWebStreamingHandler handler in m_handlers)
                {
                    IConfigChangedHandler<HttpStreamingConfiguration> configChangedHandler = handler as IConfigChangedHandler<HttpStreamingConfiguration>;
                    if (configChangedHandler != null)
                    {
                        configChangedHandler.OnConfigurationChanged(newConfig);
                    }
                }

                m_httpStreamingConfiguration = newConfig;
            }
        }

        private void OnNewConnection(IAsyncResult asyncResult)
        {
            // The listener comes from the async state rather than m_httpListener, so a callback
            // for a replaced listener still uses its own instance.
            var httpListener = (HttpListener)asyncResult.AsyncState;
            // A stopped listener still completes its pending accept; returning here keeps
            // EndGetContext from being called on it.
            if (httpListener.IsListening == false) //if the listener has been stopped
            {
                return;
            }

            HttpListenerContext context = null;
            try
            {
                // The next accept is queued before this request is processed, so requests are
                // taken in while this one runs, and it is still queued if EndGetContext throws
                // below.
                httpListener.BeginGetContext(OnNewConnection, httpListener);
                context = httpListener.EndGetContext(asyncResult);

                // Check if a not already registered REST API
                if (m_requestRouter.HandleRequest(m_portManager, context, m_webClientConfig.VirtualFolder.UseSsl, m_webClientConfig.VirtualFolder.Port))
                {
                    return;
                }

                // Exceptions inside this scope go to m_causalityPort with the context as tag,
                // which lets OnCausality answer the request.
                using (var causalityScope = new CausalityScope<HttpListenerContext>(context.Request.Url.ToString(), m_causalityPort, context))
                {
                    // Matching uses the path after the base address. For example, with port 8080 a
                    // request for /Video/Cameras/<guid>/LiveStream?instanceid=<id> matches the
                    // template "Video/Cameras/{guid}/LiveStream?instanceid={instanceid}".
                    var match = m_uriTemplates.MatchSingle(context.Request.Url);
                    if (match != null)
                    {
                        // Every matched response carries this server's instance id as a header.
                        context.Response.Headers.Add("Mobile-Server", m_serverId);

                        // Mono's MatchSingle leaves Data null: the handler is then found by the matched template.
                        IWebStreamingHandler handler = (IWebStreamingHandler)(match.Data ?? m_uriTemplates.KeyValuePairs.First(pair => pair.Key == match.Template).Value);
                        if (handler.SessionRequired)
                        {
                            // The session check completes asynchronously, so this method returns
                            // before the handler runs.
                            ValidateSession(context, match, handler);
                        }
                        else
                        {
                            handler.OnProcess(context, match, null);
                        }
                        return;
                    }
                }
                
                // Only requests with no matching template reach this point, and they get 404.
                Logger.TraceWarning("The requested Rest command was not found: " + context.Request.Url);
                SendHttpErrorAndPostNotification(context, HttpStatusCode.NotFound);
            }
            catch (HttpListenerException httpException)
            {
                // Context is null here when EndGetContext itself failed, and then no reply can be
                // sent.
                Logger.TraceWarning(httpException, "HttpListenerException while receiving HTTP connection ErrorCode=" + httpException.ErrorCode);
                DebuggerHelper.Break();
                if (context != null)
                {
                    SendHttpErrorAndPostNotification(context, HttpStatusCode.InternalServerError);
                }
            }
            catch (Exception ex)
            {
                Logger.TraceError(ex, "Exception while receiving HTTP connection");
                DebuggerHelper.Break();
                // SendHttpErrorAndPostNotification does nothing when the context is null.
                SendHttpErrorAndPostNotification(context, HttpStatusCode.InternalServerError);
            }
        }

        /// <summary>
        /// Validate that the passed content type is accepted by the server
        /// Reply with a HTTP 406 message if it's not.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="acceptedContentTypes"></param>
        /// <returns>True if the passed contentType is accepted by the server, false otherwise</returns>
        public static bool ValidateContentType(HttpListenerContext context, string[] acceptedContentTypes)
        {
            if (context.Request.AcceptTypes != null)
            {
                foreach (string acceptType in context.Request.AcceptTypes)
                {
                    foreach (string typeHeader in acceptedContentTypes)
                    {
                        if (acceptType.Contains(typeHeader))
                        {
                            return true;
                        }
                    }

                    //if this accept type is "*/*" that means the caller accept anything
                    if (acceptType == "*/*")
                    {
                        return true;
                    }
                }
            }

            bool isContentTypeAccepted = false;
            context.SendHttpError(HttpStatusCode.NotAcceptable);
            return isContentTypeAccepted;
        }

        public override void Activate(IPortManager ports)
        {
            // Activate must follow Initialize, because m_handlers is filled there.
            m_updateHealthMonitorPort = ports.Get<UpdateHealthMonitor>();
            m_httpErrorNotificationPort = ports.Get<HttpErrorNotification>();
            m_getWebSessionInfoByIdPort = ports.Get<GetWebSessionInfoByIdAction>();
            // Web client configuration changes run exclusively on the queue, so a listener restart
            // does not overlap other exclusive handlers.
            MessageDispatcher.ActivateExclusiveHandlers(ports.Queue,
                MessageHandler.Set(m_webClientConfigPort,
                    OnWebClientConfigChange)
                );

            // Registered as non-exclusive, so request errors can be answered while other handlers
            // run.
            MessageDispatcher.ActivateHandlers(ports.Queue,
                   MessageHandler.Set(m_causalityPort,
                       OnCausality));

            MessageDispatcher.ActivateExclusiveHandlers(ports.Queue,
                MessageHandler.Set(m_httpStreamingConfigChangedPort,
                    OnConfigurationChanged)
                );

            foreach (IWebStreamingHandler handler in m_handlers)
            {
                handler.Activate(ports);
            }
        }

        /// <summary>
        /// Must run before Activate and Start: it fills the configurations, the handlers and the
        /// template table that they use.
        /// </summary>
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

            // GetAndRegister returns the current configuration and subscribes the port, which is
            // how OnWebClientConfigChange and OnConfigurationChanged later get called.
            m_webClientConfig = config.GetAndRegister(m_webClientConfigPort);
            m_httpStreamingConfiguration = config.GetAndRegister(m_httpStreamingConfigChangedPort);
            m_portManager = ports;
            // Accepted ports are 1 to 65534. Both 0 and negative values are rejected with the
            // "Negative port" message, and 65535 is rejected as invalid.
            if (m_webClientConfig.VirtualFolder.Port <= 0)
            {
                throw new ArgumentException("Negative port " + m_webClientConfig.VirtualFolder.Port);
            }
            if (m_webClientConfig.VirtualFolder.Port >= UInt16.MaxValue)
            {
                throw new ArgumentException("Invalid port " + m_webClientConfig.VirtualFolder.Port);
            }

            // Handlers have to exist before the loop below can initialize them.
            CreateStreamingHandlers();

            m_serverId = config.GetConfiguration<ServerFarmConfiguration>().InstanceId;

            Debug.Assert(m_webClientConfig != null);
            foreach (IWebStreamingHandler handler in m_handlers)
            {
                handler.Initialize(m_serverId, m_webClientConfig, m_httpStreamingConfiguration, m_portManager);
            }

            if (!m_uriTemplates.IsReadOnly)
            {
                Uri baseAddress = new Uri(string.Format(CultureInfo.InvariantCulture, "{0}://localhost:{1}/", m_webClientConfig.VirtualFolder.UseSsl ? "https" : "http", m_webClientConfig.VirtualFolder.Port));
                m_uriTemplates.BaseAddress = baseAddress;
            }
        }

        public override void Start()
        {
            // The router is created before the listener opens, so the first request already finds
            // it.
            m_requestRouter = new RequestRouter(m_serverId);

            if (m_webClientConfig.VirtualFolder.ListeningPort)
            {
                StartHttpListener();
            }
            else
            {
                // With listening off, a healthy state is still reported, using the default health
                // id rather than VirtualFolder.
                m_updateHealthMonitorPort.Post(new UpdateHealthMonitor(new HealthData(default(HealthDataId), HealthState.Ok)));
            }
        }

        public override void Stop()
        {
            // Stopping is final: it disposes the listener, the handlers and the base workflow.
            Dispose();
        }

        internal static string GenerateHttpListenerUrl(bool useSsl, int port, string normalizedBaseUri)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}://+:{1}/{2}", useSsl ? "https" : "http", port, normalizedBaseUri);
        }

        private static AuthenticationSchemes OnAuthenticationScheme(HttpListenerRequest request)
        {
            // Runs for each request: an Authorization header beginning with "basic" in any case
            // selects Basic, for example "Basic dXNlcg==". Anything else, including a missing
            // header or "Bearer ...", stays Anonymous.
            string authorizationHeader = request.Headers["Authorization"];
            if (!string.IsNullOrEmpty(authorizationHeader) && authorizationHeader.StartsWith("basic", StringComparison.OrdinalIgnoreCase))
            {
                return AuthenticationSchemes.Basic;
            }

            return AuthenticationSchemes.Anonymous;
        }

        private void CreateStreamingHandlers()
        {
            Logger.TraceDebug("Creating http streaming handlers");
            // Each type is created through its parameterless constructor. A type that does not
            // implement IWebStreamingHandler is created and then dropped; the others are added to
            // both the list and the table as the same instance.
            foreach (Type typeHandler in m_typeHandlers)
            {
                UriTemplate uriTemplate = GetHandlerUriTemplate(typeHandler);
                object handler = Activator.CreateInstance(typeHandler);
                KeyValuePair<UriTemplate, object> pair = new KeyValuePair<UriTemplate,object>(uriTemplate, handler);
                IWebStreamingHandler castedHandler = handler as IWebStreamingHandler;
                if (castedHandler != null)
                {
                    m_handlers.Add(castedHandler);
                    m_uriTemplates.KeyValuePairs.Add(pair);
                }
            }
        }

        private static UriTemplate GetHandlerUriTemplate(Type handlerType)
        {
            // Index 0 is present because discovery kept only types with exactly one such
            // attribute.
            WebHttpStreamingHandlerAttribute attribute = (WebHttpStreamingHandlerAttribute)handlerType.GetCustomAttributes(typeof(WebHttpStreamingHandlerAttribute), false)[0];
            // The "Video/" prefix matches the listener prefix. For example,
            // "Cameras/{guid}/LiveStream?instanceid={instanceid}" becomes
            // "Video/Cameras/{guid}/LiveStream?instanceid={instanceid}".
            return new UriTemplate("Video/" + attribute.RequestTemplate);
        }

        private void GetTypeHandlersByReflection()
        {
            List<Type> typeList = new List<Type>();
            Assembly currentAssembly = Assembly.GetExecutingAssembly();
            foreach (Type type in currentAssembly.GetTypes())
            {
                // Inherited attributes are not counted, so a subclass needs its own attribute to
                // be found.
                object[] attributes = type.GetCustomAttributes(typeof(WebHttpStreamingHandlerAttribute), false);
                if (attributes.Length == 1)
                {
                    typeList.Add(type);
                }
            }
            m_typeHandlers = typeList.ToArray();
        }

        private void SendHttpErrorAndPostNotification(HttpListenerContext context, HttpStatusCode code)
        {
            if (context == null)
            {
                return;
            }

            // The error is always sent, but a notification is posted only for codes that
            // HttpErrorNotification.IsPostNeeded selects.
            if (HttpErrorNotification.IsPostNeeded(code))
            {
                m_httpErrorNotificationPort.Post(new HttpErrorNotification(code, context.Request.RawUrl, context.Request.UserHostAddress));
            }

            context.SendHttpError(code);
        }

        private void StartHttpListener()
        {
            try
            {
                string url = GenerateHttpListenerUrl(m_webClientConfig.VirtualFolder.UseSsl, m_webClientConfig.VirtualFolder.Port, "Video/");

                // The listener is started before the authentication selector and the prefix are
                // set, and the accept call below comes after both.
                m_httpListener = new HttpListener();
                m_httpListener.Start();
                m_httpListener.AuthenticationSchemeSelectorDelegate += OnAuthenticationScheme;
                m_httpListener.Prefixes.Add(url);
                // The listener is passed as state so that OnNewConnection can check and re-arm
                // this instance.
                m_httpListener.BeginGetContext(OnNewConnection, m_httpListener);

                m_updateHealthMonitorPort.Post(new UpdateHealthMonitor(new HealthData(HealthDataId.VirtualFolder, HealthState.Ok)));
                Logger.TraceInformation("Listening on {0}", url);
                    
                Trace.WriteLine("Listening on " + url);
            }
            catch (HttpListenerException httpException)
            {
                Trace.WriteLine("Listening HttpListenerException " + httpException);
                // Failures are reported as VirtualFolder errors and the partly built listener is
                // disposed, leaving m_httpListener null.
                m_updateHealthMonitorPort.Post(new UpdateHealthMonitor(new HealthData(HealthDataId.VirtualFolder, HealthState.Error, HttpListenerExceptionHelper.GetErrorMessage(httpException))));
                StopHttpListener();
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Listening Exception " + ex);
                m_updateHealthMonitorPort.Post(new UpdateHealthMonitor(new HealthData(HealthDataId.VirtualFolder, HealthState.Error, new LanguageResourceInfo(228, ex.Message))));
                StopHttpListener();
            }
        }

        private void StopHttpListener()
        {
            // The null check and the reset below make repeated calls harmless, as happens when
            // Dispose follows a failed start.
            if (m_httpListener != null)
            {
                Trace.WriteLine("StopHttpListener");
                m_httpListener.AuthenticationSchemeSelectorDelegate -= OnAuthenticationScheme;
                ((IDisposable)m_httpListener).Dispose();
                m_httpListener = null;
            }
        }

        /// <summary>
        /// This method validates that the caller have supplied a SessionId parameter.
        /// This method will answer a HTTP 401 if the user send an invalid session.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="result"></param>
        /// <param name="handler"></param>
        private void ValidateSession(HttpListenerContext context, UriTemplateMatch result, IWebStreamingHandler handler)
        {
            // SessionId comes from the query string. If it is missing, the reply is 401; an empty
            // value such as "SessionId=" is still sent to the lookup. The lookup is posted with
            // the caller id, and its reply chooses the next step: on success the handler runs with
            // the session info, on error the reply is 401, and on timeout it is 503. Exceptions
            // thrown before the reply arrives are logged and answered with 401; those thrown
            // inside the reply callbacks are not caught here.
            try
            {
                string sessionId = string.Empty;
                var parameters = context.Request.QueryString;

                if (null != parameters["SessionId"])
                {
                    sessionId = parameters["SessionId"];
                }
                else
                {
                    context.SendHttpError(HttpStatusCode.Unauthorized);
                    return;
                }

                var getSessionInfoRequest = new GetWebSessionInfoByIdAction(sessionId, context.GetCallerId());
                m_getWebSessionInfoByIdPort.Post(getSessionInfoRequest);
                getSessionInfoRequest.ActivateChoice(m_portManager.Queue,
                    success => handler.OnProcess(context, result, getSessionInfoRequest.Result),
                    error => context.SendHttpError(HttpStatusCode.Unauthorized),
                    timeout => context.SendHttpError(HttpStatusCode.ServiceUnavailable));
            }
            catch (Exception ex)
            {
                Logger.TraceError("WebHttpStreamingserver.ValidateSession", ex);
                context.SendHttpError(HttpStatusCode.Unauthorized);
            }
        }
    }
}
