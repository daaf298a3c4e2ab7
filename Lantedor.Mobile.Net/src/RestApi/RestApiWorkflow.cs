/*
 * Runs an HTTP REST endpoint whose commands are found by reflection, built as sub-workflows and
 * reached through URI templates. The constructor collects the command types. Initialize reads the
 * configurations, creates the commands and fills a plain and a secured template matcher. Activate
 * takes the port references and activates each command, and Start opens the listener, so the calls
 * go Initialize, Activate, Start. Each request may first be handed to the request router;
 * otherwise plain templates are tried before secured ones, and a secured handler runs only after a
 * session is resolved from Basic credentials or a SessionId header.
 */
using Lantedor.Mobile.Common.Configuration;
using Lantedor.Mobile.Common.Messages;
using Lantedor.Mobile.Net.SDL;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Net;
using System.Reflection;
using Lantedor.Mobile.Common;
using Lantedor.Mobile.Common.Ccr;
using Lantedor.Mobile.Common.Security;

namespace Lantedor.Mobile.Net.RestApi
{
	/// <summary>
	/// Workflow that handle requests using Rest api
	/// </summary>
    public sealed class RestApiWorkflow : WorkflowBase
	{
		#region Constants

		/// <summary>
		/// The trailing space is part of the prefix, so the value "SessionId abc" yields the
		/// session id "abc" after the Substring in ValidateSession.
		/// </summary>
		private const string HeaderSessionId = "SessionId ";
		private const string LoggerName = "RestApiWorkflow";

		#endregion

		#region Private fields

		/// <summary>
		/// Receives exceptions raised while a request's CausalityScope is active; OnCausality
		/// consumes them so that the failing client still gets an answer.
		/// </summary>
		private readonly MessagePort<Exception> m_causalityPort = new MessagePort<Exception>();
		/// <summary>
		/// Holds only the wrappers whose object implements ISubWorkflow. These are the ones that
		/// receive Initialize, Activate, configuration updates and disposal.
		/// </summary>
		private readonly List<CommandWrapper> m_commands = new List<CommandWrapper>();
		private RestApiConfiguration m_configuration;
		private bool m_disposed;
		private readonly MessagePort<GeneralOptionsConfiguration> m_generalOptionsConfigChangedPort = new MessagePort<GeneralOptionsConfiguration>();
		private GeneralOptionsConfiguration m_generalOptionsConfiguration;
		private MessagePort<GetMobileSessionByIdAction> m_getSessionByIdPort;
		private MessagePort<GetMobileSessionByUserAction> m_getSessionByUserPort;
		private readonly MessagePort<HttpStreamingConfiguration> m_httpStreamingConfigChangedPort = new MessagePort<HttpStreamingConfiguration>();
		private MessagePort<HttpErrorNotification> m_httpErrorNotificationPort;
		private HttpListener m_httpListener;
		private HttpStreamingConfiguration m_httpStreamingConfiguration;
		private MessageQueue m_queue;
		private readonly MessagePort<RestApiConfiguration> m_restApiConfigPort = new MessagePort<RestApiConfiguration>();
		/// <summary>
		/// Holds templates of ISecuredCommandHandler commands; a match here goes through session
		/// validation before the handler runs.
		/// </summary>
		private readonly UriTemplateMatcher m_securedUriTemplates = new UriTemplateMatcher();
		/// <summary>
		/// Set once any secured template is added, so OnNewConnection skips secured matching
		/// entirely when no secured command exists.
		/// </summary>
		private bool m_securedUriTemplatesHasElements;
		private MessagePort<UpdateHealthMonitor> m_updateHealthMonitorPort;
		/// <summary>
		/// Holds templates of ICommandHandler commands; these are matched first and need no
		/// session.
		/// </summary>
		private readonly UriTemplateMatcher m_uriTemplates = new UriTemplateMatcher();
		private bool m_uriTemplatesHasElements;
		private RequestRouter m_requestRouter;
		private IPortManager m_portManager;

		#endregion

		/// <summary>
		/// Port notified of configuration changes, used by unit tests
		/// </summary>
		internal static MessagePort<object> UnitTestNotificationPort { get; set; }

		#region Constructors and Desctructors

