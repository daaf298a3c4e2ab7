using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Web;
using Lantedor.Diagnostics.Logging;
using Lantedor.Mobile.Common;
using Lantedor.Mobile.Common.Ccr;
using Lantedor.Mobile.Common.Messages;
using Lantedor.Mobile.Common.Messages.Web;
using Lantedor.Mobile.Database.Common;
using Lantedor.Mobile.Resources;

namespace Lantedor.Mobile.Net
{
    // The request router is used with the load balancer.
    public class RequestRouter
    {
        #region Constants

        internal const string RouteToParam = "RouteTo";

        #endregion

        #region Fields

        private readonly ILogger m_logger;
        private readonly string m_serverId;

        // Server ip address cache can live up to 30 minutes
        private readonly TimeSpan IPAddressCacheTimeToLive = TimeSpan.FromMinutes(30);

        // Ids are the server ids from the front end Mobile versions in this case
        private readonly ConcurrentDictionary<string, RoutingIPInfo> m_ipCache = new ConcurrentDictionary<string, RoutingIPInfo>();

        #endregion

        #region Constructor

        public RequestRouter(string serverId)
        {
            m_logger = GlobalLogManager.CreateInstanceLogger(this);
            
            m_serverId = serverId;
        }
        #endregion

        /// <summary>
        /// Called when we get the response back from the GetServerInstanceAction.
        /// </summary>
        /// <param name="context">Original http context</param>
        /// <param name="useSsl">Was the original uri use ssl</param>
        /// <param name="port">from config</param>
        /// <param name="serverId">Id of the original requested instance</param>
        /// <param name="serverInstance">Server instance with the ip info</param>
        private void OnGetServerInstanceActionReceived(HttpListenerContext context, bool useSsl, int port, string serverId, MobileServerInstance serverInstance)
        {
            RoutingIPInfo ipInfo;

            if(serverInstance == null || String.IsNullOrEmpty(serverInstance.IPAddress))
            {
                m_ipCache.TryRemove(serverId, out ipInfo);
                m_logger.TraceError("Unable to retrieve IPAddress for server id: {0}", serverId);
                context.SendHttpError(HttpStatusCode.InternalServerError);
                return;
            }

            if(m_logger.IsDebugEnabled)
                m_logger.TraceDebug("OnGetServerInstanceCommandReceived: Receive {0} for {1}", serverInstance.IPAddress, serverInstance.ServerId);
            
            ipInfo = new RoutingIPInfo(serverInstance.IPAddress, DateTime.UtcNow);

            // Add or update with the new ip
            m_ipCache.AddOrUpdate(serverId, ipInfo, (key, oldValue) => ipInfo);

            // Continue with the re-routing of the request
            ReRouteRequest(context, useSsl, port, serverInstance.ServerId, serverInstance.IPAddress);
        }

        /// <summary>
        /// Main entry point of the router.  Called from the HttpRequestTask.
        /// </summary>
        /// <param name="portManager">ccr port used to get information from other actors</param>
        /// <param name="context">current context</param>
        /// <param name="useSsl">Ssl configuration of the server</param>
        /// <param name="port">Port configuration of the server</param>
        /// <returns>true if don't have to do the work here, false otherwise</returns>
        public bool HandleRequest(IPortManager portManager, HttpListenerContext context, bool useSsl, int port)
        {
            // Validate parameters
            if(portManager == null)             throw new ArgumentNullException("portManager");
            if (context == null)                throw new ArgumentNullException("context");
            
            // This can some times contain the ?
            int index = context.Request.RawUrl.IndexOf('?');

            // There is no query string
            if(index == -1)
            {
                if(m_logger.IsDebugEnabled)
                    m_logger.TraceDebug("HandleRequest[{0}]: No parameters.", context.Request.RawUrl);
                return false;
            }
            
            // this is the one telling us where the request need to be routed... need to be *RouteTo=*
            var routeTo = HttpUtility.ParseQueryString(context.Request.RawUrl.Substring(index)).Get(RouteToParam);

            // The request can be without the RouteTo
            if(String.IsNullOrEmpty(routeTo))
            {
                if(m_logger.IsDebugEnabled)
                    m_logger.TraceDebug("HandleRequest[{0}]: RouteTo not define", context.Request.RawUrl);
                return false;
            }

            // When they are the same, nothing to do here
            if(String.Compare(m_serverId, routeTo, StringComparison.OrdinalIgnoreCase) == 0)
            {
                if(m_logger.IsDebugEnabled)
                    m_logger.TraceDebug("HandleRequest[{0}]: Same instance", context.Request.RawUrl);
                return false;
            }
            
            if (m_logger.IsDebugEnabled)
                m_logger.TraceDebug("HandleRequest[{0}]: Need routing to [{1}] ", context.Request.RawUrl, routeTo);

            RoutingIPInfo ipInfo = null;

            // if we already know where to go... let get it from the cache
            if (m_ipCache.TryGetValue(routeTo, out ipInfo))
            {
                if(ipInfo.Timestamp.Add(IPAddressCacheTimeToLive) < DateTime.UtcNow)
                {
                    if(m_logger.IsDebugEnabled)
                        m_logger.TraceDebug("HandleRequest[{0}]: Cache IP for {1} is too old... refreshing this one.", context.Request.RawUrl, routeTo);
                    m_ipCache.TryRemove(routeTo, out ipInfo);
                    ipInfo = null;
                }
                else if (m_logger.IsDebugEnabled) 
                    m_logger.TraceDebug("HandleRequest[{0}]: Get IP {1} from cache.", context.Request.RawUrl, ipInfo.IPAddress);
            }
            
            if(ipInfo == null)
            {
                // we have no idea where to route... get help here
                if(m_logger.IsDebugEnabled)
                    m_logger.TraceDebug("HandleRequest[{0}]: Calling GetServerInstance for {1}", context.Request.RawUrl, routeTo);

                // First get ip address from the database then route to the right instance
                var action = new GetServerInstanceAction(routeTo);
                portManager.Get<GetServerInstanceAction>().Post(action);
                action.ActivateChoiceIgnoreTimeout(
                    portManager.Queue,
                    (result) => OnGetServerInstanceActionReceived(context, useSsl, port, routeTo, result), 
                    (error) => OnGetServerInstanceActionReceived(context, useSsl, port, routeTo, null)
                    );
            }
            else
                // we just have to re-route the request without getting an answer
                ReRouteRequest(context, useSsl, port, routeTo, ipInfo.IPAddress);
            return true;
        }

