/*
 * Exception type for HTTP-layer failures, with the three usual constructors forwarding message and
 * inner exception to Exception.
 */
using System;

namespace Lantedor.Mobile.Core.Http
{
    public class HttpException : Exception
    {
        public HttpException()
        {
        }

        public HttpException(string message) : base(message)
        {
        }

        public HttpException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