		/// <summary>
		/// Initializes a new instance of the <see cref="RestApiWorkflow" /> class.
		/// </summary>
		public RestApiWorkflow()
			:base(LoggerName)
		{
			// Discovery runs here so that SubWorkflowTypes is filled before Initialize; its
			// internal setter lets another list replace it before then.
			GetSubWorkflowTypesByReflection();
		}

		protected override void Dispose(bool disposing)
		{
			// The flag makes repeated calls harmless; Stop calls Dispose, so Stop followed by a
			// later Dispose does nothing the second time.
			if (!m_disposed)
			{
				if (disposing)
				{
					// The listener is closed first, so it stops accepting requests before the
					// commands behind it are disposed.
					StopHttpListener();

				    foreach (CommandWrapper cmdWrapper in m_commands)
				    {
				        var disposableCommand = cmdWrapper.Command as IDisposable;
				        if (disposableCommand != null)
				        {
				            disposableCommand.Dispose();
				        }
				    }
				    // Once cleared, later configuration fan-outs and Activate loops iterate
				    // nothing.
				    m_commands.Clear();
				}
				m_disposed = true;
				base.Dispose(disposing);
			}
		}

		#endregion

		#region Members

		#region Activation

		/// <summary>
		/// Runs for any exception posted to m_causalityPort from work done inside a request's
		/// causality scope.
		/// </summary>
		private void OnCausality(Exception error)
		{
			Logger.TraceError(error);
			DebuggerHelper.Break();

			// The causality Tag is the HttpListenerContext given to the scope in OnNewConnection,
			// so the failed request is answered with 500; with no active causality the error is
			// only logged.
			CausalityScope<HttpListenerContext> causality = MessageDispatcher.GetActiveCausality<HttpListenerContext>();
			if (causality != null)
			{
				Logger.TraceInformation("  ..Causality: " + causality.Name);
				SendHttpErrorAndPostNotification(causality.Tag, HttpStatusCode.InternalServerError);
			}
		}

		/// <summary>
		/// Only the ListeningPort flag drives the listener: true to true restarts it so that a new
		/// Port or UseSsl takes effect, true to false stops it, false to true starts it, and false
		/// to false leaves it alone.
		/// </summary>
		private void OnConfigurationChanged(RestApiConfiguration newConfig)
		{
			// Check for listening port config change
			bool oldlisteningPort = m_configuration.ListeningPort;
			// Stored before any restart because StartHttpListener reads Port and UseSsl from
			// m_configuration.
			m_configuration = newConfig;
			if (oldlisteningPort &&
					(newConfig.ListeningPort))
			{
				// From true to true
				StopHttpListener();
				StartHttpListener();
			}
			else if (oldlisteningPort &&
								(!newConfig.ListeningPort))
			{
				// From true to false
				StopHttpListener();
			}
			else if (!oldlisteningPort &&
								(newConfig.ListeningPort))
			{
				// From false to true
				StartHttpListener();
			}

			if (UnitTestNotificationPort != null)
			{
				UnitTestNotificationPort.Post(newConfig);
			}
		}

		private void OnGeneralOptionsConfigurationChanged(GeneralOptionsConfiguration newConfig)
		{
			// The fan-out is skipped when the new options equal the stored ones, but the stored
			// value is still replaced below.
			if (!m_generalOptionsConfiguration.Equals(newConfig)) //Ignore config update if nothing changed
			{
				foreach (CommandWrapper cmdWrapper in m_commands)
				{
					var configModifiable = cmdWrapper.Command as IConfigChangedHandler<GeneralOptionsConfiguration>;
					if (configModifiable != null)
					{
						configModifiable.OnConfigurationChanged(newConfig);
					}
				}
			}

			m_generalOptionsConfiguration = newConfig;   
		}

