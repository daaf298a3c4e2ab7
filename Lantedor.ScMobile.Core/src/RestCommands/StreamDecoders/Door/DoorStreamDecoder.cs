using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Lantedor.Mobile.Core;
using Lantedor.Mobile.Core.Data;
using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.Mobile.Core.Http;
using Lantedor.Mobile.Core.IoC;
using Lantedor.Mobile.Core.RestApi;
using Lantedor.ScMobile.Core.Entities.Automapper;
using Lantedor.ScMobile.Core.RestCommands.StreamDecoders.Video;
using Lantedor.ScMobile.Core.RestCommands.Xml;
using Lantedor.ScMobile.Core.RestCommands.Xml.Door;

namespace Lantedor.ScMobile.Core.RestCommands.StreamDecoders.Door
{
    /// <summary>
    /// Implementation of IDoorStreamDecoder
    /// </summary>
    public class DoorStreamDecoder : GetStreamResult, IDoorStreamDecoder
    {
        /// <summary>
        /// Keywords for the stream from the call
        /// </summary>
        private const string BoundaryEntry = "boundary=";
        private const string ContentLengthHeader = "Content-Length: ";
        private const string ContentTypeHeader = "Content-Type: ";
        private static readonly byte[] ContentLengthHeaderAsBytes = Encoding.UTF8.GetBytes(ContentLengthHeader);
        /// <summary>
        /// The header names are matched as raw bytes, so the match is case-sensitive and includes
        /// the space after each colon.
        /// </summary>
        private static readonly byte[] ContentTypeHeaderAsBytes = Encoding.UTF8.GetBytes(ContentTypeHeader);

        private static readonly byte[] NewLineAsBytes = Encoding.UTF8.GetBytes("\r\n");

        /// <summary>
        /// The boundary as a string defined in the stream content-type
        /// </summary>
        private string m_boundary;

        /// <summary>
        /// The boundary defined in the stream transformed in a byte array for faster processing
        /// </summary>
        private byte[] m_boundaryBytes;

        /// <summary>
        /// Whenever the stream is read, it copies it in the buffer before extracting the needed information.
        /// The buffer has the size of 250 to insure that all useful data is in the first request (see IProtocol documentation for details)
        /// </summary>
        private readonly byte[] m_boundaryBuffer = new byte[250];

        /// <summary>
        /// The cancellationTokenSource used to stop the stream decoder
        /// </summary>
        private CancellationTokenSource m_cancellationTokenSource;

        private int m_debugTickAfter;
        private int m_debugTickBefore;

        /// <summary>
        /// Private GUID to be able to identify the object when debugging
        /// </summary>
        private Guid m_id;

        /// <summary>
        /// Lock object needed since the Start and Stop methods may be called from different threads
        /// </summary>
        private readonly object m_lock = new object();

        /// <summary>
        /// Task that started the thread that reads the stream
        /// </summary>
        private Task m_readStreamTask;

        /// <summary>
        /// Indicates whether the Stop operation is in progress
        /// </summary>
        private bool m_stopInProgress;

        #region IDoorStreamDecoder

        /// <inheritdoc />
        public StreamDecoderState State { get; private set; }

        /// <inheritdoc />
        public event EventHandler Closed;

        /// <inheritdoc />
        public event EventHandler<DoorEventEventArgs> DoorEvent;

        /// <inheritdoc />
        public event EventHandler<StreamDecoderErrorEventArgs> Error;

        /// <summary>
        /// Public constructor
        /// </summary>
        public DoorStreamDecoder()
        {
            // None is the only state Start accepts, so an instance can be started at most once.
            State = StreamDecoderState.None;

            // private member to log information
            m_id = Guid.NewGuid();
        }

        /// <inheritdoc />
        protected override async void Dispose(bool disposing)
        {
            // async void means the caller of Dispose does not wait. base.Dispose runs only after
            // StopAsync has completed, and is skipped if StopAsync throws.
            try
            {
                await StopAsync().ConfigureAwait(false);
                base.Dispose(disposing);
            }
            catch (Exception ex)
            {
                // Nothing else to be done as the stop is supposed to handle
                // all possible exceptions
                Logger.TraceWarning("exception while stopping door stream decoder: {0}", ex);
            }
        }

