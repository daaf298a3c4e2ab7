/*
 * Adapts one AspNetWebRequest to the worker request interface that the ASP.NET runtime calls to
 * read a request and write its response. Verb, paths, headers, certificate and body are read
 * straight from the wrapped request, while paths on disk come from the IAspNetPaths host. Status,
 * headers and content length are set on the request only until the first flush sets m_headersSent;
 * after that these calls are ignored. Body bytes go through SendResponseFromMemory, file sends are
 * read into it in chunks, and writes and flushes share m_responseLock.
 */
using Lantedor.Mobile.Common;
using Lantedor.Mobile.Net;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Net;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Web;
using System.Web.Hosting;

namespace Lantedor.Mobile.AspNetHost
{
    /// <summary>
    /// Implementation of the Worker Request for http request
    /// </summary>
    internal class AspNetWorker : SimpleWorkerRequest
    {
        private const string XframeOptionsHeaderName = "X-Frame-Options";
        private const string XframeOptionsHeaderValue = "SAMEORIGIN";
        /// <summary>
        /// Assembly version reported through the SERVER_SOFTWARE variable.
        /// </summary>
        private static string VersionString = typeof(AspNetWorker).Assembly.GetName().Version.ToString();
        /// <summary>
        /// Becomes true on the first flush; status, header and content-length calls check it and do
        /// nothing after that.
        /// </summary>
        private bool m_headersSent;
        private IAspNetPaths m_host;
        private AspNetWebRequest m_request;
        /// <summary>
        /// Serialises writes and flushes on the response stream.
        /// </summary>
        private object m_responseLock = new object();

        public AspNetWorker(AspNetWebRequest request, IAspNetPaths host)
            : base(string.Empty, string.Empty, null)
        {
            if (request == null)
            {
                throw new ArgumentNullException("request");
            }

            if (host == null)
            {
                throw new ArgumentNullException("host");
            }

            m_request = request;
            m_host = host;
            m_responseLock = new object();
        }

        public override void CloseConnection()
        {
            // Does nothing if a final flush already disposed the request.
            if (m_request.IsDisposed) return;
            if (GlobalManager.LogInfo) GlobalManager.Logger.TraceInformation("CloseConnection " + m_request.Id);
            m_request.Dispose();
        }

        /// <summary>
        /// Left empty: the request is ended through FlushResponse(true) or CloseConnection.
        /// </summary>
        public override void EndOfRequest()
        {
        }

        public override void FlushResponse(bool finalFlush)
        {
            if (m_request.IsDisposed) return;
            if (GlobalManager.LogInfo) GlobalManager.Logger.TraceInformation("FlushResponse " + m_request.Id + " finalFlush=" + finalFlush);
            try
            {
                lock (m_responseLock)
                {
                    m_request.ResponseStream.Flush();
                    // Once the stream is flushed the headers count as sent, so later SendStatus
                    // and header calls are dropped.
                    m_headersSent = true;
                    // A final flush disposes the request, after which further writes and flushes
                    // return early.
                    if (finalFlush) m_request.Dispose();
                }
            }
            catch (InvalidOperationException ex)
            {
                // An InvalidOperationException from the flush is logged and not rethrown.
                GlobalManager.Logger.TraceError(ex.ToString());
            }
        }

        public override string GetAppPath()
        {
            return m_host.VirtualPath;
        }

        public override string GetAppPathTranslated()
        {
            return m_host.NormalizedPhysicalPath;
        }

        public override byte[] GetClientCertificate()
        {
            // Without a client certificate each byte accessor returns null and the two date
            // accessors return the current time.
            if (m_request.ClientCertificate == null)
            {
                return null;
            }
            return m_request.ClientCertificate.GetRawCertData();
        }

        public override byte[] GetClientCertificateBinaryIssuer()
        {
            if (m_request.ClientCertificate == null)
            {
                return null;
            }

            // The issuer name string is returned as ASCII bytes.
            return Encoding.ASCII.GetBytes(m_request.ClientCertificate.Issuer);
        }