		private void OnHttpStreamingConfigurationChanged(HttpStreamingConfiguration newConfig)
		{
			// Unlike the general options, this fan-out happens on every update, even an identical
			// one.
			foreach (CommandWrapper cmdWrapper in m_commands)
			{
				var configModifiable = cmdWrapper.Command as IConfigChangedHandler<HttpStreamingConfiguration>;
				if (configModifiable != null)
				{
					configModifiable.OnConfigurationChanged(newConfig);
				}

			}
			m_httpStreamingConfiguration = newConfig;
            // These are static flags, so they change serialization for the whole process; each is
            // the inverse of the matching Disable option.
            SerializationHelper.ConfigAllowsH264 = !m_httpStreamingConfiguration.DisableH264Streaming;
            SerializationHelper.ConfigAllowsMjpeg = !m_httpStreamingConfiguration.DisableMjpegStreaming;

			if (UnitTestNotificationPort != null)
			{
				UnitTestNotificationPort.Post(newConfig);
			}
		}
		#endregion

		#region HttpListener
		/// <summary>
		/// This is the BeginGetContext callback; it re-arms the accept loop before handling the
		/// current request, so a slow request does not block new connections.
		/// </summary>
		private void OnNewConnection(IAsyncResult asyncResult)
		{
			// The listener comes from AsyncState rather than m_httpListener, so a callback from a
			// listener that was stopped and replaced checks its own instance.
			var listener = (HttpListener) asyncResult.AsyncState;

			// Stopping and disposing the listener or its context (asnyclock on HttpWebRequest) result in an
			// InvalidOperationException. This means that we won't accept any new requests anymore.
			if (!listener.IsListening)
			{
				// A stopped listener is not re-armed, which ends its accept loop.
				return;
			}
			// Declared outside the try so the catch blocks can answer the client; it stays null if
			// EndGetContext throws, and SendHttpErrorAndPostNotification ignores null.
			HttpListenerContext context = null;
			try
			{
				// Process new requests first to ensure correct overall functioning
				listener.BeginGetContext(OnNewConnection, listener);

				// Get context of current request
				context = listener.EndGetContext(asyncResult);
				
				//Forward it to gsaas if it is not for this server
				if (m_requestRouter.HandleRequest(m_portManager, context, m_configuration.UseSsl, m_configuration.Port))
				{
					// True means the router has taken the request, so no local matching or
					// response happens.
					return;
				}

				// While this scope is active, an exception from the handler work reaches
				// m_causalityPort tagged with this context, letting OnCausality reply 500.
				using (var causality = new CausalityScope<HttpListenerContext>(context.Request.Url.ToString(), m_causalityPort, context))
				{
                    // Search for command matching the url if there is at least one command registered that handle ICommandHandler
                    if (m_uriTemplatesHasElements)
                    {
                        UriTemplateMatch result = m_uriTemplates.MatchSingle(context.Request.Url);
                        if (result != null)
                        {
                            var cmdWrapper = (CommandWrapper)result.Data;
                            // ValidateContentType has already sent 406 when it returns false, so
                            // only returning is left.
                            if (!ValidateContentType(context, cmdWrapper.AcceptedContentTypes)) return;
                            var handler = (ICommandHandler)cmdWrapper.Command;
                            // Plain handlers write their own response and get no authentication
                            // from this class.
                            handler.Process(context, result);
                            return;
                        }
                    }

					// Search for command matching the url if there is at least one command registered that handle ISecuredCommandHandler
					if (m_securedUriTemplatesHasElements)
					{
						UriTemplateMatch securedResult = m_securedUriTemplates.MatchSingle(context.Request.Url);
						if (securedResult != null)
						{
							var securedCmdWrapper = (CommandWrapper)securedResult.Data;
							if (!ValidateContentType(context, securedCmdWrapper.AcceptedContentTypes)) return;
							var securedHandler = (ISecuredCommandHandler)securedCmdWrapper.Command;
							// The response is written later by ValidateSession's continuations or
							// by the handler they invoke.
							ValidateSession(context, securedResult, securedHandler);
							return;
						}
					}
				}

				// Not found
				Logger.TraceWarning("The requested Rest command was not found: " + context.Request.Url);
				// Reached when neither matcher has a matching template, including when both are
				// empty.
				SendHttpErrorAndPostNotification(context, HttpStatusCode.NotFound);
			}
			catch (HttpListenerException httpListenerException)
			{
				Logger.TraceWarning(httpListenerException, "HttpListenerException while receiving HTTP connection ErrorCode=" + httpListenerException.ErrorCode);

				// The error code below is fired when server is shutting down but a client is still connected
				DebuggerHelper.Break();

				// Send an http error to the client
				if (context != null)
				{
					// A listener error is answered with a server error.
					SendHttpErrorAndPostNotification(context, HttpStatusCode.InternalServerError);
				}
			}
			catch (Exception ex)
			{
				// Any other failure ends in 500, but only when a context was obtained before the
				// exception.
				Logger.TraceError(ex, "Exception while receiving HTTP connection");

				// The error code below is fired when server is shutting down but a client is still connected
				DebuggerHelper.Break();

				// Send an http error to the client
				SendHttpErrorAndPostNotification(context, HttpStatusCode.InternalServerError);
			}
		}
        public static bool ValidateContentType(HttpListenerContext context, string[] acceptedContentTypes)
        {
            if (context.Request.AcceptTypes != null)
            {
                foreach (string accept in context.Request.AcceptTypes)
                {
                    foreach (var acceptedContentType in acceptedContentTypes)
                    {
                        if (accept.Contains(acceptedContentType))
                        {
                            return true;
                        }
                    }

                    if (accept == "*/*")
                    {
                        return true;
                    }
                }
            }
            context.SendHttpError(HttpStatusCode.NotAcceptable);
            return false;
        }

