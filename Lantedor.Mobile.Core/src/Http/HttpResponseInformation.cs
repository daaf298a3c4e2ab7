/*
 * Wraps one HTTP response: its status code, its headers, the Content-Type taken from them, and a
 * body held either as a string or as a stream. Each public constructor picks one body form and
 * rejects null for it, after first chaining to the private constructor, which rejects null
 * headers. Disposal releases the stream once, while the finalizer only drops the reference.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;

namespace Lantedor.Mobile.Core.Http
{
    public class HttpResponseInformation : IDisposable
    {
        private bool m_disposed;

        public string Content { get; private set; }

        public string ContentType { get; private set; }

        public IDictionary<string, IEnumerable<string>> ResponseHeaders { get; private set; }

        public Stream ResponseStream { get; private set; }

        public HttpStatusCode StatusCode { get; private set; }

        /// <summary>
        /// Set by callers after construction, since no constructor assigns it.
        /// </summary>
        public string ChannelId { get; set; }        

        public HttpResponseInformation(HttpStatusCode statusCode, IDictionary<string, IEnumerable<string>> headers, string content)
            : this(statusCode, headers)
        {
            if (content == null)
            {
                throw new ArgumentNullException("content");
            }

            Content = content;
        }

        public HttpResponseInformation(HttpStatusCode statusCode, IDictionary<string, IEnumerable<string>> headers, Stream stream)
            : this(statusCode, headers)
        {
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }

            ResponseStream = stream;
        }

        private HttpResponseInformation(HttpStatusCode statusCode, IDictionary<string, IEnumerable<string>> headers)
        {
            if (headers == null)
            {
                throw new ArgumentNullException("headers");
            }

            StatusCode = statusCode;
            ResponseHeaders = headers;

            // Extract useful information from the headers.
            foreach (string header in headers.Keys)
            {
                // The key match ignores case, so "content-type" also counts. If several keys
                // match, the last one enumerated wins, and an empty value list yields null.
                if (string.Equals(header, "Content-Type", StringComparison.OrdinalIgnoreCase))
                {
                    ContentType = headers[header].FirstOrDefault();
                }
            }
        }

        ~HttpResponseInformation()
        {
            Dispose(false);
        }

        /// <summary>
        /// Dispose the internal stream if any.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // Explicit disposal has already done the finalizer's work, so the finalizer is
            // skipped.
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                // On the finalizer path the stream is left alone, as it may already have been
                // finalized, and the flag turns repeat calls into no-ops.
                if (disposing && ResponseStream != null)
                {
                    ResponseStream.Dispose();
                }

                ResponseStream = null;
                m_disposed = true;
            }
        }
    }
}