        /// <inheritdoc />
        public void Start()
        {
            // The lock also covers reading the XML error body below, so a concurrent StopAsync
            // waits until Start returns.
            lock (m_lock)
            {
                if (State != StreamDecoderState.None)
                {
                    throw new InvalidOperationException("Decoder already started");
                }

                m_cancellationTokenSource = new CancellationTokenSource();

                // Only the first token that starts with boundary= or application/xml decides the
                // outcome. Tokens of any other kind are skipped.
                var contentTypeTokens = HttpResponseInformation.ContentType.Split(';').Select(t => t.Trim());
                foreach (var token in contentTypeTokens)
                {
                    if (token.StartsWith(BoundaryEntry, StringComparison.OrdinalIgnoreCase))
                    {
                        m_boundary = token.Replace(BoundaryEntry, string.Empty);
                        break;
                    }
                    // An XML content type means the server sent an error document instead of a
                    // stream. The whole body is read synchronously, and State ends as Error.
                    if (token.StartsWith("application/xml", StringComparison.OrdinalIgnoreCase))
                    {
                        string text;
                        using (var sr = new StreamReader(HttpResponseInformation.ResponseStream))
                        {
                            text = sr.ReadToEnd();
                        }

                        try
                        {
                            var errorXml = XElement.Parse(text);
                            // A first attribute equal to "fail" marks a server error. Its first
                            // descendant is mapped to RspErrorXml.
                            if (errorXml.FirstAttribute != null && errorXml.FirstAttribute.Value.Equals("fail"))
                            {
                                var rspErrorXml = errorXml.Descendants().First().ConvertToXmlObject<RspErrorXml>();
                                var exception = new RestApiResponseException(rspErrorXml.ErrorCode, rspErrorXml.Message, false);
                                HandleError(StreamDecoderErrorType.ServerError, exception);
                            }
                            else
                            {
                                HandleError(StreamDecoderErrorType.Unknown, new Exception(text));
                            }
                        }
                        catch (Exception)
                        {
                            HandleError(StreamDecoderErrorType.Unknown, new Exception(text));
                        }

                        return;
                    }
                }

                if (string.IsNullOrEmpty(m_boundary))
                {
                    // A stop that started before a boundary was found is not reported as an error.
                    // State stays None.
                    if (m_stopInProgress)
                    {
                        Logger.TraceInformation("DoorStreamDecoder- Cancellation requested while starting the decoder ");
                        return;
                    }
                    HandleError(StreamDecoderErrorType.NoBoundaryDetected, new Exception("Boundary not defined in header. ContentType received: " + HttpResponseInformation.ContentType));
                    return;
                }

                // State must be Started before the task is queued, because StopAsync only cancels
                // and awaits the reader when it sees Started.
                State = StreamDecoderState.Started;

                Action action = ReadStream;
                m_readStreamTask = Task.Run(action);
            }
        }

        /// <inheritdoc />
        public async Task StopAsync()
        {
            var dispose = false;
            lock (m_lock)
            {
                // A second concurrent call returns at once and does not wait for the reader.
                if (m_stopInProgress)
                {
                    return;
                }

                m_stopInProgress = true;
                if (State == StreamDecoderState.Started)
                {
                    dispose = true;
                    if (m_cancellationTokenSource != null)
                    {
                        m_cancellationTokenSource.Cancel();
                    }
                }
            }

            // Cancel the stream
            HttpResponseInformation?.ResponseStream.Dispose();

            // The response stream is disposed above so that a Read blocked in ReadStream returns
            // or throws. Only then can the awaited task finish.
            if (dispose)
            {
                await m_readStreamTask.ConfigureAwait(false);
            }

            // This is reset outside the lock, which lets a later StopAsync run again.
            m_stopInProgress = false;
        }

        #endregion

        /// <summary>
        /// Reads the stream until the buffer is filled
        /// </summary>
        private static void ReadToBuffer(Stream stream, byte[] buffer, int offset, int nbBytesToRead)
        {
            // Read may return fewer bytes than requested. The recursion repeats until the buffer
            // is full to its end.
            var nbBytes = stream.Read(buffer, offset, nbBytesToRead);
            // A zero-byte read means the stream ended in the middle of a part.
            // EndOfStreamException is an IOException, so ReadStream reports
            // LostConnectionToServer.
            if (nbBytes == 0 && nbBytesToRead > 0)
            {
                throw new EndOfStreamException();
            }
            if (nbBytes + offset < buffer.Length)
            {
                offset = offset + nbBytes;
                ReadToBuffer(stream, buffer, offset, buffer.Length - offset);
            }
        }