	    #endregion

		#region WorkflowBase implementation
		/// <summary>
		/// Start posts to m_updateHealthMonitorPort and request handling uses the session ports, so
		/// both depend on the references taken here.
		/// </summary>
		public override void Activate(IPortManager ports)
		{
			// Get port references
			m_getSessionByUserPort = ports.Get<GetMobileSessionByUserAction>();
			m_getSessionByIdPort = ports.Get<GetMobileSessionByIdAction>();
			m_updateHealthMonitorPort = ports.Get<UpdateHealthMonitor>();
			m_httpErrorNotificationPort = ports.Get<HttpErrorNotification>();
			m_queue = ports.Queue;

			#region Activate and handles exceptions
			MessageDispatcher.ActivateHandler(ports.Queue, m_causalityPort, OnCausality);
			#endregion

			#region Activate and handles configuration and unit tests notifications
			MessageDispatcher.ActivateExclusiveHandlers(ports.Queue, MessageHandler.Set<RestApiConfiguration>(m_restApiConfigPort, OnConfigurationChanged));
		    MessageDispatcher.ActivateExclusiveHandlers(ports.Queue, MessageHandler.Set<GeneralOptionsConfiguration>(m_generalOptionsConfigChangedPort, OnGeneralOptionsConfigurationChanged));
            MessageDispatcher.ActivateExclusiveHandlers(ports.Queue, MessageHandler.Set<HttpStreamingConfiguration>(m_httpStreamingConfigChangedPort, OnHttpStreamingConfigurationChanged));
			#endregion

			// Commands are activated with the same port manager, after the workflow's own handlers
			// are registered.
			foreach (CommandWrapper cmdWrapper in m_commands)
			{
				cmdWrapper.Command.Activate(ports);
			}
		}