        public override byte[] GetClientCertificatePublicKey()
        {
            if (m_request.ClientCertificate == null)
            {
                return null;
            }

            return m_request.ClientCertificate.GetPublicKey();
        }

        public override DateTime GetClientCertificateValidFrom()
        {
            if (m_request.ClientCertificate == null)
            {
                return DateTime.Now;
            }

            // The certificate date string is parsed with the current culture rules it was formatted with.
            return DateTime.Parse(m_request.ClientCertificate.GetEffectiveDateString(), CultureInfo.CurrentCulture);
        }

        public override DateTime GetClientCertificateValidUntil()
        {
            if (m_request.ClientCertificate == null)
            {
                return DateTime.Now;
            }
            return DateTime.Parse(m_request.ClientCertificate.GetExpirationDateString(), CultureInfo.CurrentCulture);
        }

        public override string GetFilePath()
        {
            // The local path leaves out the query, so "/admin/main?x=1" gives "/admin/main".
            return m_request.RequestUri.LocalPath;
        }

        public override string GetFilePathTranslated()
        {
            // Physical file already resolved for this request and kept in PageInfo.
            return m_request.PageInfo.PhysicalPath;
        }

        public override string GetHttpVerbName()
        {
            return m_request.HttpMethod;
        }

        public override string GetHttpVersion()
        {
            // Prefixes the version, so "1.1" becomes "HTTP/1.1".
            return "HTTP/" + m_request.HttpVersion;
        }

        public override String GetKnownRequestHeader(Int32 index)
        {
            // User-Agent comes from its own property; every other known header is looked up by its
            // standard name and is null when absent.
            if (index == HttpWorkerRequest.HeaderUserAgent)
            {
                return m_request.UserAgent;
            }
            else
            {
                if (GlobalManager.LogInfo)
                {
                    GlobalManager.Logger.TraceInformation(
                    HttpWorkerRequest.GetKnownRequestHeaderName(index) + ":" + m_request.RequestHeaders[HttpWorkerRequest.GetKnownRequestHeaderName(index)]);
                }
                return m_request.RequestHeaders[HttpWorkerRequest.GetKnownRequestHeaderName(index)];
            }
        }

        public override string GetLocalAddress()
        {
            return m_request.LocalEndPoint.Address.ToString();
        }

        public override int GetLocalPort()
        {
            return m_request.LocalEndPoint.Port;
        }

        public override string GetPathInfo()
        {
            // No extra path info is split off, so the whole local path is the file path.
            return string.Empty;
        }

        public override string GetQueryString()
        {
            return m_request.PageInfo.Query;
        }

        public override byte[] GetQueryStringRawBytes()
        {
            return Encoding.UTF8.GetBytes(m_request.PageInfo.Query);
        }

        public override string GetRawUrl()
        {
            return m_request.RequestRawUrl;
        }

        public override string GetRemoteAddress()
        {
            return m_request.RemoteEndPoint.Address.ToString();
        }

        public override int GetRemotePort()
        {
            return m_request.RemoteEndPoint.Port;
        }

        public override string GetServerName()
        {
            return m_request.RequestUri.Host;
        }

        public override string GetServerVariable(string name)
        {
            string value = string.Empty;

            // Only these two names are answered; any other name gets an empty string, not null.
            switch (name)
            {
                case "SERVER_PROTOCOL":
                    value = this.GetHttpVersion();
                    break;

                case "SERVER_SOFTWARE":
                    value = "Lantedor Mobile Server Asp.net Host/" + VersionString;
                    break;
            }

            return value;
        }

