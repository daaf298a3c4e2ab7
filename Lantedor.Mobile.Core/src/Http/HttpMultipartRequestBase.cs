/*
 * Base for multipart HTTP request writers. It validates the boundary and precomputes the separator
 * and closing lines that subclasses write around each chunk.
 */
using System;
using System.Threading.Tasks;

namespace Lantedor.Mobile.Core.Http
{
    public abstract class HttpMultipartRequestBase : IHttpMultipartRequest
    {
        /// <summary>
        /// The placeholders are the boundary line, the content type and the content length,
        /// followed by the blank line that comes before the body.
        /// </summary>
        protected const string ChunkHeaderFormat = "{0}\r\nContent-Type: {1}\r\nContent-Length: {2}\r\n\r\n";
        protected const string EndLine = "\r\n";

        protected readonly string m_boundary;
        protected readonly string m_endBoundary;

        protected HttpMultipartRequestBase(string boundary) {
            if (string.IsNullOrEmpty(boundary)) {
                throw new ArgumentNullException("boundary");
            }

            if (!boundary.StartsWith("--")) {
                throw new ArgumentException("Boundary must start with \"--\"", boundary);
            }

            // Example: boundary "--abc" gives m_boundary "--abc\r\n" and m_endBoundary
            // "--abc--\r\n".
            m_boundary = boundary + EndLine;
            m_endBoundary = boundary + "--" + EndLine;
        }

        public abstract void Dispose();

        public abstract Task EndRequest();

        public abstract Task Send(byte[] payload, string contentType);
    }
}