		/// <summary>
		/// Each GetAndRegister returns the current configuration and registers a port that later
		/// receives its changes, which Activate then wires to the Changed handlers.
		/// </summary>
		public override void Initialize(IConfigurationManager config, IPortManager ports)
		{
			this.m_portManager = ports;
			// Register to configuration service to get RestApiConfiguration
			m_configuration = config.GetAndRegister<RestApiConfiguration>(m_restApiConfigPort);
            m_generalOptionsConfiguration = config.GetAndRegister<GeneralOptionsConfiguration>(m_generalOptionsConfigChangedPort);
            m_httpStreamingConfiguration = config.GetAndRegister<HttpStreamingConfiguration>(m_httpStreamingConfigChangedPort);
            SerializationHelper.ConfigAllowsH264 = !m_httpStreamingConfiguration.DisableH264Streaming;
            SerializationHelper.ConfigAllowsMjpeg = !m_httpStreamingConfiguration.DisableMjpegStreaming;
			// The router is built from this server-farm instance's id and consulted for every
			// request in OnNewConnection.
			m_requestRouter = new RequestRouter(config.GetConfiguration<ServerFarmConfiguration>().InstanceId);
			// Must run before the loop below because it fills m_commands.
			CreateCommandHandlers();

			foreach (CommandWrapper cmdWrapper in m_commands)
			{
				cmdWrapper.Command.Initialize(m_configuration, ports);
			}

			if (!m_uriTemplates.IsReadOnly)
			{
				var uri = new Uri(string.Format(CultureInfo.InvariantCulture, "http://localhost:{0}/", m_configuration.Port));
				m_uriTemplates.BaseAddress = uri;
			    m_securedUriTemplates.BaseAddress = uri;
			}

			// Send initial general options configuration config change to handlers
			foreach (CommandWrapper cmdWrapper in m_commands)
			{
                var configModifiableGeneralOptions = cmdWrapper.Command as IConfigChangedHandler<GeneralOptionsConfiguration>;
			    var configModifiableHttpStreaming = cmdWrapper.Command as IConfigChangedHandler<HttpStreamingConfiguration>;

			    if (configModifiableGeneralOptions != null)
			    {
			        configModifiableGeneralOptions.OnConfigurationChanged(m_generalOptionsConfiguration);
			    }
                if (configModifiableHttpStreaming != null)
			    {
			        configModifiableHttpStreaming.OnConfigurationChanged(m_httpStreamingConfiguration);
			    }
			}
		}

		public override void Start()
		{
			// With no listening port there is nothing to fail, so health is reported Good
			// directly; otherwise StartHttpListener reports Good or Error.
			if (m_configuration.ListeningPort)
			{
				StartHttpListener();
			}
			else
			{
				m_updateHealthMonitorPort.Post(new UpdateHealthMonitor(new HealthData(HealthDataId.RestApiPort, HealthState.Good)));
			}
		}

		public override void Stop()
		{
			// Stopping disposes the listener and every disposable command, and it clears the
			// command list.
			Dispose();
		}
		#endregion

		#region HTTP Listener

		internal static string GenerateHttpListenerUrl(bool useSsl, int port, string normalizedBaseUri)
		{
			return String.Format(CultureInfo.InvariantCulture, "{0}://+:{1}/{2}", useSsl ? "https" : "http", port, normalizedBaseUri);
		}

		/// <summary>
		/// Chosen per request: Basic only when the Authorization header starts with "basic" in any
		/// case, otherwise Anonymous, so SessionId headers reach ValidateSession as they are and
		/// context.User is set only on the Basic path.
		/// </summary>
		private static AuthenticationSchemes OnAuthenticationScheme(HttpListenerRequest request)
		{
			// [GSC-12630]
			string authorization = request.Headers["Authorization"];

			if (!String.IsNullOrEmpty(authorization) && authorization.StartsWith("basic", StringComparison.OrdinalIgnoreCase))
			{
				return AuthenticationSchemes.Basic;
			}

			return AuthenticationSchemes.Anonymous;
		}

		#region Commands

        /// <summary>
        /// The set of sub-workflows capable of inserting themselves in the RestApiWorkflow
        /// </summary>
	    internal Type[] SubWorkflowTypes { get; set; }

	    /// <summary>
	    /// Each discovered type has exactly one CommandAttribute, so index 0 is its attribute. Its
	    /// template is prefixed with "gscmapi/" to match the listener prefix, and the instance
	    /// comes from the parameterless constructor.
	    /// </summary>
	    private void CreateCommandHandlers()
		{
			Logger.TraceDebug("Creating command handlers");

			foreach (Type type in SubWorkflowTypes)
			{
				var commandAttribute = (CommandAttribute)type.GetCustomAttributes(typeof(CommandAttribute), false)[0];
				var uri = new UriTemplate("gscmapi/" + commandAttribute.RestApiTemplate);
				var commandObj = Activator.CreateInstance(type);
				var subWorkflow = commandObj as ISubWorkflow<RestApiConfiguration>;
				// The wrapper carries the ContentTypes that ValidateContentType checks; it is
				// registered in the matchers whether or not the object is a sub-workflow.
				var commandWrapper = new CommandWrapper(subWorkflow, commandAttribute);

				// Sub-command implements subworkflow
				if (subWorkflow != null)
				{
					m_commands.Add(commandWrapper);
				}

				// Command implement ICommandHandler
				var pair = new KeyValuePair<UriTemplate, object>(uri, commandWrapper);
				// A type implementing both handler interfaces is added to both matchers, and
				// OnNewConnection tries the plain one first.
				if (commandObj is ICommandHandler)
				{
					m_uriTemplates.KeyValuePairs.Add(pair);
					m_uriTemplatesHasElements = true;
				}
				if (commandObj is ISecuredCommandHandler)
				{
					m_securedUriTemplates.KeyValuePairs.Add(pair);
					m_securedUriTemplatesHasElements = true;
				}
			}
		}

