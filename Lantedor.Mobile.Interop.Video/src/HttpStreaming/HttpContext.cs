using Lantedor.Mobile.Net.RestApi;
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Lantedor.Diagnostics.Logging;

namespace Lantedor.Mobile.Interop.Video.HttpStreaming
{
    /// <summary>
    /// The Lantedor.Mobile.Interop.Video.HttpStreaming.HttpContext is the low level representation of a
    /// request/response pair.
    /// </summary>
    public class HttpContext : IHttpRequestStateDispatcher, IHttpContext, IDisposable
    {
        #region ContextAsyncState

        /// <summary>
        /// A delegate used to notify when the HttpContext has been closed
        /// </summary>
        /// <param name="context">The HttpContext closed</param>
        internal delegate void ContextClosedDelegate(HttpContext context);

        /// <summary>
        /// A delegate used to notify when the context has reached the ready state a.k.a. when
        /// it has received enough bytes to parse an Http Request and its Headers.
        /// </summary>
        /// <param name="context">The current context</param>
        /// <param name="success">Is the read/parsing operation a success or not</param>
        internal delegate void RequestAsyncReadEndedDelegate(HttpContext context, bool success);

        #endregion

        private string m_callerId;
        // The HttpConnection the HttpContext is using to communicate with the client
        private IHttpConnection m_connection;
        // The internal logger used for diagnostics logging
        private readonly ILogger m_logger;

        private HttpResponse m_response;

        internal ManualResetEvent UnitTestAsyncReadEnd = new ManualResetEvent(false);

        #region Properties

        /// <summary>
        /// The Ip address of the client
        /// </summary>
        public string CallerId
        {
            get
            {
                return m_callerId;
            }
            private set
            {
                // This method converts if necessary the caller Id from IPv6 to IPv4.
                m_callerId = HttpListenerContextExtension.TranslateCallerIdFromIpv4(value);
            }
        }

        /// <summary>
        /// An id identifying the underlying connection linked to the context
        /// </summary>
        public string ConnectionId { get; private set; }

        /// <summary>
        /// Time when the context was created
        /// </summary>
        public DateTime CreationTime { get; private set; }

        /// <summary>
        /// Has the instance already been disposed.
        /// </summary>
        public bool Disposed { get; private set; }

        /// <summary>
        /// The object representing the Http Request written by the client
        /// </summary>
        public HttpRequest Request { get; private set; }

        /// <summary>
        /// The Http Response written in answer to the Http Request
        /// </summary>
        public IHttpResponse Response
        {
            get
            {
                return m_response;
            }
        }
        #endregion

        #region Events

        /// <summary>
        /// The event is fired when the HttpContext has been Closed. This should only be fired when
        /// the request is handled and the response have been send to the client or if there is an
        /// error.
        /// </summary>
        internal event ContextClosedDelegate Closed;

        /// <summary>
        /// The event is fired when the HttpContext read from its UnderlyingConnection is done. This
        /// is fired when enough bytes have been received to build the HttpRequest and its corresponding
        /// headers, but the request content may not have been received.
        /// </summary>
        internal event RequestAsyncReadEndedDelegate RequestAsyncReadEnded;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor for the HttpContext.
        /// </summary>
        /// <param name="httpConnection">The connection for the HttpServer given when a new connection
        /// has been accepted.</param>
        /// <param name="serverId">The Id for the Server</param>
        public HttpContext(IHttpConnection httpConnection, string serverId)
        {
            if (httpConnection == null) throw new ArgumentNullException("httpConnection");
            if (string.IsNullOrEmpty(serverId)) throw new ArgumentNullException("serverId");

            m_logger = GlobalLogManager.GetClassLogger(GetType());
            m_connection = httpConnection;
            Request = new HttpRequest(httpConnection.UsingSsl);
            m_response = new HttpResponse(httpConnection, serverId);
            CreationTime = DateTime.Now;
            CallerId = m_connection.ClientEndPoint.Address.ToString();
            ConnectionId = m_connection.Id;
            Disposed = false;
        }

        #endregion

