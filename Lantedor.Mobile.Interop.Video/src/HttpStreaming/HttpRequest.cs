using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Net;
using System.Text;
using System.Web;
using Lantedor.Mobile.Common.Messages.Web;

namespace Lantedor.Mobile.Interop.Video.HttpStreaming
{
    /// <summary>
    /// A Class containing the information of a HTTP Request.
    /// </summary>
    public class HttpRequest : IHttpRequestContainer
    {
        #region Fields

        private string m_prefix;
        private string m_uriPath;

        private readonly List<byte> m_headerBytes;
        private int m_endHeadersOffset;
        private List<ByteString> m_headerByteStrings;
        private bool m_requestLineIsValid;
        private int m_startHeadersOffset;

        #endregion

        #region Properties

        /// <summary>
        /// returns the list of mime types the client will accept
        /// </summary>
        public string Accept
        {
            get
            {
                if (string.IsNullOrEmpty(Headers["Accept"]))
                {
                    return string.Empty;
                }
                return Headers["Accept"];
            }
        }

        /// <summary>
        /// The array of accepted content a client request can accept as an answer.
        /// </summary>
        public string[] AcceptTypes
        {
            get
            {
                // If it's empty, it's probably an unsupported request.
                return string.IsNullOrEmpty(Accept) ? null : Accept.Split(',');
            }
        }

        /// <summary>
        /// Get the customer browser
        /// </summary>
        public BrowserType Browser
        {
            get
            {
                if (UserAgent.ToUpperInvariant().Contains("OPERA/"))
                {
                    return BrowserType.Opera;
                }
                if (UserAgent.ToUpperInvariant().Contains("MSIE"))
                {
                    return BrowserType.Ie;
                }
                if (UserAgent.ToUpperInvariant().Contains("CHROME/"))
                {
                    return BrowserType.Chrome;
                }
                if (UserAgent.ToUpperInvariant().Contains("SAFARI/"))
                {
                    return BrowserType.Safari;
                }
                return BrowserType.Other;
            }
        }

        /// <summary>
        /// All the headers contained in the Http Request.
        /// </summary>
        public string AllRawHeaders { get; private set; }

        /// <summary>
        /// Value of the 'Content-Length' header in and integer form. This translate the actual
        /// length of the underlying http request.
        /// </summary>
        public int ContentLength
        {
            get
            {
                string content = Headers["Content-Length"];
                int length = -1;
                if (!string.IsNullOrEmpty(content) && !int.TryParse(content, out length))
                {
                    length = -1;
                }
                return length;
            }
        }

        /// <summary>
        /// Value of the 'Content-Type' header. This translate the mime-type of the underlying
        /// http request.
        /// </summary>
        public string ContentType
        {
            get
            {
                if (string.IsNullOrEmpty(Headers["Content-Type"]))
                {
                    return string.Empty;
                }
                return Headers["Content-Type"];
            }
        }

        /// <summary>
        /// true if the full header has been received, is stored in the container and ready to answer
        /// properties request
        /// </summary>
        public bool HeaderReceived
        {
            get { return (m_endHeadersOffset >= 0) ? true : false; }
        }

        /// <summary>
        /// An object used to act with the Header properties. 
        /// </summary>
        public NameValueCollection Headers { get; private set; }

        /// <summary>
        /// Http Method use in the initial http request received.
        /// </summary>
        public string HttpMethod { get; private set; }

        /// <summary>
        /// specify if the request can be handled by the Lantedor Http Server
        /// </summary>
        public bool IsValid
        {
            get { return m_requestLineIsValid; }
            internal set { m_requestLineIsValid = value; }
        }

        /// <summary>
        /// Does the connection between the server and the client should be kept alive or not.
        /// </summary>
        public bool KeepAlive { get; private set; }

        /// <summary>
        /// Protocol Version being used.
        /// </summary>
        public Version ProtocolVersion { get; private set; }