	    /// <summary>
	    /// For test visibility, get the sets of sub-workflows types
	    /// </summary>
	    private void GetSubWorkflowTypesByReflection()
	    {
	        // Only types in this assembly that declare exactly one CommandAttribute directly are
	        // collected.
	        List<Type> subWorkflowTypes = new List<Type>();
            foreach (Type type in Assembly.GetExecutingAssembly().GetTypes())
	        {
                var attributes = type.GetCustomAttributes(typeof(CommandAttribute), false);
	            if (attributes != null && attributes.Length == 1)
	            {
	                subWorkflowTypes.Add(type);
	            }
	        }
            SubWorkflowTypes = subWorkflowTypes.ToArray();
	    }

		/// <summary>
		/// It is stored as the Data of each template pair and cast back in OnNewConnection to reach
		/// the command and its content types.
		/// </summary>
		private class CommandWrapper
		{
			internal string[] AcceptedContentTypes { get; private set; }
		    internal ISubWorkflow<RestApiConfiguration> Command { get; private set; }

			internal CommandWrapper(ISubWorkflow<RestApiConfiguration> command, CommandAttribute attribute)
			{
				Command = command;
				AcceptedContentTypes = attribute.ContentTypes;
			}
		}

		#endregion

		#region Http Context
		private void SendHttpErrorAndPostNotification(HttpListenerContext context, HttpStatusCode code)
		{
			// A null context comes from a failure before EndGetContext returned; there is no
			// client to answer.
			if (context == null)
			{
				return;
			}

			// Only codes for which IsPostNeeded is true are reported, with the raw URL and the
			// client's IP address.
			if (HttpErrorNotification.IsPostNeeded(code))
			{
				m_httpErrorNotificationPort.Post(new HttpErrorNotification(code, context.Request.RawUrl, context.Request.RemoteEndPoint.Address.ToString()));
			}

			context.SendHttpError(code);
		}
		#endregion

		#region Http connection
		/// <summary>
		/// Starts the HTTP listener
		/// </summary>
		private void StartHttpListener()
		{
			try
			{
				// The "gscmapi/" prefix matches the prefix given to every command template.
				string url = GenerateHttpListenerUrl(m_configuration.UseSsl, m_configuration.Port, "gscmapi/");

				m_httpListener = new HttpListener();
				m_httpListener.Start();

				m_httpListener.AuthenticationSchemeSelectorDelegate += OnAuthenticationScheme;
				m_httpListener.Prefixes.Add(url);

				// Starts the accept loop, passing the listener as state so OnNewConnection can
				// check that same instance.
				m_httpListener.BeginGetContext(OnNewConnection, m_httpListener);
				m_updateHealthMonitorPort.Post(new UpdateHealthMonitor(new HealthData(HealthDataId.RestApiPort, HealthState.Good)));
				Logger.TraceInformation("Listening on {0}", url);

				Trace.WriteLine("Listening on " + url);
			}
			catch (HttpListenerException ex)
			{
				Trace.WriteLine("Listening HttpListenerException " + ex);

				// Failures are reported as Error to the health monitor, and the partly built
				// listener is disposed.
				m_updateHealthMonitorPort.Post(new UpdateHealthMonitor(new HealthData(HealthDataId.RestApiPort, HealthState.Error, ex.GetErrorMessage())));
				StopHttpListener();
			}
			catch (Exception ex)
			{
				Trace.WriteLine("Listening Exception " + ex);

				m_updateHealthMonitorPort.Post(new UpdateHealthMonitor(new HealthData(HealthDataId.RestApiPort, HealthState.Error, new LanguageResourceInfo(228, ex.Message))));
				StopHttpListener();
			}
		}