        /// <summary>
        /// Dispose the Connection used by this context and sets the Disposed to true.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~HttpContext()
        {
            Dispose(false);
        }

        private void Dispose(bool disposing)
        {
            if (!Disposed)
            {
                if (disposing)
                {
                    if (m_connection != null)
                    {
                        m_connection.Dispose();
                        m_connection = null;
                    }

                    if (UnitTestAsyncReadEnd != null)
                    {
                        UnitTestAsyncReadEnd.Dispose();
                        UnitTestAsyncReadEnd = null;
                    }
                }
                Disposed = true;
            }
        }

        /// <summary>
        /// Triggers the attachment of the given handlers to all the Underlying Socket SendAsync calls
        /// </summary>
        /// <param name="dataSend">The DataSendHandler handler</param>
        /// <param name="writeException">The writeException handler</param>
        public void SetWriteHandlers(DataSendHandler dataSend, WriteExceptionHandler writeException)
        {
            if (m_connection != null)
            {
                m_connection.SetWriteHandlers(dataSend, writeException);
            }
        }

        /// <summary>
        /// Close the connection and dispose the resources is keepAlive is not activated.
        /// If keepalive is true assign connection and request to null
        /// then raises the HttpContextClosedEvent where the closing of the resources can occur.
        /// </summary>
        public void Close()
        {
            if ((m_connection == null) || (Request == null))
            {
                return;
            }

            try
            {
                m_response.Flush();
                m_response.SendLastChunkSignal();
            }
            catch (SocketException socketEx)
            {
                m_logger.TraceDebug("HttpContext.Close Handle SocketException ErrorCode: {0}", socketEx.ErrorCode);
                Dispose();
                return;
            }
            catch (ObjectDisposedException objDisposedEx)
            {
                m_logger.TraceDebug("HttpContext.Close Handle ObjectDisposedException Error: {0}", objDisposedEx.Message);
                Dispose();
                return;
            }
            catch (System.IO.IOException ioException)
            {
                m_logger.TraceDebug("HttpContext.Close Handle IOException Error: {0}", ioException.Message);
                Dispose();
                return;
            }

            if (!m_response.KeepAlive)
            {
                Dispose();
                return;
            }
            System.Diagnostics.Trace.TraceInformation("Close context with keep alive url=" + Request.Url);

            // if the socket has closed or the request has been invalid or if the request header has
            // not been completly read and the connection is not waiting for requests
            if (!Request.IsValid && !Request.HeaderReceived && !m_connection.WaitingForRequestBytes)
            {
                Dispose();
                return;
            }

            // We clean the connection but don't dispose it/close the socket, because we may want to reuse
            // the connection for another request/response pair.
            if (Closed != null)
            {
                System.Diagnostics.Trace.TraceInformation("Set connection to null url=" + Request.Url);
                m_connection = null;
            }

            ThreadPool.QueueUserWorkItem(RaiseClosedEvent);
        }

        /// <summary>
        /// Notify the context that the request header has been received and indicate if it was successful
        /// or not.
        /// </summary>
        /// <param name="success">True if the request header was properly read and parsed.</param>
        public void NotifyRequestAsyncReadEnd(bool success)
        { 
            ThreadPool.QueueUserWorkItem(RaiseRequestAsyncReadEndedEvent, success);
        }

        /// <summary>
        /// Generates the message and information that identify and summarize the request.
        /// </summary>
        public IHttpRequestContainer RetrieveRequestContainer()
        {
            return Request;
        }
        /// <summary>
        /// Send the Error associated to this exception to the client in an acceptable language
        /// well defined by the client in the request HTTP user-language headers.
        /// </summary>
        public void SendApiError(RestApiException ex)
        {
            // This means a HTTP error occurred.
            if((int)ex.Code > 200 && (int)ex.Code < 500)
            {
                SendHttpError((HttpStatusCode)ex.Code);
                return;
            }

            // Find the appropriate language for the client.
            string message = ex.LanguageResourceInfo.GetErrorMessage(this.Request.UserLanguages);

            // this send the description as answer to the query depending of the desired output format.
            ICustomSerializer serializer = SerializationActivator.Get(Request.AcceptTypes, 256, false);
            serializer.BeginNode("error");
            serializer.AddAttribute("code", (int)ex.Code);
            serializer.AddElement("message", message);
            serializer.EndNode();

            SendApiAnswer(serializer);
        }

