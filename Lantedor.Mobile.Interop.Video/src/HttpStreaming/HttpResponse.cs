using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Net;
using System.Text;
using System.Web;

namespace Lantedor.Mobile.Interop.Video.HttpStreaming
{
    /// <summary>
    /// A class containing the Http Response informations.
    /// </summary>
    public class HttpResponse : IHttpResponse
    {
        #region Fields

        private readonly IHttpResponseWriter m_httpResponseWriter;

        private readonly object m_responseLock;
        private readonly string m_serverInstanceId;

        private int m_contentLength;

        // the Http Response header has been sent
        private bool m_headerSent;
        private bool m_keepAlive;
        private bool m_sendChunked;
        private HttpStatusCode m_statusCode;
        #endregion

        #region Properties

        /// <summary>
        /// This is the length of the entire response, can be -1 if the Chunked property is set and the
        /// Data sent is unknown in size at this moment.
        /// </summary>
        public int ContentLength
        {
            get
            {
                return m_contentLength;
            }
            set
            {
                if (value < -1)
                {
                    throw new InvalidOperationException("Invalid Content Length");
                }
                CheckResponseHeader();
                m_contentLength = value;
                m_sendChunked = false;
            }
        }

        /// <summary>
        /// The mime-Type of the data that is send in the response body.
        /// </summary>
        public string ContentType { get; set; }

        /// <summary>
        /// The headers to send within the Http response.
        /// </summary>
        public NameValueCollection Headers { get; private set; }

        /// <summary>
        /// Does the underlying TCP connection stay open when the response is complete.
        /// </summary>
        public bool KeepAlive
        {
            get
            {
                return m_keepAlive;
            }
            set
            {
                CheckResponseHeader();
                m_keepAlive = value;
            }
        }

        /// <summary>
        /// The HTTP Protocol version to use with the response. Defaulted to Http 1.1.
        /// </summary>
        public Version ProtocolVersion { get; private set; }

        /// <summary>
        /// Defines if the response is sent using the chunked mode.
        /// If true ContentLenght is automatically set to -1.
        /// </summary>
        public bool SendChunked
        {
            get
            {
                return m_sendChunked;
            }
            set
            {
                CheckResponseHeader();
                m_sendChunked = value;
                if (m_sendChunked)
                {
                    m_contentLength = -1;
                }
            }
        }

        /// <summary>
        /// The code telling about the success/error of the request handling process.
        /// </summary>
        public int StatusCode
        {
            get
            {
                return (int)m_statusCode;
            }
            set
            {
                CheckResponseHeader();
                m_statusCode = (HttpStatusCode)value;

            }
        }

        /// <summary>
        /// The Additional description that might come along the status code.
        /// </summary>
        public string StatusDescription { get; private set; }
        #endregion

        #region Constructor

        /// <summary>
        /// Creates a Response object with default settings.
        /// Http 1.1, status code 200, mimeType "text/HTML", charset Unicode(UTF-8)
        /// </summary>
        /// <param name="httpResponseWriter">The object in charge of sending the response to the receipient</param>
        /// <param name="serverId">The id attached to the current server instance.</param>
        public HttpResponse(IHttpResponseWriter httpResponseWriter, string serverId)
        {
            if (httpResponseWriter == null) throw new ArgumentNullException("httpResponseWriter");
            if (string.IsNullOrEmpty(serverId)) throw new ArgumentNullException("serverId");

            m_httpResponseWriter = httpResponseWriter;
            m_responseLock = new object();
            m_serverInstanceId = serverId;
            Initialize();
        }
        #endregion

        /// <summary>
        /// If the response Http head hasn't been send yet, send it with the current setting, then
        /// flush the writer.
        /// </summary>
        public void Flush()
        {
            string httpResponse;
            lock (m_responseLock)
            {
                if (!m_headerSent)
                {
                    // if there is still no Http header, then it means the request wasn't valid since our API
                    // always prepare the response before treating the request (e.g. 400 BadRequest, 501 Error)
                    httpResponse = ComputeResponseHeader();
                    m_httpResponseWriter.SendData(Encoding.UTF8.GetBytes(httpResponse));
                    m_headerSent = true;
                }
                m_httpResponseWriter.Flush();
            }
        }