        /// <summary>
        /// An object containing all the decoded arguments queried in the original Http Request.
        /// </summary>
        public NameValueCollection Query
        {
            get
            {
                var queryParamsCollection = new NameValueCollection();
                if (!string.IsNullOrEmpty(RawQueryString))
                {
                    string queryParams = RawQueryString.Substring(1, RawQueryString.Length - 1);
                    string[] queries = queryParams.Split('&');
                    foreach (string query in queries)
                    {
                        int index = query.IndexOf('=');
                        if (index != -1)
                        {
                            string key = query.Substring(0, index);
                            string value = string.Empty;
                            index++;
                            if (index < query.Length)
                            {
                                value = query.Substring(index, query.Length - index);
                            }
                            queryParamsCollection.Add(HttpUtility.UrlDecode(key), HttpUtility.UrlDecode(value));
                        }
                    }
                }
                return queryParamsCollection;
            }
        }

        /// <summary>
        /// Decoded version of the Arguments of the original request. Should start by '?' if there is any
        /// argument.
        /// </summary>
        public string QueryString { get; private set; }

        /// <summary>
        /// Undecoded version of the Arguments of the original request. Should start by '?' if there is any
        /// argument.
        /// </summary>
        public string RawQueryString { get; private set; }

        /// <summary>
        /// Without Prefix and hostname, the Raw & Undecoded version of what was queried likes
        /// Image url
        /// </summary>
        public string RawUrl { get; private set; }

        /// <summary>
        /// Uri structure of the Request url
        /// </summary>
        public Uri Url { get; private set; }

        /// <summary>
        /// value of the 'User-Agent' value of this request
        /// </summary>
        public string UserAgent
        {
            get
            {
                if (string.IsNullOrEmpty(Headers["User-Agent"]))
                {
                    return string.Empty;
                }
                return Headers["User-Agent"];
            }
        }

        /// <summary>
        /// Value of the 'Host' header. This translate the network address requested by the client.
        /// </summary>
        public string UserHostName
        {
            get
            {
                if (string.IsNullOrEmpty(Headers["Host"]))
                {
                    return string.Empty;
                }
                return Headers["Host"];
            }
        }

        /// <summary>
        /// An array containing the language codes accepted by the client.
        /// </summary>
        public string[] UserLanguages
        {
            get
            {
                string acceptLanguage = Headers["Accept-Language"];
                return string.IsNullOrEmpty(acceptLanguage) ? null : acceptLanguage.Split(',');
            }
        }
        #endregion

        #region Constructor

        /// <summary>
        /// Constructor to initialize the Request
        /// </summary>
        /// <param name="secure">Is the Http Request using an Https connection or not.
        /// Defaults to false.</param>
        public HttpRequest(bool secure = false)
        {
            m_prefix = secure ? "https://" : "http://";
            m_uriPath = string.Empty;

            m_headerBytes = new List<byte>();
            HttpMethod = string.Empty;
            KeepAlive = true;
            ProtocolVersion = HttpVersion.Version11;
            QueryString = string.Empty;
            RawUrl = string.Empty;
            AllRawHeaders = string.Empty;
            Url = null;

            Headers = new NameValueCollection();
            m_startHeadersOffset = -1;
            m_endHeadersOffset = -1;
        }
        #endregion

        /// <summary>
        /// Append additional data to the received header buffer.
        /// </summary>
        /// <param name="data">Bytes array.</param>
        public void AppendHeaderBytes(byte[] data)
        {
            m_headerBytes.AddRange(data);
        }

        /// <summary>
        /// Build request line, header(s) and url, then update the request variable.
        /// </summary>
        public void TryInitialize()
        {
            if (m_endHeadersOffset < 0)
            {
                // The header is not completely received.
                BuildHeaderLines();
                if (m_endHeadersOffset > 0 && ParseHttpRequestLine())
                {
                    m_requestLineIsValid = true;
                    ParseHeaders();
                    string tempUrlString = String.Format(CultureInfo.InvariantCulture, "{0}{1}{2}{3}", m_prefix, UserHostName, m_uriPath, RawQueryString);
                    Uri url;
                    m_requestLineIsValid = Uri.TryCreate(tempUrlString, UriKind.Absolute, out url);
                    Url = url;
                    CheckKeepAlive();
                }
            }
        }