        /// <summary>
        /// Sends an error to the client as a built-in Http Error code and close the connection.
        /// </summary>
        /// <param name="code">The HttpStatusCode to send to the client.</param>
        public void SendHttpError(HttpStatusCode code)
        {
            m_response.ContentType = "text/plain";
            m_response.StatusCode = (int) code;
            // This closes the connection as the corresponding context was disposed.
            Close();
        }

        /// <summary>
        /// Writes the given buffer in the associated sendqueue.
        /// </summary>
        /// <param name="buffer">The buffer.</param>
        public void Write(byte[] buffer)
        {
            m_response.Write(buffer);
        }

        /// <summary>
        /// Sends the content of the serializer and closes the context.
        /// </summary>
        /// <param name="serializer">passed to the method SendData</param>
        /// <returns></returns>
        internal bool SendApiAnswer(ICustomSerializer serializer)
        {
            try
            {
                m_response.StatusCode = (int) HttpStatusCode.OK;
                m_response.ContentType = serializer.ContentType;

                string answer = serializer.ToString();
                byte[] answerBytes = Encoding.UTF8.GetBytes(answer);
                m_response.ContentLength = answerBytes.Length;
                m_response.Write(answerBytes);

                Close();
                return true;
            }
            catch (SocketException socketEx)
            {
                m_logger.TraceDebug("HttpContext.SendApiAnswer Handle HttpListenerException ErrorCode: {0}", socketEx.ErrorCode);
                Close();
                return false;
            }
            catch (ObjectDisposedException)
            {
                m_logger.TraceDebug("HttpContext.SendApiAnswer Handle ObjectDisposedException ");
                Close();
                return false;
            }
            catch (System.IO.IOException)
            {
                m_logger.TraceDebug("HttpContext.SendApiAnswer Handle IOException ErrorCode");
                Close();
                return false;
            }
        }

        /// <summary>
        /// Send the ContextClosed only once per HttpContext.
        /// </summary>
        /// <param name="state">The state of this callback</param>
        private void RaiseClosedEvent(object state)
        {
            if (Closed != null)
            {
                Delegate[] delegates = Closed.GetInvocationList();
                foreach (ContextClosedDelegate subscriber in delegates)
                {
                    try
                    {
                        subscriber(this);
                    }
                    catch (Exception ex)
                    {
                        m_logger.TraceDebug(ex, "RaiseClosedEvent exception");
                    }
                }
            }
            Dispose();
        }

        /// <summary>
        /// Same thing as the ready event, but only once per context
        /// </summary>
        /// <param name="state">true if the read attempt succeeded, else false</param>
        private void RaiseRequestAsyncReadEndedEvent(object state)
        {
            bool success = (bool) state;
            if (success)
            {
                bool sendError = true;
                // If we can't get a valid Http method, immediately send an Error.
                if (Request.HeaderReceived)
                {
                    if (Request.IsValid)
                    {
                        m_response.KeepAlive = Request.KeepAlive;
                        if (Request.HttpMethod == "GET")
                        {
                            sendError = false;
                        }
                    }

                    if (sendError)
                    {
                        System.Diagnostics.Trace.TraceInformation("Sending Not Implemented");
                        m_response.KeepAlive = false;
                        try
                        {
                            UnitTestAsyncReadEnd.Set();
                        }
                        catch
                        { 
                        }
                        SendHttpError(HttpStatusCode.NotImplemented);
                        return;
                    }
                }
            }

            if (RequestAsyncReadEnded != null)
            {
                Delegate[] delegates = RequestAsyncReadEnded.GetInvocationList();
                foreach (RequestAsyncReadEndedDelegate subscriber in delegates)
                {
                    try
                    {
                        subscriber.Invoke(this, success);
                    }
                    catch (Exception ex)
                    {
                        m_logger.TraceDebug(ex, "RaiseReadyEvent exception");
                    }
                }
            }
        }
    }
}