        /// <summary>
        /// Append the given bytes to the sendqueue buffer.
        /// </summary>
        /// <param name="buffer">The byte sequence to send.</param>
        public void Write(byte[] buffer)
        {
            InternalWrite(buffer);
        }

        /// <summary>
        /// Sends a zero size chunk to the client if the SendChunked property is true.
        /// </summary>
        internal void SendLastChunkSignal()
        {
            if (SendChunked)
            {
                m_httpResponseWriter.SendData(FormatChunkSize(0));
                m_httpResponseWriter.SendData(Encoding.UTF8.GetBytes("\r\n"));
            }
        }

        private static byte[] FormatChunkSize(int size)
        {
            // the size need to be send as a hexadecimal chain followed by a \r\n (see https://developer.mozilla.org/En/HTTP_chunked_encoding for more information.)
            // if the size is 0 the chunk is interpreted to be the last one.
            string chunkSizeLine = String.Format(CultureInfo.InvariantCulture, "{0}\r\n", size.ToString("X", CultureInfo.InvariantCulture));

            return Encoding.UTF8.GetBytes(chunkSizeLine);
        }

        /// <summary>
        /// Check if the header was already sent or not.
        /// </summary>
        private void CheckResponseHeader()
        {
            if (m_headerSent)
            {
                throw new InvalidOperationException("The Response Header has already been sent");
            }
        }

        /// <summary>
        /// Build the http header in a string.
        /// </summary>
        /// <returns>Return the http header as a structured string.</returns>
        private string ComputeResponseHeader()
        {
            if (string.IsNullOrEmpty(StatusDescription))
            {
                StatusDescription = HttpWorkerRequest.GetStatusDescription(StatusCode);
            }

            var header = new StringBuilder();

            header.Append(String.Format(CultureInfo.InvariantCulture, "HTTP/{0} {1} {2}\r\n", ProtocolVersion.ToString(2), StatusCode, StatusDescription));
            Headers.Add("Server", "LantedorHttpStreamingServer");
            Headers.Add("Mobile-Server", m_serverInstanceId);
            Headers.Add("Date", DateTime.Now.ToUniversalTime().ToString("R", DateTimeFormatInfo.InvariantInfo));
            Headers.Add("Content-Type", ContentType);
            if (m_sendChunked)
            {
                Headers.Add("Transfer-Encoding", "chunked");
            }
            else if (m_contentLength >= 0)
            {
                Headers.Add("Content-Length", ContentLength.ToString(CultureInfo.InvariantCulture));
            }
            if (!KeepAlive)
            {
                Headers.Add("Connection", "close");
            }
            else
            {
                Headers.Add("Connection", "keep-alive");
            }
            foreach (string key in Headers.Keys)
            {
                header.Append(String.Format(CultureInfo.InvariantCulture, "{0}: {1}\r\n", key, Headers[key]));
            }
            header.Append("\r\n");

            return header.ToString();
        }

        private void Initialize()
        {
            m_headerSent = false;

            ProtocolVersion = HttpVersion.Version11;
            KeepAlive = true;
            StatusDescription = string.Empty;
            StatusCode = (int) HttpStatusCode.OK;
            SendChunked = false;
            m_contentLength = 0;
            ContentType = "text/html; charset=utf-8";
            Headers = new NameValueCollection();
        }

        private void InternalWrite(byte[] buffer)
        {
            if (buffer == null)
            {
                throw new ArgumentNullException("buffer");
            }

            // We lock this statment for threading since userthread might use it.
            lock (m_responseLock)
            {
                var byteList = new List<byte>();
                bool sendheader = false;
                if (!m_headerSent)
                {
                    string responseHeader = ComputeResponseHeader();
                    sendheader = true;
                    byteList.AddRange(Encoding.UTF8.GetBytes(responseHeader));
                }

                // add since we can't join Byte(), the fomatted chunksize, the actual data and the end/start
                // of blocks.
                if (SendChunked)
                {
                    byteList.AddRange(FormatChunkSize(buffer.Length));
                }

                byteList.AddRange(buffer);

                if (SendChunked)
                {
                    byteList.AddRange(Encoding.UTF8.GetBytes("\r\n"));
                }

                m_httpResponseWriter.SendData(byteList.ToArray());

                if (sendheader)
                {
                    //if the header of the response was sent, then update the header sent flag
                    m_headerSent = true;
                }
            }
        }

    }
}
