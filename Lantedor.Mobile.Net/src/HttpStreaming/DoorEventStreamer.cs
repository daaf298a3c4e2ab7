/*
 * Streams one door's event notifications to an HTTP client as a long-lived multipart response.
 * Start registers OnClosePort as a teardown handler and OnDoorEvent as an exclusive handler on the
 * message queue. It then posts a StartDoorStreamingEventAction carrying the door id, the session
 * and the private event port to StartStreamingPort. Each event arriving on that port is serialized
 * and written as one part. A non-streaming event or a failed write goes through
 * HandleClosedSocket, which posts a stop notification and a close signal whose handler disposes
 * the instance; m_lock serializes the shutdown paths.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Net;
using System.Text;
using System.Threading;
using Lantedor.Diagnostics.Logging;
using Lantedor.Mobile.Common;
using Lantedor.Mobile.Common.Ccr;
using Lantedor.Mobile.Common.Messages;
using Lantedor.Mobile.Net.RestApi;
using HttpStatusCode = System.Net.HttpStatusCode;

namespace Lantedor.Mobile.Net.HttpStreaming
{
    internal class DoorEventStreamer : IDisposable
    {
        /// <summary>
        /// Written before every part and also named in the Content-Type header set on the first
        /// event; clients split the stream on it.
        /// </summary>
        public const string BoundaryString = "--jYTmUnGxUKjudOos";

        #region Properties

        internal MessagePort<StopDoorStreamingEventNotification> StopStreamingPort { get; private set; }

        internal HttpListenerContext Context { get; private set; }

        internal Guid DoorId { get; private set; }

        internal MessageQueue Queue { get; private set; }

        internal Session Session { get; private set; }

        /// <summary>
        /// Set once HandleClosedSocket runs; from then on OnDoorEvent writes nothing and only
        /// forwards events to UnitTestNotificationPort.
        /// </summary>
        internal bool SocketClosed { get; private set; }

        internal MessagePort<StartDoorStreamingEventAction> StartStreamingPort { get; private set; }

        #endregion

        #region Members

        /// <summary>
        /// Posting a value here fires the teardown handler OnClosePort, which disposes the
        /// streamer; HandleClosedSocket and OnStartError both post to it.
        /// </summary>
        private readonly MessagePort<bool> m_closePort = new MessagePort<bool>();
        /// <summary>
        /// Passed in both the start action and the stop notification for this door; OnDoorEvent
        /// consumes whatever is posted to it.
        /// </summary>
        private readonly MessagePort<DoorEventNotification> m_eventNotificationPort = new MessagePort<DoorEventNotification>();
        private readonly object m_lock = new object();
        private bool m_disposed;
        [SuppressMessage("Microsoft.Usage", "CA2213:DisposableFieldsShouldBeDisposed", MessageId = "m_logger", Justification = "m_logger is disposed in OnClosePort() method.")]
        private ILogger m_logger;
        /// <summary>
        /// Guards the one-time setup of response headers and status code, which has to happen
        /// before the first byte is written to the output stream.
        /// </summary>
        private bool m_setupResponseDone;

        #endregion

        /// <summary>
        /// When set, receives each handled event, start result, start error or timed-out action so
        /// tests can observe progress; null disables it.
        /// </summary>
        internal MessagePort<object> UnitTestNotificationPort { get; set; }

        #region initialization

        /// <summary>
        /// Every dependency is checked: null references throw ArgumentNullException, and an empty
        /// door Guid throws ArgumentException. Nothing is registered or posted until Start is
        /// called.
        /// </summary>
        internal DoorEventStreamer(MessageQueue queue,
                                    MessagePort<StartDoorStreamingEventAction> startStreamingPort,
                                    MessagePort<StopDoorStreamingEventNotification> stopStreamingPort,
                                    HttpListenerContext context,
                                    Guid doorGuid,
                                    Session session)
        {
            m_logger = GlobalLogManager.CreateInstanceLogger(this);
            if (queue == null)
            {
                throw new ArgumentNullException("queue");
            }
            if (startStreamingPort == null)
            {
                throw new ArgumentNullException("startStreamingPort");
            }
            if (stopStreamingPort == null)
            {
                throw new ArgumentNullException("stopStreamingPort");
            }
            if (Guid.Empty == doorGuid)
            {
                throw new ArgumentException("Invalid Guid", "doorGuid");
            }
            if (session == null)
            {
                throw new ArgumentNullException("session");
            }
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            StartStreamingPort = startStreamingPort;
            StopStreamingPort = stopStreamingPort;
            DoorId = doorGuid;
            Session = session;
            Context = context;
            Queue = queue;
        }

        /// <summary>
        /// Repeated calls are harmless: the m_disposed flag, checked under m_lock, makes a second
        /// call return without touching the already released logger. Queue and Session are dropped
        /// so the instance no longer references them.
        /// </summary>
        public void Dispose()
        {
            bool lockTaken = false;
            try
            {
                // The lockTaken overload lets the finally block release the monitor only when it
                // was really acquired.
                Monitor.Enter(m_lock, ref lockTaken);
                if (m_disposed)
                {
                    return;
                }
                if (m_logger != null)
                {
                    m_logger.Dispose();
                    m_logger = null;
                }

                Queue = null;
                Session = null;
                m_disposed = true;
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(m_lock);
                }
            }
            GC.SuppressFinalize(this);
        }

        #endregion

        /// <summary>
        /// Runs as the teardown handler once m_closePort receives a value; the posted flag itself
        /// is ignored.
        /// </summary>
        private void OnClosePort(bool e)
        {
            m_logger.TraceDebug("OnClosePort");
            Dispose();
        }

        private void OnDoorEvent(DoorEventNotification e)
        {
            // After the socket has been reported closed, later events are not written, but they
            // still reach the test port so tests can count them.
            if (SocketClosed)
            {
                if (UnitTestNotificationPort != null)
                {
                    UnitTestNotificationPort.Post(e);
                }
                return;
            }
            if (!e.Streaming) // Mobile server can force disconnection by sending a non-streaming answer (e.g. Shutdown)
            {
                // A forced close also closes the HTTP response, so the client sees the stream end.
                HandleClosedSocket(true);
            }
            else
            {
                m_logger.TraceDebug("OnDoorEvent {0}", e);

                try
                {
                    // Headers go out only with the first event; chunked keep-alive transfer lets
                    // the response stay open without a known total length.
                    if (!m_setupResponseDone)
                    {
                        Context.Response.SendChunked = true;
                        Context.Response.KeepAlive = true;
                        Context.Response.ContentType = string.Format(CultureInfo.InvariantCulture,
                          "multipart/x-mixed-replace;boundary={0}",
                          BoundaryString);
                        Context.Response.StatusCode = 200;
                        m_setupResponseDone = true;
                    }

                    //Get the right serializer for the content.
                    var serializer = SerializationActivator.Get(Context.Request.AcceptTypes,
                                                        500,
                                                        true);

                    //Serialize content
                    SerializationHelper.Serialize(e, serializer, Context.GetCulture());

                    //Get a stream from serializer content.
                    string content = serializer.ToString();
                    // Content-Length counts UTF-8 bytes, not characters, so a payload consisting
                    // only of "é" yields 2, not 1.
                    byte[] dataBuffer = Encoding.UTF8.GetBytes(content);

                    //Need to send a boundary and content type in http header
                    //Client uses this to know how to parse the content and to start  
                    //cutting message.
                    string boundParams = string.Format(CultureInfo.InvariantCulture, "{0}\r\nContent-Type: {1}\r\nContent-Length: {2}\r\n\r\n",
                                                                            BoundaryString,
                                                                            serializer.ContentType,
                                                                            dataBuffer.Length);
                    // The part header is ASCII; for an XML serializer and a 120-byte payload it
                    // reads the boundary, CRLF, "Content-Type: application/xml", CRLF,
                    // "Content-Length: 120", then a blank line.
                    byte[] dataBound = Encoding.ASCII.GetBytes(boundParams);

                    //Write boudary
                    Context.Response.OutputStream.Write(dataBound, 0, dataBound.Length);
                    // Each write is flushed at once, so the client receives the part header and
                    // its payload without waiting for more events.
                    Context.Response.OutputStream.Flush();

                    //Write content
                    Context.Response.OutputStream.Write(dataBuffer, 0, dataBuffer.Length);
                    Context.Response.OutputStream.Flush();
                }
                catch (Exception)
                {
                    //"The specified network name is no longer available": client closed socket
                    //"Cannot write to a closed TransmitStream.": stream already closed
                    HandleClosedSocket(false);
                }
            }
            // Reached on both the streaming and the closing path, after the event has been
            // handled.
            if (UnitTestNotificationPort != null)
            {
                UnitTestNotificationPort.Post(e);
            }
        }

        /// <summary>
        /// Runs when the start action fails. Under m_lock, and only while not yet disposed, it
        /// schedules teardown, logs the error and answers the client with an API error built from
        /// the exception; the test port is notified even after disposal.
        /// </summary>
        private void OnStartError(SecurityCenterException exception)
        {
            bool lockTaken = false;
            try
            {
                Monitor.Enter(m_lock, ref lockTaken);
                if (!m_disposed)
                {
                    m_closePort.Post(true);
                    m_logger.TraceError(exception, "StartStreamingCommand failed");
                    Context.SendApiError(RestApiException.From(exception));
                }
                if (UnitTestNotificationPort != null)
                {
                    UnitTestNotificationPort.Post(exception);
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(m_lock);
                }
            }
        }

        /// <summary>
        /// The m_disposed check keeps the logger from being used after Dispose has released it;
        /// nothing else happens on success, because events arrive separately on
        /// m_eventNotificationPort.
        /// </summary>
        private void OnStartSuccess(ActionDone actionDone)
        {
            if (!m_disposed)
            {
                m_logger.TraceDebug("OnStartSuccess");
            }
            if (UnitTestNotificationPort != null)
            {
                UnitTestNotificationPort.Post(actionDone);
            }
        }

        /// <summary>
        /// Must run before Dispose, since it reads Queue, which Dispose sets to null. It registers
        /// the handlers first, then posts the start action and waits for one of three outcomes:
        /// success, error or timeout.
        /// </summary>
        public void Start()
        {
            m_logger.TraceDebug("Start");

            MessageQueue queue = Queue;
            queue.ActivateTeardownExclusives(new TeardownHandlers(new MessageHandler[]
                                 {
                                     MessageHandler.Set(m_closePort, OnClosePort)
                                 }),
                     new ExclusiveHandlers(new MessageHandler[]
                                 {
                                     MessageHandler.Set(m_eventNotificationPort, OnDoorEvent)
                                 }));

            var actionMessage = new StartDoorStreamingEventAction(DoorId, Session, m_eventNotificationPort);
            StartStreamingPort.Post(actionMessage);

            // On timeout the client gets 503 Service Unavailable, and the test port receives the
            // action itself.
            actionMessage.ActivateChoice(Queue,
                                         OnStartSuccess,
                                         OnStartError,
                                         timeout =>
                                         {
                                             Context.SendHttpError(HttpStatusCode.ServiceUnavailable);
                                             if (UnitTestNotificationPort != null)
                                             {
                                                 UnitTestNotificationPort.Post(actionMessage);
                                             }
                                         });
        }

        /// <summary>
        /// Shuts streaming down under m_lock: it schedules teardown through m_closePort, posts a
        /// stop notification for this door and m_eventNotificationPort, and marks SocketClosed.
        /// forceClose is true when the server ended the stream and false when a write failed; only
        /// the first case closes the response explicitly.
        /// </summary>
        private void HandleClosedSocket(bool forceClose)
        {
            bool lockTaken = false;
            try
            {
                Monitor.Enter(m_lock, ref lockTaken);
                m_logger.TraceDebug("Socket is closed, stopping streaming.");
                m_closePort.Post(true);
                StopStreamingPort.Post(new StopDoorStreamingEventNotification(DoorId, m_eventNotificationPort));
                SocketClosed = true;
                try // It's possible that the response was already closed before if then client closed the socket first
                {
                    if (forceClose)
                    {
                        Context.Response.Close();
                    }
                }
                catch (Exception ex)
                {
                    m_logger.TraceWarning(ex, "when closing context reponse stream");
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(m_lock);
                }
            }
        }
    }
}