        #region Private Methods
        private void BuildHeaderLines()
        {
            m_startHeadersOffset = -1;
            m_endHeadersOffset = -1;
            m_headerByteStrings = new List<ByteString>();

            var parser = new ByteParser(m_headerBytes.ToArray());
            ByteString lineByteString = parser.ReadLine();
            while (lineByteString != null)
            {
                if (m_startHeadersOffset < 0)
                {
                    m_startHeadersOffset = parser.CurrentOffset;
                }
                if (lineByteString.IsEmpty)
                {
                    // Indicates the end of the header.
                    m_endHeadersOffset = parser.CurrentOffset;
                    // Exit of BuildHeaderLines
                    return;
                }
                m_headerByteStrings.Add(lineByteString);
                lineByteString = parser.ReadLine();
            }
        }

        private void CheckKeepAlive()
        {
            string connectionHeaderValue = Headers["Proxy-Connection"];
            if (string.IsNullOrEmpty(connectionHeaderValue))
            {
                connectionHeaderValue = Headers["Connection"];
            }
            if (ProtocolVersion >= HttpVersion.Version11)
            {
                if (!string.IsNullOrEmpty(connectionHeaderValue) && connectionHeaderValue.IndexOf("close", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    KeepAlive = false;
                }
            }
            else
            {
                KeepAlive = false;
                if (!string.IsNullOrEmpty(connectionHeaderValue) && connectionHeaderValue.IndexOf("keep-alive", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    KeepAlive = true;
                }
            }
        }

        private void ParseHeaders()
        {
            Headers = new NameValueCollection(40);
            for (int nLineIndex = 1; nLineIndex < m_headerByteStrings.Count; nLineIndex++)
            {
                string strLine = m_headerByteStrings[nLineIndex].GetString();
                int nColonOffset = strLine.IndexOf(':');
                if (nColonOffset >= 0)
                {
                    string strHeaderName = strLine.Substring(0, nColonOffset).Trim();
                    if (nColonOffset + 1 < strLine.Length)
                    {
                        string strHeaderValue = strLine.Substring(nColonOffset + 1).Trim();
                        Headers.Add(strHeaderName, strHeaderValue);
                    }
                }
            }
            if (m_headerByteStrings.Count > 1)
            {
                AllRawHeaders = Encoding.UTF8.GetString(m_headerBytes.ToArray(), m_startHeadersOffset, (m_endHeadersOffset - m_startHeadersOffset));
            }
            else
            {
                AllRawHeaders = string.Empty;
            }
        }

        private bool ParseHttpRequestLine()
        {
            ByteString line0 = m_headerByteStrings[0];
            ByteString[] splittedLine0 = line0.Split(' ');
            if ((splittedLine0 == null) || (splittedLine0.Length < 2) || (splittedLine0.Length > 3))
            {
                return false;
            }
            HttpMethod = splittedLine0[0].GetString();
            ByteString urlByteString = splittedLine0[1];
            RawUrl = urlByteString.GetString();

            if (splittedLine0.Length == 3)
            {
                string protocolVersionString = splittedLine0[2].GetString();
                int slashOffset = protocolVersionString.IndexOf("/", StringComparison.OrdinalIgnoreCase);
                if (slashOffset != -1) 
                {
                    slashOffset++;
                    ProtocolVersion = new Version(protocolVersionString.Substring(slashOffset));
                }
            }
            int nQuestionMarkOffset = RawUrl.IndexOf('?');
            if (nQuestionMarkOffset > 0)
            {
                m_uriPath = RawUrl.Substring(0, nQuestionMarkOffset);
                RawQueryString = RawUrl.Substring(nQuestionMarkOffset);
            }
            else
            {
                m_uriPath = RawUrl;
                RawQueryString = string.Empty;
            }
            QueryString = HttpUtility.UrlDecode(RawQueryString);
            return true;
        }
        #endregion
    }
}