        /// <summary>
        /// Async function called when we got the first http answer from the target instance
        /// </summary>
        /// <param name="result">http answer from re-routing</param>
        private void FinishWebRequest(IAsyncResult result)
        {
            var state = (RoutingRequestState)result.AsyncState;
            var webRequest = state.Request;
            HttpWebResponse webResponse = null;

            try
            {
                // this is the answer received from the first call to send the request
                webResponse = (HttpWebResponse)webRequest.EndGetResponse(result);
            }
            catch (Exception x)
            {
                var webException = x as WebException;
                if (webException != null && webException.Response is HttpWebResponse)
                    webResponse = (HttpWebResponse)webException.Response;
                else
                {
                    m_logger.TraceError(x, "FinishWebRequest - EndGetResponse error");
                    state.Context.SendHttpError(HttpStatusCode.InternalServerError);
                    return;
                }
            }

            // make sure we can construct and send the real answer to the original caller
            try
            {
                // deal with the authentication cookie
                if (webResponse.Headers.AllKeys.Contains("Set-Cookie"))
                    foreach (var cookie in webResponse.Headers.GetValues("Set-Cookie"))
                        state.Context.Response.AppendHeader("Set-Cookie", cookie);

                // deal with the cache control
                if (webResponse.Headers.AllKeys.Contains("Cache-Control"))
                    state.Context.Response.AddHeader("Cache-Control", webResponse.Headers["Cache-Control"]);

                // deal with the cache control
                if (webResponse.Headers.AllKeys.Contains(HttpResponseHeader.Expires.ToString()))
                    state.Context.Response.AddHeader(HttpResponseHeader.Expires.ToString(), webResponse.Headers[HttpResponseHeader.Expires.ToString()]);

                // deal with the mobile server
                if (webResponse.Headers.AllKeys.Contains("Mobile-Server"))
                    state.Context.Response.AddHeader("Mobile-Server", webResponse.Headers["Mobile-Server"]);

                state.Context.Response.AddHeader("Mobile-RequestRouter", m_serverId);
                    
                // deal with the error case (may have more to deal here)
                state.Context.Response.StatusCode = (int)webResponse.StatusCode;
                state.Context.Response.StatusDescription = webResponse.StatusDescription;
                state.Context.Response.ContentType = webResponse.ContentType;

                // make sure we configure the proper lenght, if not other proxy will cut our stream early
                if (webResponse.ContentLength >= 0)
                    state.Context.Response.ContentLength64 = webResponse.ContentLength;

                // be the sneaky proxy and send back the data on the wire just as we receive it.
                byte[] data;
                using (var reader = new BinaryReader(webResponse.GetResponseStream()))
                {
                    if (webResponse.ContentLength >= 0)
                        data = reader.ReadBytes((int)webResponse.ContentLength);
                    else
                        using (var buffer = new MemoryStream())
                        {
                            reader.BaseStream.CopyTo(buffer);
                            data = buffer.ToArray();
                        }
                }

                // make a new async call to send the real stream to the caller
                state.Context.Response.OutputStream.BeginWrite(data, 0, data.Length, FinishWebResponse, state);
            }
            catch (Exception x)
            {
                m_logger.TraceError(x, "FinishWebRequest - Build response error");
                webResponse.Close();
                try
                {
                    state.Context.SendHttpError(HttpStatusCode.InternalServerError);
                }
                catch (Exception e)
                {
                    m_logger.TraceDebug(e, "FinishWebRequest - Send error response failed");
                    state.Context.Response.Abort();
                }
            }
        }