        public override string GetUnknownRequestHeader(string name)
        {
            // Rebuilds the full list of unknown headers on each call and returns the value of the
            // first name that matches ignoring case, or null.
            string[][] pairs = this.GetUnknownRequestHeaders();

            int n = pairs.Length;
            for (int i = 0; i < n; i++)
            {
                if (String.Compare(name, pairs[i][0], StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return pairs[i][1];
                }
            }

            return null;
        }

        /// <devdoc>
        /// ASP.NET - Added for versions 2.0+
        /// </devdoc>
        public override string[][] GetUnknownRequestHeaders()
        {
            NameValueCollection headers = m_request.RequestHeaders;
            // Headers are walked by index, and any header ASP.NET has a known index for is left
            // out (-1 means none), since GetKnownRequestHeader serves those.
            int n = headers.Count;
            List<string[]> pairs = new List<string[]>(n);
            for (int i = 0; i < n; i++)
            {
                string key = headers.GetKey(i);
                if (HttpWorkerRequest.GetKnownRequestHeaderIndex(key) == -1)
                {
                    // Get(i) joins repeated values of one name with commas, so each name yields a
                    // single pair.
                    string value = headers.Get(i);
                    pairs.Add(new String[] { key, value });
                }
            }

            return pairs.ToArray();
        }

        public override string GetUriPath()
        {
            return m_request.RequestUri.LocalPath;
        }

        public override bool HeadersSent()
        {
            return m_headersSent;
        }

        public override bool IsClientConnected()
        {
            return m_request.IsClientConnected;
        }

        public override String MapPath(String path)
        {
            string mappedPath;

            // An empty path or "/" maps to the app's physical root only when the app itself sits
            // at "/"; otherwise it maps to the system directory.
            if (string.IsNullOrEmpty(path) || path.Equals("/"))
            {
                if (m_host.VirtualPath == "/")
                {
                    mappedPath = m_host.NormalizedPhysicalPath;
                }
                else
                {
                    mappedPath = Environment.SystemDirectory;
                }
            }
            else if (m_host.IsVirtualPathAppPath(path))
            {
                // path is the app path
                mappedPath = m_host.NormalizedPhysicalPath;
            }
            else if (m_host.IsVirtualPathInApp(path))
            {
                // path is below the app                   
                mappedPath = m_host.NormalizedPhysicalPath + path.Substring(m_host.NormalizedVirtualPath.Length);
            }
            else if (path.StartsWith("/", StringComparison.OrdinalIgnoreCase))
            {
                // Any other rooted path drops its leading slash and is taken relative to the app's
                // physical folder.
                mappedPath = m_host.NormalizedPhysicalPath + path.Substring(1);
            }
            else
            {
                mappedPath = m_host.NormalizedPhysicalPath + path;
            }

            // Slashes become the platform separator: with physical path "C:\Web\" and a "/admin/"
            // app, "/admin/img/a.png" first gives "C:\Web\img/a.png" and then "C:\Web\img\a.png".
            mappedPath = mappedPath.Replace('/', Path.DirectorySeparatorChar);
            // A drive root such as "C:\" keeps its backslash. Any other trailing separator is
            // removed.
            if (mappedPath.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.OrdinalIgnoreCase) && !mappedPath.EndsWith(":\\", StringComparison.OrdinalIgnoreCase))
            {
                // For example "C:\Web\" becomes "C:\Web", while "C:\" is kept.
                mappedPath = mappedPath.Substring(0, mappedPath.Length - 1);
            }

            return mappedPath;
        }

        public override int ReadEntityBody(Byte[] buffer, Int32 offset, Int32 size)
        {
            // A null buffer or a bad offset or size returns -1 rather than throwing.
            if (buffer == null) return -1;
            if (offset < 0 || size < 0) return -1;
            if (size > (buffer.Length - offset)) return -1;
            if (offset > buffer.Length) return -1;
            if (size > buffer.Length) return -1;
            if (size - offset > buffer.Length) return -1;

            try
            {
                // Returns what the stream delivers, which may be fewer than size bytes.
                return m_request.RequestStream.Read(buffer, offset, size);
            }
            catch (Exception e)
            {
                if (GlobalManager.LogInfo) GlobalManager.Logger.TraceError(e);
                // A read failure is logged only when info logging is on, and is reported to the
                // caller as 0 bytes read.
                return 0;
            }
        }