        /// <summary>
        /// Reads the content of an event, starting with the bytes already in the boundary buffer
        /// </summary>
        private byte[] ReadContent(Stream stream, int dataPos, int totalBytesRead, int contentLength)
        {
            var bytesAlreadyCopied = totalBytesRead - dataPos;
            using (var content = new MemoryStream())
            {
                // Copy the bytes that we already have to the body we are trying to extract
                if (bytesAlreadyCopied > 0)
                {
                    content.Write(m_boundaryBuffer, dataPos, bytesAlreadyCopied);
                }

                // Read the rest of the body as it arrives
                var offset = Math.Min(bytesAlreadyCopied, 0);
                while (content.Length < contentLength)
                {
                    // Chunks hold at most 250 bytes, and the last one is sized to the remainder,
                    // so no byte of the next part is consumed. For example, 600 bytes with 150
                    // already copied are read as 250 and then 200.
                    var chunk = new byte[Math.Min(m_boundaryBuffer.Length, contentLength - (int)content.Length)];
                    ReadToBuffer(stream, chunk, offset, chunk.Length);
                    offset = 0;
                    content.Write(chunk, 0, chunk.Length);
                }

                return content.ToArray();
            }
        }

        /// <summary>
        /// Decodes the event and sends it to the parent.
        /// </summary>
        private void DecodeAndRaiseStreamEvent(byte[] data, int length)
        {
            // The body is decoded as UTF-8 and parsed as door XML. A parse failure leaves
            // ReadStream through its general catch and ends decoding.
            var doorEventNotificationXml = XElement.Parse(Encoding.UTF8.GetString(data, 0, length)).ConvertToXmlObject<DoorEventNotificationXml>();
            // A notification without a Door element raises no event, and the part is dropped.
            if (doorEventNotificationXml != null && doorEventNotificationXml.Door != null)
            {
                DoorEvent?.Invoke(this, new DoorEventEventArgs(AutoMapperFactory.SharedMapperInstance.Map<DoorEventNotificationXml, DoorEventNotification>(doorEventNotificationXml)));
            }
            else if (Debugger.IsAttached)
            {
                Debugger.Break();
            }
        }

        /// <summary>
        /// Calls the Error event handler
        /// </summary>
        private void HandleError(StreamDecoderErrorType errorType, Exception error)
        {
            // State changes before handlers run, so during the Error event State is already Error.
            State = StreamDecoderState.Error;
            Error?.Invoke(this, new StreamDecoderErrorEventArgs(errorType, error));
        }