		/// <summary>
		/// Stops http listener
		/// </summary>
		private void StopHttpListener()
		{
			if (m_httpListener != null)
			{
				Trace.WriteLine("StopHttpListener");
				// The field is set to null afterwards, so further calls do nothing. A pending
				// BeginGetContext callback then finds IsListening false and stops.
				m_httpListener.AuthenticationSchemeSelectorDelegate -= OnAuthenticationScheme;
				((IDisposable)m_httpListener).Dispose();
				m_httpListener = null;
			}
		}
		#endregion

		#endregion

		#region Login
		/// <summary>
		/// Used when the listener authenticated with Basic: the trimmed user name and the password
		/// are sent for a session lookup. The choice then runs on m_queue: success calls the
		/// handler with the session, MobileStoreException gives 401, and Timeout gives 503.
		/// </summary>
		private void ValidateBasicAuthentication(HttpListenerContext context, UriTemplateMatch result, ISecuredCommandHandler handler)
		{
			// Basic login && password
			var user = (HttpListenerBasicIdentity)context.User.Identity;

			string sessionUser = user.Name;
			if (sessionUser != null)
			{
				sessionUser = sessionUser.Trim();
			}
			var requestByUser = new GetMobileSessionByUserAction(sessionUser,
																			new PasswordString(user.Password, false), context.GetCallerId());
			m_getSessionByUserPort.Post(requestByUser);
			requestByUser.ActivateChoice(m_queue,
					success =>
					{
						handler.OnProcess(context, result, requestByUser.Result);
					},
					(MobileStoreException error) =>
					{
						SendHttpErrorAndPostNotification(context, HttpStatusCode.Unauthorized);
					},
					(Timeout timeout) =>
					{
						SendHttpErrorAndPostNotification(context, HttpStatusCode.ServiceUnavailable);
					});
		}

		/// <summary>
		/// Two routes lead to a session: a Basic identity set by the listener, or a "SessionId "
		/// header. An empty header gets 401 with a Basic challenge so that browsers prompt for
		/// credentials, and any other header gets 401 without a challenge.
		/// </summary>
		private void ValidateSession(HttpListenerContext context, UriTemplateMatch result, ISecuredCommandHandler handler)
		{
			// http://localhost/gscmapi/config/events?$filter=EventType eq 'CarDetected'
			// Authorization SessionId 4f32ea4f-af69-43a3-b0f8-b6716fd8aa9a

			if (context.User != null)
			{
				// IIS Basic authentication
				ValidateBasicAuthentication(context, result, handler);
				return;
			}

			// [GSC-12630] [GSC-9572]
			string authorization = context.Request.Headers["Authorization"];

			// Chrome login
			if (String.IsNullOrEmpty(authorization))
			{
				context.Response.AddHeader("WWW-Authenticate", @"Basic Realm=""Lantedor""");
				SendHttpErrorAndPostNotification(context, HttpStatusCode.Unauthorized);
				return;
			}
			if (!authorization.StartsWith(HeaderSessionId, StringComparison.OrdinalIgnoreCase))
			{
				SendHttpErrorAndPostNotification(context, HttpStatusCode.Unauthorized);
				return;
			}
			// For example, "SessionId 4f32ea4f-..." yields "4f32ea4f-..."; nothing is trimmed, so
			// extra spaces stay in the id.
			string sessionId = authorization.Substring(HeaderSessionId.Length);

			var requestById = new GetMobileSessionByIdAction(sessionId, context.GetCallerId());
			m_getSessionByIdPort.Post(requestById);
			// The continuations map outcomes as on the Basic path: success runs the handler, a
			// store error gives 401 and a timeout gives 503.
			requestById.ActivateChoice(m_queue,
					success =>
					{
						handler.OnProcess(context, result, requestById.Result);
					},
					(MobileStoreException error) =>
					{
						SendHttpErrorAndPostNotification(context, HttpStatusCode.Unauthorized);
					},
					(Timeout timeout) =>
					{
						SendHttpErrorAndPostNotification(context, HttpStatusCode.ServiceUnavailable);
					});
		}

		#endregion
		#endregion
	}
}