        public override int ReadEntityBody(Byte[] buffer, Int32 size)
        {
            return this.ReadEntityBody(buffer, 0, size);
        }

        public override void SendCalculatedContentLength(int contentLength)
        {
            // Ignored once headers are sent; otherwise the length is stored on the request for the
            // response.
            if (m_headersSent) return;
            if (GlobalManager.LogInfo) GlobalManager.Logger.TraceInformation(
                string.Format(CultureInfo.InvariantCulture, "SendCalculatedContentLength: {0} for request {1}", contentLength, m_request.Id));
            m_request.ResponseContentLength = contentLength;
        }

        public override void SendKnownResponseHeader(int index, string value)
        {
            if (m_headersSent) return;
            if (GlobalManager.LogInfo) GlobalManager.Logger.TraceInformation(
                string.Format(CultureInfo.InvariantCulture, "SendKnownResponseHeader: {0}={1} for request {2}", HttpWorkerRequest.GetKnownResponseHeaderName(index), value, m_request.Id));
            // The header index is turned into its standard name before it is set.
            m_request.SetResponseHeader(HttpWorkerRequest.GetKnownResponseHeaderName(index), value);
        }

        public override void SendResponseFromFile(IntPtr handle, long offset, long length)
        {
            if (GlobalManager.LogInfo) GlobalManager.Logger.TraceInformation("SendResponseFromFile2 " + m_request.Id);

            // A zero length sends nothing and leaves the handle untouched.
            if (length == 0) return;

            FileStream f = null;
            Microsoft.Win32.SafeHandles.SafeFileHandle sf = null;
            try
            {
#pragma warning disable 612,618
                // ownsHandle is false, so closing sf in the finally block leaves the handle
                // passed in open for its owner.
                sf = new Microsoft.Win32.SafeHandles.SafeFileHandle(handle, false);
#pragma warning restore 612,618
                f = new FileStream(sf, FileAccess.Read);

                SendResponseFromFileStream(f, offset, length);
            }
            finally
            {
                if (sf != null)
                {
                    sf.Close();
                }

                if (f != null)
                {
                    f.Close();
                }
            }
        }

        public override void SendResponseFromFile(string filename, long offset, long length)
        {
            if (GlobalManager.LogInfo) GlobalManager.Logger.TraceInformation("SendResponseFromFile " + m_request.Id);

            if (length == 0) return;

            FileStream f = null;

            try
            {
                // Opened read-only with FileShare.Read, and closed in the finally block even if
                // sending throws.
                f = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read);
                SendResponseFromFileStream(f, offset, length);
            }
            finally
            {
                if (f != null) f.Close();
            }
        }

        public override void SendResponseFromMemory(Byte[] data, Int32 length)
        {
            if (m_request.IsDisposed) return;
            // A disposed request or null data writes nothing; a length of zero or less only logs.
            if (data == null) return;

            // Start time, used only for the write-time log below.
            DateTime now = DateTime.Now;

            if (GlobalManager.LogInfo) GlobalManager.Logger.TraceInformation(
                string.Format(CultureInfo.InvariantCulture, "SendResponseFromMemory {0} bytes, data ={1}  for request {2}", length, data.Length, m_request.Id));

            if (length > 0)
            {
                lock (m_responseLock)
                {
                    if (GlobalManager.LogInfo) GlobalManager.Logger.TraceInformation(
                                "Status =" + m_request.ResponseStatus + ". ContentLength =" + m_request.ResponseContentLength + " Writing for request" + m_request.Id);
                    try
                    {
                        // Only the first length bytes are written, so the chunk loop can pass its
                        // reused 64 KB buffer with a smaller count.
                        m_request.ResponseStream.Write(data, 0, length);
                    }
                    catch (HttpListenerException)
                    {
                        // A listener error while writing drops this chunk silently.
                        return;
                    }
                }

                if (GlobalManager.LogInfo)
                {
                    TimeSpan ts = DateTime.Now - now;
                    GlobalManager.Logger.TraceInformation("Write time seconds " + ts.TotalSeconds + " for  " + m_request.Id);
                }
            }
        }

