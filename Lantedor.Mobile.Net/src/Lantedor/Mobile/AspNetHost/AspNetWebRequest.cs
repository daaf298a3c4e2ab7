/*
 * Wraps one HttpListener request so it can be handed, by remoting, into the ASP.NET application
 * domain: AspNetHandlerVirtualFolder.OnHandleRequest builds it from the listener context and page
 * info, and the host's Process passes it to an AspNetWorker for HttpRuntime. Request fields are
 * read straight from the live listener context, and status and headers are written back into its
 * response. Dispose closes that response, aborting it first if IsClientConnected was cleared, and
 * the client certificate is fetched once under a lock and cached.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using System.Web;
using Lantedor.Mobile.Common;
using Lantedor.Mobile.Net;
using Lantedor.Mobile.Net.Web;

namespace Lantedor.Mobile.AspNetHost
{
    /// <summary>
    /// Represents AspNetWorker web request.
    /// </summary>
    public class AspNetWebRequest : MarshalByRefObject, IDisposable
    {
        /// <summary>
        /// Access to this lifetime by remoting is disabled when this property returns null.
        /// </summary>
        /// <returns></returns>
        public override Object InitializeLifetimeService()
        {
            // A null lease means the remoting proxy to this request is never expired, however long
            // ASP.NET takes to process it.
            return null; // live forever
        }        

        /// <summary>
        /// Initializes a new instance of the <see cref="AspNetWebRequest"/> class.
        /// </summary>
        /// <param name="context">The HTTP context.</param>
        /// <param name="pageInfo">The page info.</param>
        public AspNetWebRequest(HttpListenerContext context, WebPageInfo pageInfo)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            if (pageInfo == null)
            {
                throw new ArgumentNullException("pageInfo");
            }

            // A new Guid per request, written to the log so the lines of concurrent requests can
            // be told apart.
            Id = Guid.NewGuid();
            m_httpContext = context;
            PageInfo = pageInfo;
            // Starts true; Dispose aborts the connection only if something has set it false by
            // then.
            IsClientConnected = true;

            // Keep-alive is asked for on every response before ASP.NET writes anything.
            context.Response.KeepAlive = true;

            if (GlobalManager.LogInfo)
            {
                GlobalManager.Logger.TraceInformation("New Request {0} id={1}", context.Request.Url.LocalPath, Id);
            }
        }

        /// <summary>
        /// Finalizes an instance of the <see cref="AspNetWebRequest"/> class.
        /// </summary>
        ~AspNetWebRequest()
        {
            // The finalizer passes false, so PageInfo is left as it is but the response is still
            // closed if Dispose was never called.
            Dispose(false);
        }

        #region IDisposable Members

        /// <summary>
        /// Closes the request and disposes the resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // After an explicit Dispose the finalizer has nothing left to do, so it is suppressed.
            GC.SuppressFinalize(this);
        }

        #endregion

        private void Dispose(bool disposing)
        {
            // The flag makes a second Dispose, or the finalizer after Dispose, a no-op.
            if (m_disposed == false)
            {
                // If explictely disposed, also release the page info.
                if (disposing)
                {
                    PageInfo = null;
                }

                // Dispose HttpContext
                if (m_httpContext != null)
                {
                    try
                    {
                        // When the client has gone, Abort drops the connection before Close; any
                        // exception from either call is logged at debug level and not rethrown.
                        if (!IsClientConnected)
                        {
                            m_httpContext.Response.Abort();
                        }
                        m_httpContext.Response.Close();
                    }
                    // Suppress the exception
                    catch(Exception Ex)
                    {
                        if (null != GlobalManager.Logger)
                        {
                            GlobalManager.Logger.TraceDebug(Ex, "Exception -ignored- while closing m_httpContext.Response");
                        }
                    }

                    // Cleared so a second pass cannot close the same response again.
                    m_httpContext = null;
                }
                
                m_disposed = true;
            }
        }

        internal bool IsClientConnected
        {
            get;
            set;
        }
        
        internal bool IsDisposed
        {
            get
            {
                return m_disposed;
            }
        }
        
        internal Guid Id
        {
            get;
            private set;
        }

        internal X509Certificate ClientCertificate
        {
            get
            {
                // Client certificates are only available in secure connections
                if (m_httpContext.Request.IsSecureConnection == false)
                {
                    // Plain HTTP returns null at once, without taking the lock or marking the
                    // certificate as fetched.
                    return null;
                }

                lock (m_certificateLock)
                {
                    if (m_clientCertificateInitialized == false)
                    {
                        try
                        {
                            // Only the first caller on a secure connection queries the listener;
                            // the lock makes concurrent callers wait and then return the same
                            // cached value.
                            m_clientCertificate = m_httpContext.Request.GetClientCertificate();
                        }
                        catch (InvalidOperationException ex)
                        {
                            if (GlobalManager.LogInfo)
                            {
                                GlobalManager.Logger.TraceDebug("Cannot get client certificate. Request {0} Error={1}", m_httpContext.Request.RawUrl, ex);
                            }
                        }
                        finally
                        {
                            // Set even when the call fails, so a failed lookup is not retried and
                            // every later call returns null; exceptions other than
                            // InvalidOperationException still propagate after the flag is set.
                            m_clientCertificateInitialized = true;
                        }
                    }
                    return m_clientCertificate;
                }
            }
        }

        /// <summary>
        /// Gets or sets the page info.
        /// </summary>
        /// <value>The page info.</value>
        public WebPageInfo PageInfo
        {
            get;
            private set;
        }

        internal string HttpMethod
        {
            get
            {
                return m_httpContext.Request.HttpMethod;
            }
        }

        internal Uri RequestUri
        {
            get
            {
                return m_httpContext.Request.Url;
            }
        }

        internal string RequestRawUrl
        {
            get
            {
                return m_httpContext.Request.RawUrl;
            }
        }

        internal IPEndPoint RemoteEndPoint
        {
            get
            {
                return m_httpContext.Request.RemoteEndPoint;
            }
        }

        internal IPEndPoint LocalEndPoint
        {
            get
            {
                return m_httpContext.Request.LocalEndPoint;
            }
        }

        internal string HttpVersion
        {
            get
            {
                // The Version is formatted as text, e.g. HTTP/1.1 gives "1.1".
                return m_httpContext.Request.ProtocolVersion.ToString();
            }
        }

        internal NameValueCollection RequestHeaders
        {
            get
            {
                return m_httpContext.Request.Headers;
            }
        }

        internal string UserAgent
        {
            get
            {
                return m_httpContext.Request.UserAgent;
            }
        }

        internal Stream RequestStream
        {
            get
            {
                return m_httpContext.Request.InputStream;
            }
        }

        internal Stream ResponseStream
        {
            get
            {
                return m_httpContext.Response.OutputStream;
            }
        }

        internal int ResponseStatus
        {
            get
            {
                return m_httpContext.Response.StatusCode;
            }
        }

        /// <summary>
        /// Gets or sets the length of the response content.
        /// </summary>
        /// <value>The length of the response content.</value>
        public long ResponseContentLength
        {
            get
            {
                return m_httpContext.Response.ContentLength64;
            }
            set
            {
                m_httpContext.Response.ContentLength64 = value;
            }
        }

        /// <summary>
        /// Gets the HTTP listener request.
        /// </summary>
        /// <value>HTTP listener request.</value>
        public HttpListenerContext HttpListenerContext
        {
            get
            {
                return m_httpContext;
            }
        }

        internal void SetResponseStatus(int statusCode, string statusDescription)
        {
            m_httpContext.Response.StatusCode = statusCode;
            m_httpContext.Response.StatusDescription = statusDescription;
        }

        internal void SetResponseHeader(string name, string value)
        {
            if (name.Equals("Transfer-Encoding", StringComparison.OrdinalIgnoreCase))
            {
                // Transfer-Encoding is turned into the SendChunked flag instead of a raw header;
                // the whole value is compared, so "Chunked" turns chunking on while "gzip,
                // chunked" turns it off.
                m_httpContext.Response.SendChunked = value.Equals("chunked", StringComparison.OrdinalIgnoreCase);
            }
            else
            {
                // Add appends to any value already set for that name rather than replacing it.
                m_httpContext.Response.Headers.Add(name, value);
            }
        }

        private HttpListenerContext m_httpContext;
        private bool m_disposed;

        /// <summary>
        /// Null until first read on a secure connection, and stays null if the client sent no
        /// certificate or the lookup failed.
        /// </summary>
        private X509Certificate m_clientCertificate;
        private bool m_clientCertificateInitialized; 
        /// <summary>
        /// Guards both the certificate and its fetched flag, so they are always read and set
        /// together.
        /// </summary>
        private object m_certificateLock = new object();
    }
}