        /// <summary>
        /// When all the data has been sent to the caller... close the http context.
        /// </summary>
        /// <param name="result"></param>
        private void FinishWebResponse(IAsyncResult result)
        {
            var state = (RoutingRequestState)result.AsyncState;
            var context = state.Context;
            try
            {
                context.Response.OutputStream.EndWrite(result);
            }
            catch (Exception e)
            {
                m_logger.TraceDebug(e, "AsyncEndWrite Error.");
            }

            context.Response.OutputStream.Flush();
            context.Response.Close();
        }

        /// <summary>
        /// Remove the routeTo parameter before re-sending to the proper instance.
        /// </summary>
        /// <param name="currentPageUrl">Original page request</param>
        /// <returns>New string without the routeTo</returns>
        private string RemoveRouteToParameter(string currentPageUrl)
        {
            var page = currentPageUrl.IndexOf('?') >= 0 ? currentPageUrl.Substring(0, currentPageUrl.IndexOf('?')) : currentPageUrl;
            var queryString = currentPageUrl.IndexOf('?') >= 0 ? currentPageUrl.Substring(currentPageUrl.IndexOf('?')) : null;

            var parametersList = HttpUtility.ParseQueryString(queryString);
            parametersList.Remove(RouteToParam);
            if (parametersList.Count != 0)
                return String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}?{1}", page, parametersList);
            else
                return page;
        }

        /// <summary>
        /// Send the request to the right server.
        /// </summary>
        /// <param name="context">Original http context</param>
        /// <param name="useSsl">Was the original uri use ssl</param>
        /// <param name="port">from config</param>
        /// <param name="serverId">Id of the original requested instance</param>
        /// <param name="ipAddress">Server instance ip address from the database</param>
        private void ReRouteRequest(HttpListenerContext context, bool useSsl, int port, string serverId, string ipAddress)
        {
            // new remove the uri
            string url = String.Format(System.Globalization.CultureInfo.InvariantCulture,
                                   "{0}://{1}:{2}{3}", useSsl ? "https" : "http", ipAddress, port, RemoveRouteToParameter(context.Request.RawUrl));

            // the response might be a little slow... just deal with any type of error
            try
            {
                // build the web request to the target
                var webRequest = (HttpWebRequest)WebRequest.Create(url);
                // The farm member answers at its IP address with its own, often self-signed,
                // certificate: it is accepted for this request only, not for the whole process.
                webRequest.ServerCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) => true;
                webRequest.Method = context.Request.HttpMethod;
                if (context.Request.Headers.AllKeys.Contains(HttpRequestHeader.Accept.ToString()))
                    webRequest.Accept = context.Request.Headers[HttpRequestHeader.Accept.ToString()];
                if (context.Request.Headers.AllKeys.Contains(HttpRequestHeader.Cookie.ToString()))
                    webRequest.Headers.Set(HttpRequestHeader.Cookie.ToString(), context.Request.Headers[HttpRequestHeader.Cookie.ToString()]);
                if (context.Request.Headers.AllKeys.Contains(HttpRequestHeader.Authorization.ToString()))
                    webRequest.Headers.Set(HttpRequestHeader.Authorization.ToString(), context.Request.Headers[HttpRequestHeader.Authorization.ToString()]);

                // on a post case we have to deal with the body too...
                if (context.Request.HttpMethod == "POST")
                {
                    webRequest.AllowAutoRedirect = false;   // not sure if we have to set this to false
                    if (context.Request.Headers.AllKeys.Contains("Content-Length"))
                        webRequest.ContentLength = context.Request.ContentLength64;
                    if (context.Request.Headers.AllKeys.Contains("Content-Type"))
                        webRequest.ContentType = context.Request.ContentType;
                    using (var reader = new BinaryReader(context.Request.InputStream))
                    using (var writer = new BinaryWriter(webRequest.GetRequestStream()))
                        writer.Write(reader.ReadBytes((int)context.Request.ContentLength64));
                }

                // keep information to the async context we give to the task.
                var requestState = new RoutingRequestState(context, webRequest);
                webRequest.BeginGetResponse(FinishWebRequest, requestState);
            }
            catch (Exception x)
            {
                RoutingIPInfo info;
                m_ipCache.TryRemove(serverId, out info);
                m_logger.TraceError(x, "Unable to re-route the request to server id: {0}.  URL:{1}", serverId, context.Request.RawUrl);
                context.SendHttpError(HttpStatusCode.InternalServerError);
            }
        }
    }

    /// <summary>
    /// Contains the information we keep in our ip cache.
    /// </summary>
    public class RoutingIPInfo
    {
        public string IPAddress { get; private set; }
        public DateTime Timestamp { get; private set; }

        public RoutingIPInfo(string ipAddress, DateTime timestamp)
        {
            IPAddress = ipAddress;
            Timestamp = timestamp;
        }
    }

    /// <summary>
    /// Information we need to keep in memory when we are doing the re-route,
    /// this object must **NOT BE RESUSED** as many time as we need.
    /// </summary>
    public class RoutingRequestState
    {
        public HttpListenerContext Context { get; private set; }
        public HttpWebRequest Request { get; private set; }

        public RoutingRequestState (HttpListenerContext context, HttpWebRequest request)
        {
            Context = context;
            Request = request;
        }
    }

}