        public override void SendStatus(int statusCode, string statusDescription)
        {
            if (m_headersSent) return;
            if (GlobalManager.LogInfo) GlobalManager.Logger.TraceInformation(
                string.Format(CultureInfo.InvariantCulture, "SendStatus: {0} for request {1}", statusCode, m_request.Id));
            // The server instance id and X-Frame-Options SAMEORIGIN are added with every status,
            // before the status itself is set.
            m_request.SetResponseHeader("Mobile-Server", m_host.ServerInstanceId);
            try
            {
                m_request.SetResponseHeader(XframeOptionsHeaderName, XframeOptionsHeaderValue);
            }
            catch (Exception ex)
            {
                // Failing to add X-Frame-Options only produces a warning; the status is still set.
                GlobalManager.Logger.TraceWarning("Exception in AddXframeOptionsHeaderInResponse {0}", ex);
            }

            m_request.SetResponseStatus(statusCode, statusDescription);
        }

        public override void SendUnknownResponseHeader(string name, string value)
        {
            if (m_headersSent) return;
            if (GlobalManager.LogInfo) GlobalManager.Logger.TraceInformation(
                string.Format(CultureInfo.InvariantCulture, "SendUnknownResponseHeader: {0}={1} for request {2}", name, value, m_request.Id));
            m_request.SetResponseHeader(name, value);
        }

        private void SendResponseFromFileStream(Stream f, long offset, long length)
        {
            if (GlobalManager.LogInfo) GlobalManager.Logger.TraceInformation(
                string.Format(CultureInfo.InvariantCulture, "SendResponseFromFileStream offset={0} len={1} request={2}", offset, length, m_request.Id));

            long fileLength = f.Length;

            // -1 means the rest of the file: with 100 bytes and offset 30, length becomes 70.
            if (length == -1)
            {
                length = fileLength - offset;
            }

            // A zero length, a negative offset or a range past the end of the file sends nothing.
            if (length == 0 || offset < 0 || length > (fileLength - offset))
            {
                return;
            }

            if (offset > 0)
            {
                f.Seek(offset, SeekOrigin.Begin);
            }

            // Up to 64 KB is read into one buffer and sent once, with the count actually read.
            if (length <= 64 * 1024)
            {
                byte[] bytes = new byte[(int)length];
                int n = f.Read(bytes, 0, (int)length);
                if (GlobalManager.LogInfo) GlobalManager.Logger.TraceInformation(string.Format(CultureInfo.InvariantCulture, "call SendResponseFromMemory request={0}", m_request.Id));
                SendResponseFromMemory(bytes, n);
                return;
            }

            byte[] buffer = new byte[64 * 1024];

            // Larger ranges go out in 64 KB chunks; for example 153,600 bytes are sent as 65,536,
            // 65,536 and 22,528.
            int lengthToRead = (int)length;

            while (lengthToRead > 0)
            {
                int size = lengthToRead < buffer.Length ? lengthToRead : buffer.Length;
                int readBytes = f.Read(buffer, 0, size);
                if (GlobalManager.LogInfo) GlobalManager.Logger.TraceInformation(string.Format(CultureInfo.InvariantCulture, "call SendResponseFromMemory2 request={0}", m_request.Id));
                SendResponseFromMemory(buffer, readBytes);
                lengthToRead -= readBytes;
                // Each chunk but the last is flushed at once, which also marks the headers as
                // sent; the last chunk is not flushed here.
                if (lengthToRead > 0 && readBytes > 0)
                {
                    FlushResponse(false);
                }
            }
        }
    }
}