        /// <summary>
        /// Calls the Closed event handler
        /// </summary>
        private void HandleStreamClosed()
        {
            // State changes before handlers run, so during the Closed event State is already
            // Closed.
            State = StreamDecoderState.Closed;
            Closed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Reads the response and process the events.
        ///
        /// The goal is to extract the content of the body of the response by using the boundary
        /// AND the Content-Length header value.
        ///
        /// Protocol data:
        /// BOUNDARY + CONTENT-LENGTH + CONTENT-LENGTH VALUE + DATA + BOUNDARY + CONTENT-LENGTH + ...
        /// </summary>
        private void ReadStream()
        {
            m_boundaryBytes = Encoding.UTF8.GetBytes(m_boundary);
            byte[] bytesLeftInPreviousBuffer = null;

            try
            {
                m_cancellationTokenSource.Token.ThrowIfCancellationRequested();

                while (true)
                {
                    int totalBytesRead;

                    // Bytes left over from the previous part are placed at the start of the
                    // buffer, so its boundary and headers are kept.
                    if (bytesLeftInPreviousBuffer != null && bytesLeftInPreviousBuffer.Length > 0)
                    {
                        // Copy the content of the previous buffer so that we don't lose the boundary
                        Buffer.BlockCopy(bytesLeftInPreviousBuffer, 0, m_boundaryBuffer, 0, bytesLeftInPreviousBuffer.Length);

                        if (TryExtractEventHeaderInformation(bytesLeftInPreviousBuffer.Length, out _, out _, out _))
                        {
                            totalBytesRead = bytesLeftInPreviousBuffer.Length;
                        }
                        else
                        {
                            // Read the following part of the stream to complete the buffer
                            totalBytesRead = HttpResponseInformation.ResponseStream.Read(m_boundaryBuffer, bytesLeftInPreviousBuffer.Length, m_boundaryBuffer.Length - bytesLeftInPreviousBuffer.Length);
                            // A read happens here only when the kept bytes do not hold a full
                            // header. A zero-byte read ends the stream as Closed.
                            if (totalBytesRead == 0)
                            {
                                HandleStreamClosed();
                                return;
                            }

                            totalBytesRead += bytesLeftInPreviousBuffer.Length;
                        }
                    }
                    else
                    {
                        // A single read is used. A short read is handled by keeping the bytes when
                        // no full header is found.
                        totalBytesRead = HttpResponseInformation.ResponseStream.Read(m_boundaryBuffer, 0, m_boundaryBuffer.Length);
                        if (totalBytesRead == 0)
                        {
                            HandleStreamClosed();
                            return;
                        }
                    }

                    bytesLeftInPreviousBuffer = null;
                    m_cancellationTokenSource.Token.ThrowIfCancellationRequested();

                    // Get the metadata and the position
                    int dataPos;
                    string contentType;
                    int contentLength;
                    // If the header is incomplete, the bytes are kept and the buffer is refilled.
                    // If the buffer is already full (250 bytes), they are dropped, and the next
                    // read starts clean.
                    if (!TryExtractEventHeaderInformation(totalBytesRead, out dataPos, out contentType, out contentLength))
                    {
                        // If there is no enough information to treat the event, copy it in the next read
                        if (totalBytesRead < m_boundaryBuffer.Length)
                        {
                            // Keep the rest of the buffer in a temp object
                            bytesLeftInPreviousBuffer = new byte[totalBytesRead];
                            Buffer.BlockCopy(m_boundaryBuffer, 0, bytesLeftInPreviousBuffer, 0, totalBytesRead);
                        }
                        else
                        {
                            // That should not happen according the protocol documentation (but will happen if the header comes with new key/value)
                            Logger.TraceWarning("Door Decoder " + m_id + " TryExtractEventHeaderInformation returned false. Dropping data because the header is not in the first 250 bytes. That should not happen...");
                        }

                        continue;
                    }

                    m_cancellationTokenSource.Token.ThrowIfCancellationRequested();

                    // If the whole body is already in the buffer, it is copied and any remainder
                    // is kept for the next header. Otherwise ReadContent reads the rest from the
                    // stream.
                    byte[] contentBytes;

                    // if the total of bytes to read is smaller or equal to the amount of bytes we already got, our stream is in the m_boundaryBuffer
                    if (dataPos + contentLength <= totalBytesRead)
                    {
                        // Declare the buffer that will receive the data
                        contentBytes = new byte[contentLength];

                        // Copy the bytes that we already have to the body we are trying to extract
                        Buffer.BlockCopy(m_boundaryBuffer, dataPos, contentBytes, 0, contentLength);

                        DecodeAndRaiseStreamEvent(contentBytes, contentLength);

                        if (State == StreamDecoderState.Closed)
                        {
                            return;
                        }

                        // if we have some bytes left on m_boundaryBuffer, copy it to bytesLeftInPreviousBuffer
                        if (dataPos + contentLength < totalBytesRead)
                        {
                            // For example, totalBytesRead 250, dataPos 80 and contentLength 120
                            // leave 50 bytes that begin the next part.
                            bytesLeftInPreviousBuffer = new byte[totalBytesRead - contentLength - dataPos];
                            Buffer.BlockCopy(m_boundaryBuffer, contentLength + dataPos, bytesLeftInPreviousBuffer, 0, totalBytesRead - contentLength - dataPos);
                        }
                    }
                    else
                    {
                        // Read the exact amount of byte, starting with the bytes that we already have
                        contentBytes = ReadContent(HttpResponseInformation.ResponseStream, dataPos, totalBytesRead, contentLength);

                        // handle the event
                        DecodeAndRaiseStreamEvent(contentBytes, contentLength);

                        if (State == StreamDecoderState.Closed)
                        {
                            return;
                        }
                    }

                    m_cancellationTokenSource.Token.ThrowIfCancellationRequested();
                }
            }
            catch (TaskCanceledException)
            {
                // TaskCanceledException derives from OperationCanceledException, so it must be
                // caught first. Both handlers report Closed only when Stop cancelled the token.
                if (m_cancellationTokenSource.IsCancellationRequested)
                {
                    // Cancel has been requested aka the stream has been cancelled
                    HandleStreamClosed();
                }
                else
                {
                    // Do nothing.
                    // this exception is thrown internally by .net. Eat it silently
                }
            }
            catch (OperationCanceledException)
            {
                /*
                 * Tasks supports a collaborative cancellation model. Code that wants to be cancellable should
                 * periodically poll the token to see if cancellation has been requested.
                 *
                 * Task based cancellation exception only occurs when the task requested cancellation via a
                 * cancellation token and the task has responded to the request by throwing an OperationCanceledException
                 *
                 * This is the expected way the stream will be decoder from now on
                 */
                if (m_cancellationTokenSource.IsCancellationRequested)
                {
                    // Cancel has been requested aka the stream has been cancelled
                    HandleStreamClosed();
                }
                else
                {
                    // Do nothing.
                    // this exception is thrown internally by .net. Eat it silently
                }
            }
            catch (Exception) when (m_cancellationTokenSource.IsCancellationRequested)
            {
                // The stream was disposed by a stop while a read was in progress
                HandleStreamClosed();
            }
            catch (IOException ioex)
            {
                // This exception can only happen when the server crashed
                // Raise the Error event
                HandleError(StreamDecoderErrorType.LostConnectionToServer, ioex);
            }
            catch (Exception ex)
            {
                // This catch also receives WebException and XML parse errors. If no proxy is
                // registered, each of them becomes an Unknown error.
                var client = DependencyResolver.Container.CanResolve<IHttpStreamingClientProxy>() ? DependencyResolver.Container.Resolve<IHttpStreamingClientProxy>() : null;
                // If not null, we parse to know if this exception is a CLOSED_BY_CLIENT or CLOSED_BY_SERVER error.
                if (client != null && (client.IsClosedError(ex)))
                {
                    HandleStreamClosed();
                }
                else
                {
                    // other exception, raise the Error event
                    HandleError(StreamDecoderErrorType.Unknown, ex);
                }
            }
        }

        /// <summary>
        /// Tries to find the event type and the content length inside the buffer
        /// </summary>
        private bool TryExtractEventHeaderInformation(int totalBytesRead, out int dataPos, out string contentType, out int contentLength)
        {
            // i carries over between the loops, so the order must be boundary, Content-Type,
            // Content-Length, then CRLF.
            var i = 0;
            var boundaryPos = -1;
            var contentTypePos = -1;
            var contentLengthPos = -1;

            dataPos = -1;
            contentLength = -1;
            contentType = null;

            // find the boundary
            for (; i < totalBytesRead; i++)
            {
                // Near the end of the buffer, Take returns a shorter sequence, so a boundary cut
                // off by the buffer end does not match.
                if (m_boundaryBytes.SequenceEqual(m_boundaryBuffer.Skip(i).Take(m_boundaryBytes.Length)))
                {
                    boundaryPos = i;
                    i += m_boundaryBytes.Length;

                    break;
                }
            }

            if (boundaryPos == -1)
            {
                return false;
            }

            // find the Content-Type header
            for (; i < totalBytesRead; i++)
            {
                if (ContentTypeHeaderAsBytes.SequenceEqual(m_boundaryBuffer.Skip(i).Take(ContentTypeHeaderAsBytes.Length)))
                {
                    contentTypePos = i;
                    i += ContentTypeHeaderAsBytes.Length;

                    break;
                }
            }

            if (contentTypePos == -1)
            {
                return false;
            }

            // find the Content-Length header
            for (; i < totalBytesRead; i++)
            {
                if (ContentLengthHeaderAsBytes.SequenceEqual(m_boundaryBuffer.Skip(i).Take(ContentLengthHeaderAsBytes.Length)))
                {
                    contentLengthPos = i;
                    i += ContentLengthHeaderAsBytes.Length;

                    break;
                }
            }

            // find the first new line
            for (; i < totalBytesRead; i++)
            {
                if (NewLineAsBytes.SequenceEqual(m_boundaryBuffer.Skip(i).Take(NewLineAsBytes.Length)))
                {
                    // dataPos skips this CRLF and the blank line's CRLF. For example, a CRLF at 60
                    // gives dataPos 64.
                    dataPos = i + (NewLineAsBytes.Length * 2);
                    break;
                }
            }

            if (contentLengthPos == -1 || dataPos == -1 || dataPos > totalBytesRead)
            {
                return false;
            }

            // The content type runs from "Content-Type: " up to "Content-Length: ", so any line
            // between the two becomes part of it.
            var contentTypeBytes = Encoding.UTF8.GetString(m_boundaryBuffer, contentTypePos, contentLengthPos - contentTypePos);
            var contentLengthBytes = Encoding.UTF8.GetString(m_boundaryBuffer, contentLengthPos, dataPos - contentLengthPos);

            contentType = contentTypeBytes.Substring(ContentTypeHeader.Length, contentTypeBytes.Length - ContentTypeHeader.Length - 2);
            // This span includes both CRLFs, so the value keeps one. For example, "Content-Length:
            // 1234\r\n\r\n" gives "1234\r\n".
            var lengthString = contentLengthBytes.Substring(ContentLengthHeader.Length, contentLengthBytes.Length - ContentLengthHeader.Length - 2);
            // int.Parse accepts the trailing CRLF as trailing white space. A malformed value
            // throws, and ReadStream reports it as Unknown.
            contentLength = int.Parse(lengthString, CultureInfo.InvariantCulture);
            if (contentLength < 0)
            {
                throw new InvalidDataException("Invalid Content-Length received: " + lengthString);
            }

            return true;
        }
    }
}
